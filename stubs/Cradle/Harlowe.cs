// Replaces the Cradle Twine runtime (Harlowe story format: HarloweStory, HarloweRuntimeMacros, hook enchantment); written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cradle.StoryFormats.Harlowe
{
    public enum HarloweEnchantCommand { Replace, Append, Prepend }

    public abstract class HarloweStory : Story
    {
        /// <summary>An output that, when run (e.g. as a link's action), puts the fragment's output into the named hook.</summary>
        protected StoryOutput enchantHook(string hookName, HarloweEnchantCommand command, Func<IEnumerable<StoryOutput>> fragment) =>
            new HookEnchantment(hookName, command, fragment);
    }

    sealed class HookEnchantment : StoryOutput
    {
        internal readonly string HookName;
        internal readonly HarloweEnchantCommand Command;
        internal readonly Func<IEnumerable<StoryOutput>> Fragment;

        internal HookEnchantment(string hookName, HarloweEnchantCommand command, Func<IEnumerable<StoryOutput>> fragment)
        {
            HookName = hookName;
            Command = command;
            Fragment = fragment;
        }
    }

    public class HarloweRuntimeMacros : RuntimeMacros
    {
        /// <summary>(history:) the names of the passages visited before the current one, oldest first.</summary>
        public StoryVar history() => StoryVar.Array(Story.PassageHistory.Select(name => (StoryVar)name));

        /// <summary>(passage:) a datamap with the passage's "name" and "tags".</summary>
        public StoryVar passage(string passageName)
        {
            if (passageName == null || !Story.Passages.TryGetValue(passageName, out var p))
                throw new KeyNotFoundException("Story passage '" + passageName + "' does not exist.");
            return StoryVar.Map(new Dictionary<string, StoryVar>
            {
                { "name", p.Name },
                { "tags", StoryVar.Array(p.Tags.Select(t => (StoryVar)t)) },
            });
        }
    }
}
