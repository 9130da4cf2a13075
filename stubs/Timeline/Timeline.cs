// Replacement for the Timeline tween/sequence library (Timeline, TimelineExtenstions, TimelineMode, TimelineStep), written from this game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// How a timeline advances. Update: each frame, by the scaled Time.deltaTime.
public enum TimelineMode
{
    Update,
}

// What a Do or Tween callback receives. Time: a tween's progress 0..1 (its last call has exactly 1); 1 in Do.
public sealed class TimelineStep
{
    public float Time { get; internal set; }
}

public static class TimelineExtenstions
{
    public static Timeline Timeline(this MonoBehaviour owner, TimelineMode mode = TimelineMode.Update)
    {
        return new Timeline(owner, mode);
    }
}

// A list of steps, filled fluently and run by Play() as a coroutine of its owner.
// Hold(t) delays the following steps by t seconds (t < 0 counts as 0). Do(a) runs a once when reached.
// Tween(d, f) starts calling f every frame with Time rising 0..1 over d seconds and runs beside the
// following steps; Nest(build) runs a child timeline beside them. Wait() holds the following steps until
// every tween and child started before it has finished. The timeline ends (IsEnded) when all its steps are
// done and all it started has finished; Stop() ends it at once, with its tweens and children.
// Times are kept on the timeline's own clock, so steps start exactly when the ones before them end,
// whatever the frame length; a frame runs the steps due by then in order.
public sealed class Timeline
{
    const double Epsilon = 1e-6;

    enum Kind { Hold, Do, Tween, Wait, Nest }

    sealed class Step
    {
        public Kind Kind;
        public float Seconds;
        public Action<TimelineStep> Action;
        public Action<Timeline> Build;
    }

    // A tween or a child timeline that was started and runs beside the following steps.
    sealed class Running
    {
        public double Start;
        public float Duration;
        public Action<TimelineStep> Tween;
        public TimelineStep Step;
        public Timeline Child;
        public bool Ended;
        public double End;
    }

    readonly MonoBehaviour _owner;
    readonly TimelineMode _mode;
    readonly List<Step> _steps = new List<Step>();
    readonly List<Running> _running = new List<Running>();
    static readonly TimelineStep DoStep = new TimelineStep { Time = 1f };

    int _next;          // index of the next step to run
    double _cursor;     // local time at which the next step is due
    double _now;        // local time since Play
    double _end;        // local time at which the timeline ended
    bool _started;
    bool _stopped;

    internal Timeline(MonoBehaviour owner, TimelineMode mode)
    {
        _owner = owner;
        _mode = mode;
    }

    public bool IsEnded { get; private set; }

    // The owner's coroutine that runs this timeline (set by Play; null for a nested timeline).
    public Coroutine Coroutine { get; private set; }

    public Timeline Hold(float seconds)
    {
        _steps.Add(new Step { Kind = Kind.Hold, Seconds = seconds });
        return this;
    }

    public Timeline Do(Action<TimelineStep> action)
    {
        _steps.Add(new Step { Kind = Kind.Do, Action = action });
        return this;
    }

    public Timeline Tween(float duration, Action<TimelineStep> step)
    {
        _steps.Add(new Step { Kind = Kind.Tween, Seconds = duration, Action = step });
        return this;
    }

    public Timeline Wait()
    {
        _steps.Add(new Step { Kind = Kind.Wait });
        return this;
    }

    public Timeline Nest(Action<Timeline> build)
    {
        _steps.Add(new Step { Kind = Kind.Nest, Build = build });
        return this;
    }

    // Starts the owner's coroutine, which runs the steps that are due at once, then the rest frame by frame.
    public Timeline Play()
    {
        if (_started) { return this; }
        _started = true;
        Coroutine = _owner.StartCoroutine(Run());
        return this;
    }

    // Ends the timeline where it is: no further steps or tween calls, children stopped. Safe to call
    // again, on an ended timeline, or from inside one of its own steps.
    public void Stop()
    {
        if (_stopped) { return; }
        _stopped = true;
        if (!IsEnded) { _end = _now; }
        IsEnded = true;
        foreach (Running r in _running)
        {
            if (r.Child != null) { r.Child.Stop(); }
        }
    }

    IEnumerator Run()
    {
        Advance(0);
        while (!IsEnded)
        {
            yield return null;
            if (IsEnded) { yield break; }
            Advance(_now + FrameTime());
        }
    }

    // Every mode so far is TimelineMode.Update: the frame's scaled time.
    float FrameTime()
    {
        return UnityEngine.Time.deltaTime;
    }

    // Brings the timeline to local time `now`: first the running tweens and children, then the steps
    // that are due, each tween or child started here getting its first call at once.
    void Advance(double now)
    {
        if (_stopped) { return; }
        _now = now;
        for (int i = 0; i < _running.Count; i++)
        {
            if (!_running[i].Ended) { Tick(_running[i]); }
            if (_stopped) { return; }
        }

        while (_next < _steps.Count && _now + Epsilon >= _cursor)
        {
            Step step = _steps[_next];
            if (step.Kind == Kind.Wait && !AllEnded()) { return; }
            _next++;
            switch (step.Kind)
            {
                case Kind.Hold:
                    _cursor += Math.Max(0f, step.Seconds);
                    break;
                case Kind.Do:
                    step.Action(DoStep);
                    break;
                case Kind.Tween:
                    Running tween = new Running { Start = _cursor, Duration = step.Seconds, Tween = step.Action, Step = new TimelineStep() };
                    _running.Add(tween);
                    Tick(tween);
                    break;
                case Kind.Nest:
                    Timeline child = new Timeline(_owner, _mode) { _started = true };
                    Running nest = new Running { Start = _cursor, Child = child };
                    _running.Add(nest);
                    step.Build(child);
                    if (!_stopped) { Tick(nest); }
                    break;
                case Kind.Wait:
                    _cursor = Math.Max(_cursor, LatestEnd());
                    _running.Clear();
                    break;
            }
            if (_stopped) { return; }
        }

        if (_next == _steps.Count && _now + Epsilon >= _cursor && AllEnded())
        {
            _end = Math.Max(_cursor, LatestEnd());
            IsEnded = true;
        }
    }

    void Tick(Running r)
    {
        double local = _now - r.Start;
        if (r.Child != null)
        {
            if (!r.Child.IsEnded) { r.Child.Advance(local); }
            if (r.Child.IsEnded)
            {
                r.Ended = true;
                r.End = r.Start + r.Child._end;
            }
            return;
        }
        bool done = r.Duration <= 0f || local + Epsilon >= r.Duration;
        r.Step.Time = done ? 1f : Mathf.Clamp01((float)(local / r.Duration));
        if (done)
        {
            r.Ended = true;
            r.End = r.Start + Math.Max(0f, r.Duration);
        }
        r.Tween(r.Step);
    }

    bool AllEnded()
    {
        foreach (Running r in _running)
        {
            if (!r.Ended) { return false; }
        }
        return true;
    }

    double LatestEnd()
    {
        double end = 0;
        foreach (Running r in _running)
        {
            end = Math.Max(end, r.End);
        }
        return end;
    }
}
