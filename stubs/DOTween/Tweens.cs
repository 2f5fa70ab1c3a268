// Stand-in for DOTween (DG.Tweening): tweens and sequences advanced by the frames (scaled time), with delays and callbacks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum RotateMode { Fast }

    public enum ShakeRandomnessMode { Harmonic }

    /// <summary>
    /// A tween starts playing when created and advances each frame by Time.deltaTime (after Update). Its start value is
    /// taken when it starts running (after its delay); once finished it applies the end value, calls onComplete and is
    /// gone. Kill stops it without completing. A tween whose target is a destroyed Unity object is killed silently, one
    /// whose update throws with a warning.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object target;
        internal float delay;
        internal bool active = true;
        internal bool sequenced;
        private bool m_started;
        private float m_elapsed;
        private TaskCompletionSource<bool> m_completion;

        internal abstract float Duration { get; }

        internal abstract void Startup();

        internal abstract void Apply(float time);

        internal float FullDuration => delay + Duration;

        internal Task CompletionTask => active ? (m_completion ??= new TaskCompletionSource<bool>()).Task : Task.CompletedTask;

        internal void Advance(float deltaTime)
        {
            m_elapsed += deltaTime;
            Goto(m_elapsed - delay);
        }

        /// <summary>Moves to the given time since the start (after the delay); finishes at the end.</summary>
        internal void Goto(float time)
        {
            if (!active || time < 0f) return;
            if (target is UnityEngine.Object o && o == null)
            {
                DoKill();
                return;
            }
            try
            {
                if (!m_started)
                {
                    m_started = true;
                    Startup();
                }
                Apply(Mathf.Min(time, Duration));
            }
            catch (Exception e)
            {
                // Safe mode: a tween whose update throws is killed and the frame goes on.
                Debug.LogWarning($"DOTween: tween killed after an error in its update: {e}");
                DoKill();
                return;
            }
            if (active && time >= Duration) Finish();
        }

        private void Finish()
        {
            active = false;
            TweenManager.Remove(this);
            onComplete?.Invoke();
            m_completion?.TrySetResult(true);
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            TweenManager.Remove(this);
            if (this is Sequence s) s.KillChildren();
            m_completion?.TrySetResult(true);
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Tweens one value from its start (read by getter at start-up) to the end value, eased OutQuad (DOTween's default).</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> m_getter;
        private readonly Action<T> m_setter;
        private readonly T m_end;
        private readonly float m_duration;
        private readonly Func<T, T, float, T> m_interpolate;
        private readonly bool m_eased;
        private T m_start;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> interpolate, bool eased = true)
        {
            this.target = target;
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_duration = duration;
            m_interpolate = interpolate;
            m_eased = eased;
            TweenManager.Add(this);
        }

        internal override float Duration => m_duration > 0f ? m_duration : 0f;

        internal override void Startup() => m_start = m_getter();

        internal override void Apply(float time)
        {
            float p = m_duration > 0f ? time / m_duration : 1f;
            if (m_eased) p = -p * (p - 2f);
            m_setter(m_interpolate(m_start, m_end, p));
        }
    }

    /// <summary>Children placed on a timeline (Append at the end, Insert at a position); intervals extend it.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> m_items = new List<(float, Tween)>();
        private float m_duration;

        internal Sequence() => TweenManager.Add(this);

        internal override float Duration => m_duration;

        internal override void Startup() { }

        internal override void Apply(float time)
        {
            foreach ((float at, Tween tween) in m_items.ToArray())
            {
                if (!active) return;
                tween.Goto(time >= m_duration ? float.PositiveInfinity : time - at - tween.delay);
            }
        }

        internal Sequence Add(float at, Tween tween)
        {
            if (tween == null || tween.sequenced || !tween.active) return this;
            tween.sequenced = true;
            TweenManager.Remove(tween);
            m_items.Add((at, tween));
            m_duration = Mathf.Max(m_duration, at + tween.FullDuration);
            return this;
        }

        internal Sequence AddInterval(float interval)
        {
            m_duration += interval;
            return this;
        }

        internal void KillChildren()
        {
            foreach ((float _, Tween tween) in m_items) tween.DoKill();
        }
    }

    /// <summary>The running root tweens; advanced on Engine.Ticked, cleared on Engine.Resetting.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Ticked += Update;
            Engine.Resetting += Clear;
        }

        internal static void Add(Tween tween) => s_tweens.Add(tween);

        internal static void Remove(Tween tween) => s_tweens.Remove(tween);

        internal static int KillByTarget(object target)
        {
            int count = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.active && Equals(tween.target, target))
                {
                    tween.DoKill();
                    count++;
                }
            }
            return count;
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in s_tweens.ToArray())
                if (tween.active && !tween.sequenced) tween.Advance(deltaTime);
        }

        private static void Clear()
        {
            foreach (Tween tween in s_tweens) tween.active = false;
            s_tweens.Clear();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            new ValueTweener<float>(null, () => startValue, v => setter(v), endValue, duration, Mathf.LerpUnclamped);
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.Duration, t);

        public static Sequence AppendInterval(this Sequence s, float interval) => s.AddInterval(interval);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Add(atPosition, t);

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Tweens play from creation; Play keeps a playing tween as it is.</summary>
        public static T Play<T>(this T t) where T : Tween => t;

        public static void Kill(this Tween t) => t.DoKill();

        /// <summary>A task that ends when the tween completes or is killed.</summary>
        public static Task AsyncWaitForCompletion(this Tween t) => t.CompletionTask;
    }
}
