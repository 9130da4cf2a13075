// Stand-in for the Unity engine (Coroutine, YieldInstruction, WaitForSeconds, AsyncOperation, ResourceRequest), written from this game's callers.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Done when the engine has carried it out (scene load/unload), or from a given frame on (resources).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame = int.MaxValue;
        public bool isDone => Time.frameCount >= doneFrame;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => isDone ? loaded : null;
    }

    /// <summary>A running routine: nested IEnumerators run inside it; it waits on what they yield.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float waitUntil;
        int yieldFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            stack.Clear();
        }

        bool Ready()
        {
            if (Time.frameCount <= yieldFrame) return false; // every yield waits at least until the next frame
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= waitUntil;
                case Coroutine c: return c.finished;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs until the next yield that has to wait (for a frame or more) or the end.</summary>
        internal void Advance(bool force)
        {
            if (finished || (!force && !Ready())) return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (finished) return; // stopped from inside
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                return;
            }
            finished = true;
        }
    }
}
