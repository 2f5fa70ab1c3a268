/*
 * Queues hint texts and plays them through one coroutine, which shows each on the HintView found
 * at Init for the configured time, then hides the view once the queue is empty. ShowHint appends
 * to the queue, or clears it and stops the coroutine first when replacing.
 */
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using UnityEngine;

namespace MIVEREX.Hints
{
    /// <summary>
    /// Shows already-localized hints one at a time on the scene's HintView, each for the
    /// configured time; hints asked for while one shows wait their turn.
    /// </summary>
    public static class HintsViewController
    {
        private static readonly Queue<string> _queue = new Queue<string>();
        private static HintsSettings _settings;
        private static HintView _view;
        private static Coroutine _showing;
        private static int _session;

        public static string CurrentHint { get; private set; }

        public static void Init(HintsSettings settings)
        {
            _settings = settings;
            _queue.Clear();
            _showing = null;
            CurrentHint = null;
            _session++;
            // Inactive views count too; with none found, hints still cycle through CurrentHint but
            // nothing is drawn.
            _view = Object.FindObjectOfType<HintView>(true);
            if (_view != null) _view.Hide();
        }

        public static void Deinit()
        {
            if (_showing != null) CoroutineUtility.StopRoutine(_showing);
            _showing = null;
            _queue.Clear();
            CurrentHint = null;
            _session++;
            _view = null;
        }

        /// <summary>
        /// replaceCurrent drops the hint on screen and the waiting ones for this one. An empty text
        /// shows nothing.
        /// </summary>
        public static void ShowHint(string hintText, HintSource source = HintSource.Game, bool replaceCurrent = false, float delay = 0f)
        {
            if (string.IsNullOrEmpty(hintText)) return;

            if (delay > 0f)
            {
                // Init and Deinit bump the counter, so a hint delayed across a restart is dropped
                // when its timer fires.
                int session = _session;
                CoroutineUtility.InvokeAfterDelay(() =>
                {
                    // The recursive call passes no delay, so it queues at once.
                    if (session == _session) ShowHint(hintText, source, replaceCurrent);
                }, delay);
                return;
            }

            if (replaceCurrent)
            {
                _queue.Clear();
                if (_showing != null) CoroutineUtility.StopRoutine(_showing);
                // Cleared so the check below starts a fresh coroutine for this hint.
                _showing = null;
            }

            _queue.Enqueue(hintText);
            // Only one coroutine runs; a hint added while it runs is picked up by its loop.
            if (_showing == null) _showing = CoroutineUtility.StartRoutine(ShowQueued());
        }

        private static IEnumerator ShowQueued()
        {
            while (_queue.Count > 0)
            {
                CurrentHint = _queue.Dequeue();
                if (_view != null) _view.Show(CurrentHint);
                // Without settings each hint stays four seconds.
                yield return new WaitForSeconds(_settings != null ? _settings.HintVisibleTimeInSeconds : 4f);
            }

            CurrentHint = null;
            if (_view != null) _view.Hide();
            // Cleared last so the next ShowHint knows to start a new coroutine.
            _showing = null;
        }
    }
}
