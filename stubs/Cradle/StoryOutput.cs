// Replaces the Cradle Twine runtime (StoryOutput and its kinds); written from this project's callers.
using System;

namespace Cradle
{
    /// <summary>One piece of a passage's output.</summary>
    public abstract class StoryOutput
    {
        internal OutputGroup Group; // innermost group (hook, style) the output was produced in

        internal bool IsInside(OutputGroup group)
        {
            for (var g = Group; g != null; g = g.Group)
                if (g == group) return true;
            return false;
        }
    }

    public class StoryText : StoryOutput
    {
        public string Text { get; }
        internal StoryText(string text) { Text = text; }
    }

    /// <summary>A link: "name = text" gives Name and Text, otherwise both are the whole string.</summary>
    public class StoryLink : StoryOutput
    {
        public string Name { get; }
        public string Text { get; }
        public string PassageName { get; }
        public Func<StoryOutput> Action { get; }

        internal StoryLink(string text, string passageName, Func<StoryOutput> action)
        {
            int i = text.IndexOf(" = ", StringComparison.Ordinal);
            Name = i < 0 ? text : text.Substring(0, i).Trim();
            Text = i < 0 ? text : text.Substring(i + 3).Trim();
            PassageName = passageName;
            Action = action;
        }
    }

    sealed class LineBreak : StoryOutput { }

    /// <summary>Goes to a passage at once, discarding the rest of the current output.</summary>
    sealed class Abort : StoryOutput
    {
        internal readonly string GoToPassage;
        internal Abort(string goToPassage) { GoToPassage = goToPassage; }
    }

    /// <summary>Marks where another passage's output is embedded (the embedded output follows it).</summary>
    sealed class EmbedPassage : StoryOutput
    {
        internal readonly string PassageName;
        internal EmbedPassage(string passageName) { PassageName = passageName; }
    }

    /// <summary>Start of a scope (style or hook); outputs produced inside it belong to it. Disposing ends the scope.</summary>
    sealed class OutputGroup : StoryOutput, IDisposable
    {
        internal readonly string Name;
        internal readonly object Value;
        internal Story Owner;

        internal OutputGroup(string name, object value) { Name = name; Value = value; }

        public void Dispose() => Owner?.EndGroup(this);
    }
}
