/*
 * Displays one journal day: a day label, a current-day marker, the streak record and current day
 * number, plus enemy and temperature panels for the day, dusk and night periods. Init registers
 * the journal panel with the equipment view controller, passing input, open, close and
 * notification callbacks, and hooks the four buttons to the actions it is given. Deinit later
 * removes those same stored delegates. The controller fills the content through SetData and
 * SetNavigationButtonsVisibility, and the flags set by the latter also gate the trigger inputs in
 * HandleInput, so paging by input matches the visible arrows.
 */
using System;
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Equipment;
using TMPro;
using UnityEngine;

namespace MIVEREX.Journal
{
    public class JournalView : MonoBehaviour
    {
        [SerializeField] private AlvetroButton notesButton;
        [SerializeField] private AlvetroButton photosButton;
        [SerializeField] private AlvetroButton nextDayButton;
        [SerializeField] private AlvetroButton previousDayButton;
        [SerializeField] private JournalEnemyInfoView dayEnemyInfoView;
        [SerializeField] private JournalEnemyInfoView duskEnemyInfoView;
        [SerializeField] private JournalEnemyInfoView nightEnemyInfoView;
        [SerializeField] private JournalTemperatureInfoView dayTemperatureInfoView;
        [SerializeField] private JournalTemperatureInfoView duskTemperatureInfoView;
        [SerializeField] private JournalTemperatureInfoView nightTemperatureInfoView;
        [SerializeField] private TextMeshProUGUI dayIndicator;
        [SerializeField] private GameObject currentDayIndicator;
        [SerializeField] private TextMeshProUGUI dayStreakRecordIndicator;
        [SerializeField] private TextMeshProUGUI currentDayNumberIndicator;

        
        /// <summary>
        /// Kept so Deinit can remove the exact delegate instances added in Init, and so HandleInput
        /// can raise the same actions the buttons raise.
        /// </summary>
        private Action _onJournalSelected;
        private Action _onPhotosSelected;
        private Action _onNextDayButtonClicked;
        private Action _onPreviousDayButtonClicked;

        // Internal state to track button visibility for input handling
        private bool canShowNextDay;
        private bool canShowPreviousDay;
        
        /// <summary>
        /// Must run before HandleInput or Deinit, since it fills the stored actions both rely on.
        /// Each button is optional here: a missing reference only skips adding its listener.
        /// </summary>
        public void Init(Action onJournalSelected, Action onPhotosSelected, Action onNextDayButtonClicked,
            Action onPreviousDayButtonClicked, Action OnOpen, Action OnClose, Func<bool> CheckNotifications)
        {
            // HandleInput is handed to the equipment view along with the open, close and
            // notification hooks, so that controller can route journal input to it.
            EquipmentViewController.RegisterPanelHandler(EquipmentPanel.Journal,
                new EquipmentViewController.EquipmentPanelHandler
                {
                    HandleInput = HandleInput,
                    OnOpen = OnOpen,
                    OnClose = OnClose,
                    CheckNotifications = CheckNotifications,
                });

            
            _onJournalSelected = onJournalSelected;
            _onPhotosSelected = onPhotosSelected;
            _onNextDayButtonClicked = onNextDayButtonClicked;
            _onPreviousDayButtonClicked = onPreviousDayButtonClicked;

            if (notesButton != null)
            {
                notesButton.OnClick.AddVoidListener(onJournalSelected);
            }

            if (photosButton != null)
            {
                photosButton.OnClick.AddVoidListener(onPhotosSelected);
            }

            if (nextDayButton != null)
            {
                nextDayButton.OnClick.AddVoidListener(onNextDayButtonClicked);
            }

            if (previousDayButton != null)
            {
                previousDayButton.OnClick.AddVoidListener(onPreviousDayButtonClicked);
            }
        }


        public void SetNavigationButtonsVisibility(bool showPrevious, bool showNext)
        {
            // The flags are stored even when a button reference is missing, so trigger paging
            // still follows the requested visibility.
            canShowPreviousDay = showPrevious;
            canShowNextDay = showNext;
            if (previousDayButton != null)
            {
                previousDayButton.gameObject.SetActive(showPrevious);
            }

            if (nextDayButton != null)
            {
                nextDayButton.gameObject.SetActive(showNext);
            }
        }

        /// <summary>
        /// dayNumber feeds the heading and currentDayNumber feeds its own indicator, and callers
        /// may pass different values for the two. When forceDataHiding is true, enemy views get the
        /// unknown-enemy text instead of the no-enemies text, and the temperature views also
        /// receive the hiding flag.
        /// </summary>
        public void SetData(JournalViewDayData dayData, int dayNumber, bool isCurrentDay, bool forceDataHiding, int dayStreakRecord, int currentDayNumber)
        {
            if (dayIndicator != null)
            {
                dayIndicator.text = $"Day {dayNumber}";
            }

            if (currentDayIndicator != null)
            {
                currentDayIndicator.SetActive(isCurrentDay);
            }
            if (dayStreakRecordIndicator != null)
            {
                dayStreakRecordIndicator.text = dayStreakRecord.ToString();
            }
            
            if (currentDayNumberIndicator != null)
            {
                currentDayNumberIndicator.text = currentDayNumber.ToString();
            }

            // Fallback text passed to all three enemy views; the choice depends only on
            // forceDataHiding.
            string data = forceDataHiding
                ? BaseSettings<JournalBaseSettings, JournalSettings>.Settings.UnknownEnemyJournalText
                : BaseSettings<JournalBaseSettings, JournalSettings>.Settings.NoneEnemiesJournalText;

            // A period missing from EnemiesPerPeriod passes null as the enemy list, together with
            // the fallback text.
            dayEnemyInfoView.DisplayData(dayData.EnemiesPerPeriod.ContainsKey(DayPeriod.Day)
                    ? dayData.EnemiesPerPeriod[DayPeriod.Day]
                    : null,
                data, forceDataHiding);
            // The && short-circuit makes a missing snowstorm entry read as false instead of
            // throwing on the indexer. The temperature comes from GetTemperature, which adds the
            // period's baseline.
            dayTemperatureInfoView.SetData(dayData.SnowstormPerPeriod.ContainsKey(DayPeriod.Day) &&
                                           dayData.SnowstormPerPeriod[DayPeriod.Day],
                dayData.GetTemperature(DayPeriod.Day),
                BaseSettings<JournalBaseSettings, JournalSettings>.Settings.UnknownTempJournalText, forceDataHiding);

            duskEnemyInfoView.DisplayData(dayData.EnemiesPerPeriod.ContainsKey(DayPeriod.Dusk)
                    ? dayData.EnemiesPerPeriod[DayPeriod.Dusk]
                    : null,
                data, forceDataHiding);
            duskTemperatureInfoView.SetData(dayData.SnowstormPerPeriod.ContainsKey(DayPeriod.Dusk) &&
                                            dayData.SnowstormPerPeriod[DayPeriod.Dusk],
                dayData.GetTemperature(DayPeriod.Dusk),
                BaseSettings<JournalBaseSettings, JournalSettings>.Settings.UnknownTempJournalText, forceDataHiding);

            nightEnemyInfoView.DisplayData(dayData.EnemiesPerPeriod.ContainsKey(DayPeriod.Night)
                    ? dayData.EnemiesPerPeriod[DayPeriod.Night]
                    : null,
                data, forceDataHiding);
            nightTemperatureInfoView.SetData(dayData.SnowstormPerPeriod.ContainsKey(DayPeriod.Night) &&
                                             dayData.SnowstormPerPeriod[DayPeriod.Night],
                dayData.GetTemperature(DayPeriod.Night),
                BaseSettings<JournalBaseSettings, JournalSettings>.Settings.UnknownTempJournalText, forceDataHiding);
        }

        /// <summary>
        /// Removes the delegates stored by Init, so Init must have run first for the references to
        /// match what was added.
        /// </summary>
        public void Deinit()
        {
            notesButton.OnClick.RemoveVoidListener(_onJournalSelected);
            photosButton.OnClick.RemoveVoidListener(_onPhotosSelected);
            nextDayButton.OnClick.RemoveVoidListener(_onNextDayButtonClicked);
            previousDayButton.OnClick.RemoveVoidListener(_onPreviousDayButtonClicked);
        }
        
        /// <summary>
        /// The checks are separate ifs with no early return, so a frame that closes the popup still
        /// processes panel switches and day paging pressed in that same frame.
        /// </summary>
        public void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // Close journal (toggle)
            if (actions.Journal.WasPressedThisFrame() ||
                actions.Close.WasPerformedThisFrame())
            {
                EquipmentViewController.ClosePopup();
            }
            // Switch to notes panel
            if (actions.NotesPanel.WasPerformedThisFrame())
            {
                _onJournalSelected?.Invoke();
            }
            // Switch to photos panel
            if (actions.PhotosPanel.WasPerformedThisFrame())
            {
                _onPhotosSelected?.Invoke();
            }
            // Previous day (triggerLeft action)
            if (actions.TriggerLeft.WasPerformedThisFrame() && canShowPreviousDay)
            {
                _onPreviousDayButtonClicked?.Invoke();
            }
            // Next day (triggerRight action)
            if (actions.TriggerRight.WasPerformedThisFrame() && canShowNextDay)
            {
                _onNextDayButtonClicked?.Invoke();
            }
        }
    }
}
