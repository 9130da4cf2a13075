// Replaces the Cradle Twine runtime (RuntimeVars); written from this project's callers.
using System;
using System.Collections.Generic;

namespace Cradle
{
    /// <summary>
    /// The story's variables. Generated subclasses keep each variable in a StoryVar field and declare it with VarDef;
    /// by-name access goes through the declared getter/setter. With StrictMode an undeclared name throws, otherwise it
    /// is created on write (and reads as unset).
    /// </summary>
    public abstract class RuntimeVars
    {
        readonly Dictionary<string, (Func<StoryVar> get, Action<StoryVar> set)> declared =
            new Dictionary<string, (Func<StoryVar>, Action<StoryVar>)>();
        readonly Dictionary<string, StoryVar> undeclared = new Dictionary<string, StoryVar>();

        public Story Story { get; set; }
        public bool StrictMode { get; set; }

        protected void VarDef(string name, Func<StoryVar> getter, Action<StoryVar> setter)
        {
            declared[name] = (getter, setter);
        }

        public StoryVar this[string name]
        {
            get
            {
                if (declared.TryGetValue(name, out var d)) return d.get();
                if (StrictMode) throw Undeclared(name);
                undeclared.TryGetValue(name, out var v);
                return v;
            }
            set
            {
                if (declared.TryGetValue(name, out var d)) d.set(value);
                else if (StrictMode) throw Undeclared(name);
                else undeclared[name] = value;
            }
        }

        static Exception Undeclared(string name) =>
            new KeyNotFoundException("Story variable '$" + name + "' is not declared (strict mode).");
    }
}
