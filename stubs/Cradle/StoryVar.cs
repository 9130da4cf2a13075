// Replaces the Cradle Twine runtime (StoryVar); written from this project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cradle
{
    /// <summary>
    /// A story value: bool, int, double, string, an array (list of StoryVar) or a datamap (string keys).
    /// An unset variable (default) reads as false: it equals false and no string.
    /// </summary>
    public struct StoryVar
    {
        readonly object value;

        internal StoryVar(object value) { this.value = value is StoryVar v ? v.value : value; }

        object V => value ?? false;

        internal static StoryVar Array(IEnumerable<StoryVar> items) => new StoryVar(items.ToList());
        internal static StoryVar Map(IDictionary<string, StoryVar> entries) => new StoryVar(new Dictionary<string, StoryVar>(entries));

        public static implicit operator StoryVar(bool v) => new StoryVar(v);
        public static implicit operator StoryVar(int v) => new StoryVar(v);
        public static implicit operator StoryVar(double v) => new StoryVar(v);
        public static implicit operator StoryVar(string v) => new StoryVar(v);

        public static explicit operator bool(StoryVar v) =>
            v.V is bool b ? b : throw new InvalidCastException("Story value " + v.Describe() + " is not a boolean.");

        public static explicit operator string(StoryVar v) => v.ToString();

        public static explicit operator double(StoryVar v) =>
            IsNumber(v.V) ? Convert.ToDouble(v.V, CultureInfo.InvariantCulture)
                : throw new InvalidCastException("Story value " + v.Describe() + " is not a number.");

        public static explicit operator int(StoryVar v) => (int)(double)v;

        public static bool operator ==(StoryVar a, StoryVar b) => Same(a.V, b.V);
        public static bool operator !=(StoryVar a, StoryVar b) => !Same(a.V, b.V);
        public static bool operator >(StoryVar a, StoryVar b) => Compare(a, b) > 0;
        public static bool operator <(StoryVar a, StoryVar b) => Compare(a, b) < 0;
        public static bool operator >=(StoryVar a, StoryVar b) => Compare(a, b) >= 0;
        public static bool operator <=(StoryVar a, StoryVar b) => Compare(a, b) <= 0;

        /// <summary>Member of an array ("length", "last", 1-based position) or of a datamap (its key).</summary>
        public StoryVar this[StoryVar key]
        {
            get
            {
                object k = key.V;
                if (V is List<StoryVar> list)
                {
                    if (k is string s && s == "length") return list.Count;
                    if (k is string l && l == "last") return At(list, list.Count);
                    if (IsNumber(k)) return At(list, (int)(double)key);
                }
                if (V is Dictionary<string, StoryVar> map && k is string name && map.TryGetValue(name, out var found))
                    return found;
                throw new KeyNotFoundException("Story value " + Describe() + " has no member " + key.Describe() + ".");
            }
        }

        /// <summary>Array: holds an equal item; string: holds the substring; datamap: has the key.</summary>
        public bool Contains(object item)
        {
            var other = new StoryVar(item);
            switch (V)
            {
                case List<StoryVar> list: return list.Any(x => Same(x.V, other.V));
                case string s when other.V is string sub: return s.Contains(sub);
                case Dictionary<string, StoryVar> map when other.V is string key: return map.ContainsKey(key);
                default: throw new InvalidOperationException("Story value " + Describe() + " cannot contain " + other.Describe() + ".");
            }
        }

        public override bool Equals(object obj) => obj is StoryVar v && Same(V, v.V);

        public override int GetHashCode() =>
            IsNumber(V) ? Convert.ToDouble(V, CultureInfo.InvariantCulture).GetHashCode() : V.GetHashCode();

        public override string ToString()
        {
            switch (V)
            {
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case List<StoryVar> list: return string.Join(",", list.Select(x => x.ToString()));
                case Dictionary<string, StoryVar> _: return "(datamap:)";
                default: return Convert.ToString(V, CultureInfo.InvariantCulture);
            }
        }

        string Describe() => V is string s ? "\"" + s + "\"" : ToString();

        static StoryVar At(List<StoryVar> list, int position)
        {
            int i = position < 0 ? list.Count + position : position - 1;
            if (i < 0 || i >= list.Count) throw new IndexOutOfRangeException("Array of " + list.Count + " has no position " + position + ".");
            return list[i];
        }

        static bool IsNumber(object o) => o is int || o is double;

        static bool Same(object x, object y)
        {
            if (IsNumber(x) && IsNumber(y))
                return Convert.ToDouble(x, CultureInfo.InvariantCulture) == Convert.ToDouble(y, CultureInfo.InvariantCulture);
            return Equals(x, y);
        }

        static int Compare(StoryVar a, StoryVar b)
        {
            if (IsNumber(a.V) && IsNumber(b.V)) return ((double)a).CompareTo((double)b);
            throw new InvalidOperationException("Cannot compare " + a.Describe() + " with " + b.Describe() + ".");
        }
    }
}
