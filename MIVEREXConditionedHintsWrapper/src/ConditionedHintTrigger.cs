/*
 * Base for hint assets that each step through an ordered list of localization keys and show one
 * hint per call. Subclasses subscribe to game events in Init and call GetCurrentHint when their
 * condition holds. Most of them unsubscribe again in Deinit. The base Deinit also clears
 * OnLastHintTriggered, which fires whenever the final key is handed out.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.ConditionedHintsWrapper
{
    public abstract class ConditionedHintTrigger : ScriptableObject
    {
        #region Public Fields

        public string GUID => guid;
        public bool IsOneTime => isOneTime;

        /// <summary>
        /// Raised from GetCurrentHint each time the last key, or an empty list, is reached.
        /// ConditionedHitsController listens here to retire one-time triggers.
        /// </summary>
        public readonly ALVETRO.Event OnLastHintTriggered = new(false);

        #endregion

        #region Public Methods

        public abstract void Init();

        public virtual void Deinit() => OnLastHintTriggered.Clear();

        #endregion

        #region Private Fields

        [SerializeField]
        [HideInInspector]
        protected string guid = Guid.NewGuid().ToString();
        [SerializeField]
        [LocalizationKeyReference]
        private List<string> hintTextKeys = new();
        [SerializeField]
        protected bool isOneTime;

        /// <summary>
        /// Index of the next key to hand out. It stops advancing at the last key, and it is not
        /// serialized because it is private with no SerializeField.
        /// </summary>
        private int _currentHintIndex;

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the localized text for the key at the current index, then advances. With three
        /// keys, the calls return keys 0, 1 and 2, and the third call raises OnLastHintTriggered.
        /// Later calls keep returning key 2 and raise the event again. A null or empty list passes
        /// an empty key to the localizer and raises the event at once.
        /// </summary>
        protected string GetCurrentHint()
        {
            string hintid = string.Empty;
            bool allHintsSeen = false;

            if (hintTextKeys == null
                || hintTextKeys.Count == 0
            )
            {
                allHintsSeen = true;
            }
            else
            {
                hintid = hintTextKeys[_currentHintIndex];

                if (_currentHintIndex < hintTextKeys.Count - 1)
                {
                    ++_currentHintIndex;
                }
                else
                {
                    allHintsSeen = true;
                }
            }

            if (allHintsSeen)
            {
                OnLastHintTriggered.Invoke();
            }

            return LocalizationController.GetLocalizedString(hintid);
        }

        #endregion
    }
}
