// Replaces the Cradle Twine runtime (StoryPassage); written from this project's callers.
using System;
using System.Collections.Generic;

namespace Cradle
{
    public class StoryPassage
    {
        public readonly string Name;
        public readonly string[] Tags;
        public readonly Func<IEnumerable<StoryOutput>> MainThread;

        public StoryPassage(string name, string[] tags, Func<IEnumerable<StoryOutput>> mainThread)
        {
            Name = name;
            Tags = tags ?? new string[0];
            MainThread = mainThread;
        }
    }
}
