// Replaces the Cradle Twine runtime (RuntimeMacros, RuntimeMacroAttribute); written from this project's callers.
using System;

namespace Cradle
{
    /// <summary>A macro library; generated story code calls its methods directly.</summary>
    public abstract class RuntimeMacros
    {
        public Story Story { get; set; }
    }

    /// <summary>Marks a method of a RuntimeMacros class as a story macro.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeMacroAttribute : Attribute { }
}
