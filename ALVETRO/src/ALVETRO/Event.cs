/*
 * Provides events with zero to four typed arguments, each backed by its own EventListeners
 * instance. Each public Event class forwards adds, removes and clears to that instance. Its Invoke
 * passes a call that applies the arguments to each typed listener, while void listeners run
 * without the arguments. No listener state is shared between events.
 */
using System;
using System.Collections.Generic;

namespace ALVETRO
{
    /// <summary>
    /// Listener lists behind the Event family. Invoke works on a snapshot, so a listener may add,
    /// remove or clear listeners of the event it is called from; one-time listeners are dropped
    /// before they run. Typed listeners run first, then void ones, then one-time ones.
    /// </summary>
    internal sealed class EventListeners<TListener> where TListener : Delegate
    {
        /// <summary>
        /// Typed listeners. Duplicates are allowed, and each copy runs.
        /// </summary>
        private readonly List<TListener> _listeners = new List<TListener>();
        private readonly List<Action> _voidListeners = new List<Action>();
        /// <summary>
        /// Only the argument-less Event exposes a way to add to this list.
        /// </summary>
        private readonly List<Action> _oneTimeVoidListeners = new List<Action>();

        public void Add(TListener listener)
        {
            // Null is ignored here and in the other Add methods, so Invoke never meets a null
            // delegate.
            if (listener != null)
                _listeners.Add(listener);
        }

        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice must be
        /// removed twice.
        /// </summary>
        public void Remove(TListener listener) => _listeners.Remove(listener);

        public void AddVoid(Action listener)
        {
            if (listener != null)
                _voidListeners.Add(listener);
        }

        public void AddOneTimeVoid(Action listener)
        {
            if (listener != null)
                _oneTimeVoidListeners.Add(listener);
        }

        /// <summary>
        /// The void list is searched first. The one-time list is tried only when nothing was
        /// removed there, so one call removes one entry.
        /// </summary>
        public void RemoveVoid(Action listener)
        {
            if (!_voidListeners.Remove(listener))
                _oneTimeVoidListeners.Remove(listener);
        }

        public void Clear()
        {
            _listeners.Clear();
            _voidListeners.Clear();
            _oneTimeVoidListeners.Clear();
        }

        public void Invoke(Action<TListener> call)
        {
            // Copies are taken before any listener runs. Listeners added during this Invoke wait
            // for the next one, and ones removed during it still run this time.
            TListener[] listeners = _listeners.Count > 0 ? _listeners.ToArray() : Array.Empty<TListener>();
            Action[] voidListeners = _voidListeners.Count > 0 ? _voidListeners.ToArray() : Array.Empty<Action>();
            Action[] oneTime = Array.Empty<Action>();
            if (_oneTimeVoidListeners.Count > 0)
            {
                oneTime = _oneTimeVoidListeners.ToArray();
                // Cleared before the calls are made. A one-time listener that invokes the same
                // event again therefore does not run twice, and one added during the call waits
                // for the next Invoke.
                _oneTimeVoidListeners.Clear();
            }

            foreach (TListener listener in listeners)
                call(listener);
            foreach (Action listener in voidListeners)
                listener();
            foreach (Action listener in oneTime)
                listener();
        }
    }

    // The constructor flag: no caller passes true and its meaning is not visible in the code, so
    // it changes nothing.

    public class Event
    {
        private readonly EventListeners<Action> _l = new EventListeners<Action>();

        public Event(bool flag = false) { }

        public void AddVoidListener(Action listener) => _l.AddVoid(listener);
        public void RemoveVoidListener(Action listener) => _l.RemoveVoid(listener);
        public void AddOneTimeVoidListener(Action listener) => _l.AddOneTimeVoid(listener);
        public void Clear() => _l.Clear();
        /// <summary>
        /// The argument-less Event never has typed listeners, so the null call is never reached.
        /// </summary>
        public void Invoke() => _l.Invoke(null);
    }

    /// <summary>
    /// Event&lt;T1&gt; through Event&lt;T1, T2, T3, T4&gt; share this shape. Unlike Event, they
    /// offer no one-time listeners.
    /// </summary>
    public class Event<T1>
    {
        private readonly EventListeners<Action<T1>> _l = new EventListeners<Action<T1>>();

        public Event(bool flag = false) { }

        public void AddListener(Action<T1> listener) => _l.Add(listener);
        public void RemoveListener(Action<T1> listener) => _l.Remove(listener);
        public void AddVoidListener(Action listener) => _l.AddVoid(listener);
        public void RemoveVoidListener(Action listener) => _l.RemoveVoid(listener);
        public void Clear() => _l.Clear();
        /// <summary>
        /// Typed listeners receive a, then void listeners run without it.
        /// </summary>
        public void Invoke(T1 a) => _l.Invoke(l => l(a));
    }

    public class Event<T1, T2>
    {
        private readonly EventListeners<Action<T1, T2>> _l = new EventListeners<Action<T1, T2>>();

        public Event(bool flag = false) { }

        public void AddListener(Action<T1, T2> listener) => _l.Add(listener);
        public void RemoveListener(Action<T1, T2> listener) => _l.Remove(listener);
        public void AddVoidListener(Action listener) => _l.AddVoid(listener);
        public void RemoveVoidListener(Action listener) => _l.RemoveVoid(listener);
        public void Clear() => _l.Clear();
        public void Invoke(T1 a, T2 b) => _l.Invoke(l => l(a, b));
    }

    public class Event<T1, T2, T3>
    {
        private readonly EventListeners<Action<T1, T2, T3>> _l = new EventListeners<Action<T1, T2, T3>>();

        public Event(bool flag = false) { }

        public void AddListener(Action<T1, T2, T3> listener) => _l.Add(listener);
        public void RemoveListener(Action<T1, T2, T3> listener) => _l.Remove(listener);
        public void AddVoidListener(Action listener) => _l.AddVoid(listener);
        public void RemoveVoidListener(Action listener) => _l.RemoveVoid(listener);
        public void Clear() => _l.Clear();
        public void Invoke(T1 a, T2 b, T3 c) => _l.Invoke(l => l(a, b, c));
    }

    public class Event<T1, T2, T3, T4>
    {
        private readonly EventListeners<Action<T1, T2, T3, T4>> _l = new EventListeners<Action<T1, T2, T3, T4>>();

        public Event(bool flag = false) { }

        public void AddListener(Action<T1, T2, T3, T4> listener) => _l.Add(listener);
        public void RemoveListener(Action<T1, T2, T3, T4> listener) => _l.Remove(listener);
        public void AddVoidListener(Action listener) => _l.AddVoid(listener);
        public void RemoveVoidListener(Action listener) => _l.RemoveVoid(listener);
        public void Clear() => _l.Clear();
        public void Invoke(T1 a, T2 b, T3 c, T4 d) => _l.Invoke(l => l(a, b, c, d));
    }
}
