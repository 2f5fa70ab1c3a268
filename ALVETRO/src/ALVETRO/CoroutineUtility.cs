/*
 * Lets static code start, stop and schedule coroutines by running all of them on one component
 * that is created on first use and kept across scene loads. The Invoke helpers wrap a callback in
 * a small coroutine that waits seconds, frames or the end of the frame, then calls the callback
 * once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ALVETRO
{
    /// <summary>
    /// Runs coroutines for static code on one hidden object kept across scene loads, so they
    /// outlive the component or scene that started them.
    /// </summary>
    public static class CoroutineUtility
    {
        private sealed class CoroutineHost : MonoBehaviour { }

        private static CoroutineHost _host;

        private static CoroutineHost Host
        {
            get
            {
                // Unity's overloaded null check is also true once the host object has been
                // destroyed, so a new host is made in that case.
                if (_host == null)
                {
                    GameObject go = new GameObject("CoroutineUtility");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<CoroutineHost>();
                }

                return _host;
            }
        }

        public static Coroutine StartRoutine(IEnumerator routine) => Host.StartCoroutine(routine);

        public static void StopRoutine(Coroutine routine)
        {
            // Does not create a host: when there is none, there is nothing to stop.
            if (routine != null && _host != null)
                _host.StopCoroutine(routine);
        }

        public static void InvokeAfterDelay(Action action, float delaySeconds) =>
            StartRoutine(AfterDelay(action, delaySeconds));

        public static void InvokeAfterDelayInFrames(Action action, int frames) =>
            StartRoutine(AfterFrames(action, frames));

        public static void InvokeAtEndOfFrame(Action action) => StartRoutine(AtEndOfFrame(action));

        private static IEnumerator AfterDelay(Action action, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            action();
        }

        /// <summary>
        /// With frames at zero or below, the action runs at once inside the start call, before it
        /// returns; with 2 it runs two frames later.
        /// </summary>
        private static IEnumerator AfterFrames(Action action, int frames)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
            action();
        }

        private static IEnumerator AtEndOfFrame(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }
    }
}
