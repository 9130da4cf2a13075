// Replaces the Cradle Twine runtime (CueType, StoryCueAttribute, StoryState); written from this project's callers.
using System;

namespace Cradle
{
    public enum CueType { Enter, Exit, Update, Done }

    /// <summary>Binds a method of a MonoBehaviour to a passage (or a link of a passage) cue.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class StoryCueAttribute : Attribute
    {
        public readonly string PassageName;
        public readonly string LinkName;
        public readonly CueType Cue;

        public StoryCueAttribute(string passageName, CueType cueType) : this(passageName, null, cueType) { }

        public StoryCueAttribute(string passageName, string linkName, CueType cueType)
        {
            PassageName = passageName;
            LinkName = linkName;
            Cue = cueType;
        }
    }

    /// <summary>Idle: the current passage's output is complete and the story waits for a link.</summary>
    public enum StoryState { Idle, Playing, Paused, Exiting }
}
