// Replaces the Cradle Twine runtime (Story); written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cradle.StoryFormats.Harlowe;
using UnityEngine;

namespace Cradle
{
    /// <summary>
    /// A compiled Twine story. The generated subclass registers its passages in Awake (after Init()); the story starts
    /// only when its owner calls Begin() (startup-tagged passages, then StartPassage).
    /// Entering a passage: Exit cues of the old one, OnPassageEnter, Enter cues, the body (output), Done cues; then the
    /// story is Idle until a link is followed. Pause() stops that sequence at the next step, Resume() carries on at once.
    /// Cues are [StoryCue] methods of the MonoBehaviours on this GameObject and on the AdditionalCues objects.
    /// </summary>
    public abstract class Story : MonoBehaviour
    {
        public string StartPassage;
        public GameObject[] AdditionalCues = new GameObject[0];
        public event Action<StoryPassage> OnPassageEnter;

        public Dictionary<string, StoryPassage> Passages { get; } = new Dictionary<string, StoryPassage>();
        public RuntimeVars Vars { get; protected set; }
        /// <summary>Passages visited before the current one, oldest first.</summary>
        public List<string> PassageHistory { get; } = new List<string>();
        public StoryLink CurrentLinkInAction { get; private set; }
        public string CurrentPassageName => current?.Name;
        public StoryState State => paused ? StoryState.Paused : phase;

        StoryPassage current;
        int visit;                     // counts passage entries (Update cues stop when the passage changes)
        StoryState phase = StoryState.Idle;
        bool paused;
        IEnumerator<object> flow;      // what is left of the current step sequence (a goto, a link)
        bool advancing;
        string pendingGoTo;            // set by an abort; the flow that met it navigates there
        readonly List<StoryOutput> output = new List<StoryOutput>();
        int cursor;                    // where the next output goes (inside a hook while it is enchanted)
        readonly List<OutputGroup> groups = new List<OutputGroup>();
        Dictionary<(string, string, CueType), List<(MonoBehaviour target, MethodInfo method)>> cues;

        /// <summary>Resets the runtime state (not Vars, not Passages).</summary>
        protected void Init()
        {
            current = null;
            phase = StoryState.Idle;
            paused = false;
            flow = null;
            pendingGoTo = null;
            PassageHistory.Clear();
            ClearOutput();
            cues = null;
        }

        public void Begin()
        {
            foreach (var startup in Passages.Values.Where(p => p.Tags.Contains("startup")).ToList())
                foreach (var o in startup.MainThread())
                    if (o is Abort) break;
            GoTo(StartPassage);
        }

        /// <summary>Goes to a passage (replacing whatever step sequence was pending).</summary>
        void GoTo(string passageName)
        {
            phase = StoryState.Playing;
            flow = GoToFlow(passageName);
            Advance();
        }

        public void Pause() => paused = true;

        public void Resume()
        {
            if (!paused) return;
            paused = false;
            Advance();
        }

        public bool HasLink(string linkName) => output.OfType<StoryLink>().Any(l => l.Name == linkName);

        public IEnumerable<StoryText> GetCurrentText() => output.OfType<StoryText>().ToList();

        public IEnumerable<StoryLink> GetCurrentLinks() => output.OfType<StoryLink>().ToList();

        /// <summary>Follows the current link of that name; does nothing unless the story is Idle and has the link.</summary>
        public void DoLink(string linkName)
        {
            if (State != StoryState.Idle) return;
            var link = output.OfType<StoryLink>().FirstOrDefault(l => l.Name == linkName);
            if (link == null) return;
            phase = StoryState.Playing;
            flow = LinkFlow(link);
            Advance();
        }

        public void CuesClear() => cues = null;

        // output factories for the generated passages

        protected StoryOutput text(string text) => new StoryText(text);
        protected StoryOutput lineBreak() => new LineBreak();
        protected StoryOutput link(string text, string passageName, Func<StoryOutput> action = null) =>
            new StoryLink(text, passageName, action);
        protected StoryOutput abort(string goToPassage) => new Abort(goToPassage);
        protected StoryOutput passage(string passageName) => new EmbedPassage(passageName);

        /// <summary>Opens a scope (style or hook) in the output; disposing closes it.</summary>
        protected IDisposable Group(string groupName, object groupValue)
        {
            var group = new OutputGroup(groupName, groupValue) { Owner = this };
            Add(group);
            groups.Add(group);
            return group;
        }

        internal void EndGroup(OutputGroup group) => groups.Remove(group);

        // engine message: Update cues every frame while a passage is current
        void Update()
        {
            if (current == null) return;
            int entered = visit;
            foreach (var cue in Cues(current.Name, null, CueType.Update))
            {
                if (visit != entered) break;
                Invoke(cue);
            }
        }

        void Advance()
        {
            if (advancing) return;
            advancing = true;
            try
            {
                while (!paused && flow != null)
                {
                    var step = flow;
                    bool more;
                    try { more = step.MoveNext(); }
                    catch
                    {
                        flow = null;
                        pendingGoTo = null;
                        phase = StoryState.Idle;
                        throw;
                    }
                    if (!more || flow != step)
                    {
                        if (flow == step) flow = null;
                        step.Dispose();
                    }
                }
            }
            finally { advancing = false; }
        }

        // Each `yield return null` is a point where a Pause() takes effect.
        IEnumerator<object> GoToFlow(string passageName)
        {
            if (passageName == null || !Passages.TryGetValue(passageName, out var next))
            {
                phase = StoryState.Idle;
                Debug.LogError("Story passage '" + passageName + "' does not exist.");
                yield break;
            }
            if (current != null)
            {
                phase = StoryState.Exiting;
                Fire(current.Name, null, CueType.Exit);
                yield return null;
                PassageHistory.Add(current.Name);
            }
            phase = StoryState.Playing;
            current = next;
            visit++;
            CurrentLinkInAction = null;
            ClearOutput();
            OnPassageEnter?.Invoke(next);
            Fire(next.Name, null, CueType.Enter);
            yield return null;

            foreach (var step in Execute(next.MainThread())) yield return step;
            if (pendingGoTo != null) { GoToPending(); yield break; }

            phase = StoryState.Idle;
            Fire(next.Name, null, CueType.Done);
        }

        IEnumerator<object> LinkFlow(StoryLink link)
        {
            CurrentLinkInAction = link;
            Fire(current.Name, link.Name, CueType.Enter);
            yield return null;

            var result = link.Action?.Invoke();
            if (result != null)
                foreach (var step in Execute(new[] { result })) yield return step;
            if (pendingGoTo != null) { GoToPending(); yield break; }

            CurrentLinkInAction = null;
            if (link.PassageName != null) flow = GoToFlow(link.PassageName);
            else phase = StoryState.Idle;
        }

        void GoToPending()
        {
            var target = pendingGoTo;
            pendingGoTo = null;
            flow = GoToFlow(target);
        }

        // Runs a thread of outputs into the current output; stops at an abort (pendingGoTo set).
        IEnumerable<object> Execute(IEnumerable<StoryOutput> thread)
        {
            using (var e = thread.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    var o = e.Current;
                    if (o == null) continue;
                    if (o is Abort abort) { pendingGoTo = abort.GoToPassage; yield break; }
                    if (o is HookEnchantment enchantment)
                    {
                        foreach (var step in Enchant(enchantment)) yield return step;
                    }
                    else
                    {
                        Add(o);
                        if (o is EmbedPassage embed)
                        {
                            if (!Passages.TryGetValue(embed.PassageName, out var embedded))
                                throw new KeyNotFoundException("Story passage '" + embed.PassageName + "' does not exist.");
                            foreach (var step in Execute(embedded.MainThread())) yield return step;
                        }
                    }
                    if (pendingGoTo != null) yield break;
                    yield return null;
                }
            }
        }

        // Replaces (or appends/prepends to) the content of every hook of that name with the fragment's output.
        IEnumerable<object> Enchant(HookEnchantment enchantment)
        {
            var hooks = output.OfType<OutputGroup>()
                .Where(g => g.Name == "hook" && Equals(g.Value, enchantment.HookName)).ToList();
            foreach (var hook in hooks)
            {
                int at = output.IndexOf(hook);
                if (at < 0) continue; // removed by an earlier replacement
                at++;
                int end = at;
                while (end < output.Count && output[end].IsInside(hook)) end++;
                if (enchantment.Command == HarloweEnchantCommand.Replace) output.RemoveRange(at, end - at);
                else if (enchantment.Command == HarloweEnchantCommand.Append) at = end;

                int tail = output.Count - cursor;
                cursor = at;
                groups.Add(hook);
                try
                {
                    foreach (var step in Execute(enchantment.Fragment())) yield return step;
                }
                finally
                {
                    groups.Remove(hook);
                    cursor = Math.Max(0, output.Count - tail);
                }
                if (pendingGoTo != null) yield break;
            }
        }

        void Add(StoryOutput o)
        {
            o.Group = groups.Count > 0 ? groups[groups.Count - 1] : null;
            output.Insert(cursor++, o);
        }

        void ClearOutput()
        {
            output.Clear();
            groups.Clear();
            cursor = 0;
        }

        void Fire(string passageName, string linkName, CueType type)
        {
            foreach (var cue in Cues(passageName, linkName, type)) Invoke(cue);
        }

        static void Invoke((MonoBehaviour target, MethodInfo method) cue)
        {
            if (cue.target == null) return; // destroyed
            try
            {
                if (cue.method.Invoke(cue.target, null) is IEnumerator routine) cue.target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        List<(MonoBehaviour, MethodInfo)> Cues(string passageName, string linkName, CueType type)
        {
            if (cues == null) BuildCues();
            return cues.TryGetValue((passageName, linkName, type), out var list)
                ? list.ToList()
                : new List<(MonoBehaviour, MethodInfo)>();
        }

        // Cue methods (private ones too, several attributes each) of the behaviours on this object, then on the
        // AdditionalCues objects; within a component in declaration order.
        void BuildCues()
        {
            cues = new Dictionary<(string, string, CueType), List<(MonoBehaviour, MethodInfo)>>();
            var objects = new List<GameObject> { gameObject };
            foreach (var go in AdditionalCues ?? new GameObject[0])
                if (go != null && !objects.Contains(go)) objects.Add(go);
            foreach (var go in objects)
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    var types = new List<Type>();
                    for (var t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) types.Insert(0, t);
                    foreach (var t in types)
                        foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                     .OrderBy(m => m.MetadataToken))
                        {
                            if (m.GetParameters().Length != 0) continue;
                            foreach (var cue in m.GetCustomAttributes<StoryCueAttribute>(false))
                            {
                                var key = (cue.PassageName, cue.LinkName, cue.Cue);
                                if (!cues.TryGetValue(key, out var list)) cues[key] = list = new List<(MonoBehaviour, MethodInfo)>();
                                list.Add((behaviour, m));
                            }
                        }
                }
        }
    }
}
