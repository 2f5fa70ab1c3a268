/*
 * A static coordinator for the journal. Init finds the scene views (inactive ones included), wires
 * their callbacks, precomputes 20 days of enemy, temperature and snowstorm data, and registers
 * input and streak listeners. Two shared fields, the zero-based _displayedDayIndex into that array
 * and the one-based _currentDayNumber, are reset from the day-night cycle whenever the journal or
 * a panel opens. ChangeDayIndex then moves them, and the day number can pass the array end while
 * the last entry is reused. Opening a list panel or an item pushes an input region, and each close
 * callback removes the matching region.
 */
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.DayNightCycle;
using MIVEREX.Equipment;
using MIVEREX.Temperature;
using MIVEREX.SurvivedStreak;
using UnityEngine;

namespace MIVEREX.Journal
{
    using Debug = UnityEngine.Debug;
    public static class JournalViewController
    {
        private static NotesPopupView _notesPopupView;
        private static PhotosPopupView _photosPopupView;
        private static NotePopupView _notePopupView;
        private static PhotoPopupView _photoPopupView;
        private static JournalView _journalView;
        /// <summary>
        /// Index i holds the data for zero-based day i. It is filled once in Init and not rebuilt
        /// afterwards.
        /// </summary>
        private static JournalViewDayData[] _journalDayDataArray;
        /// <summary>
        /// Every write keeps this below the array length, and readers also cap it with Mathf.Min.
        /// </summary>
        private static int _displayedDayIndex = 0;
        /// <summary>
        /// The one-based day shown in the journal. Unlike the index, it is not capped at the array
        /// size.
        /// </summary>
        private static int _currentDayNumber = 1;
        private static bool _hasNewStreak = false;

        private static DynamicNavigationGraph _navigationGraphGenerator;

        public static void Init()
        {
            // The main-region handler only opens the journal. Once it is open, input reaches
            // JournalView.HandleInput through the equipment panel handler.
            Input.RegisterRegionHandler(Input.InputRegion.Journal, new InputRegionHandler
            {
                HandleInput = HandleMainInput
            });
            
            // A newly added note or photo opens its list panel and then its own popup, pushing the
            // list region first and the item region second.
            JournalController.JournalItemAdded.AddListener((type, id) =>
            {
                if (type == JournalItemType.Note)
                {
                    OpenNotesPanel();
                    OnNoteSelected(id);
                }
                else if (type == JournalItemType.Photo)
                {
                    OpenPhotosPanel();
                    OnPhotoSelected(id);
                }
            });

            // Passing true makes FindObjectOfType also search inactive objects, so the views are
            // found even while disabled.
            _notePopupView = GameObject.FindObjectOfType<NotePopupView>(true);
            _notePopupView.Init(OnCloseNote);
            // Closing right after Init starts the popup hidden. Close also fires the close
            // callback, which removes the popup's input region.
            _notePopupView.Close();

            _photoPopupView = GameObject.FindObjectOfType<PhotoPopupView>(true);
            _photoPopupView.Init(OnClosePhoto);
            _photoPopupView.Close();

            _notesPopupView = GameObject.FindObjectOfType<NotesPopupView>(true);
            _notesPopupView.Init(OnNoteSelected, OnNotesPopupClosed);
            _notesPopupView.Close();

            _photosPopupView = GameObject.FindObjectOfType<PhotosPopupView>(true);
            _photosPopupView.Init(OnPhotoSelected, OnPhotosPopupClosed);
            _photosPopupView.Close();
            
            _journalView = GameObject.FindObjectOfType<JournalView>(true);
            // The next and previous buttons map to ChangeDayIndex(1) and ChangeDayIndex(-1).
            _journalView.Init(OpenNotesPanel, OpenPhotosPanel, () => ChangeDayIndex(1), () => ChangeDayIndex(-1),
                OnOpen, OnClose, CheckNotifications);

            // Days 0 to 19 are computed up front from the enemy and temperature settings. Later
            // day numbers reuse entry 19.
            _journalDayDataArray = new JournalViewDayData[20];
            for (int day = 0; day < _journalDayDataArray.Length; day++)
                _journalDayDataArray[day] = CreateJournalDayData(day);


            // Initialize the navigation graph generator with 16 predicted buttons and transition capacity for 4x4 matrix
            _navigationGraphGenerator =
                new DynamicNavigationGraph(16, DynamicNavigationGraph.CalculateTotalTransitionsForMatrixGraph(4, 4));

            SurvivedStreakController.OnSurvivalStreak.AddListener(OnNewStreak);
        }

        /// <summary>
        /// Sets the flag that CheckNotifications reports, then refreshes the equipment view so it
        /// can show the notification.
        /// </summary>
        private static void OnNewStreak(SurvivedStreakController.SurvivalStreakInfo streakInfo)
        {
            _hasNewStreak = true;
            EquipmentViewController.RefreshView();
        }

        /// <summary>
        /// Resets to the cycle's day on every opening, so a day paged to earlier is not remembered.
        /// Data hiding is passed as false here even when the day is past the streak record.
        /// </summary>
        private static void OnOpen()
        {
            // Synchronize current day with game day cycle when journal opens
            SynchronizeCurrentDayWithCycle();
            UpdateDayNavigationButtons();
            _journalView.SetData(
                _journalDayDataArray[Mathf.Min(_displayedDayIndex, _journalDayDataArray.Length - 1)], _currentDayNumber,
                DayNightCycleController.CurrentDay + 1 == _currentDayNumber, false,
                SurvivedStreakController.LastDayRecord, _currentDayNumber);

            // The flag is cleared before the refresh, so the refreshed view sees no pending
            // notification.
            if (_hasNewStreak)
            {
                _hasNewStreak = false;
                EquipmentViewController.RefreshView();
            }
        }

        private static bool CheckNotifications()
        {
            return _hasNewStreak;
        }

        private static void OnClose()
        {
            _hasNewStreak = false;
        }

        /// <summary>
        /// Example: cycle day 25 gives index 19 (clamped to the 20-entry array) and day number 26.
        /// </summary>
        private static void SynchronizeCurrentDayWithCycle()
        {
            int cycleDay = DayNightCycleController.CurrentDay;
            _displayedDayIndex = Mathf.Clamp(cycleDay, 0, _journalDayDataArray.Length - 1);
            _currentDayNumber = cycleDay + 1;
        }

        /// <summary>
        /// day is the zero-based target. Going forward, the index follows only while the target is
        /// inside the array, and going back it is clamped. The day number moves in every case.
        /// Example: at day 20 (index 19), +1 gives target 20, which is not below 20, so the index
        /// stays 19 and the view shows day 21 using day 20's data. A direction of 0 leaves the
        /// index unchanged.
        /// </summary>
        public static void ChangeDayIndex(int direction)
        {
            int day = _currentDayNumber - 1 + direction;
            //if in range, change day
            if (day < _journalDayDataArray.Length)
                _displayedDayIndex = direction >= 0 ? (direction > 0 ? day : _displayedDayIndex) : Mathf.Clamp(day, 0, _journalDayDataArray.Length - 1);
            _currentDayNumber += direction;

            LogCurrentDayData();

            _journalView.SetData(
                _journalDayDataArray[Mathf.Min(_displayedDayIndex, _journalDayDataArray.Length - 1)], _currentDayNumber,
                DayNightCycleController.CurrentDay + 1 == _currentDayNumber,
                (SurvivedStreakController.LastDayRecord + 1 < _currentDayNumber),
                SurvivedStreakController.LastDayRecord, DayNightCycleController.CurrentDay + 1);
            
            UpdateDayNavigationButtons();
        }

        private static void UpdateDayNavigationButtons()
        {
            // Previous shows above day 1. Next shows up to two days past the record, so a record
            // of 3 lets paging reach day 5 and no further.
            bool canShowPrevious = _currentDayNumber > 1;
            bool canShowNext = _currentDayNumber < SurvivedStreakController.LastDayRecord + 2;
            _journalView.SetNavigationButtonsVisibility(canShowPrevious, canShowNext);
        }

        /// <summary>
        /// Order matters: the popup must open first, so its buttons are already shown or hidden
        /// before the graph reads their rects and picks the first active one.
        /// </summary>
        public static void OpenNotesPanel()
        {
            // Synchronize current day with game day cycle when opening notes panel
            SynchronizeCurrentDayWithCycle();

            Input.PushRegion(Input.InputRegion.NotesPopup);

            _notesPopupView.Open(JournalController.NotesIds);

            // Initialize and pass the navigation graph to the notes popup
            var rectTransforms = _notesPopupView.NoteButtonRects;

            // The popup's OnNodeSelected becomes the graph's node callback, and the graph starts
            // on the first active button.
            NavigationGraph navigationGraph =
                _navigationGraphGenerator.GenerateGraph(rectTransforms, _notesPopupView.OnNodeSelected, null,
                    GetFirstVisibleButtonIndex(rectTransforms));
            _notesPopupView.InitializeWithNavigationGraph(navigationGraph);
        }

        private static void LogCurrentDayData()
        {
            LogDayDataToConsole(
                    _journalDayDataArray[Mathf.Min(_displayedDayIndex, _journalDayDataArray.Length - 1)], _currentDayNumber);
        }
 
        /// <summary>
        /// Builds one rich-text console entry with a block for each period that has an enemies
        /// entry; periods absent from EnemiesPerPeriod are not logged. The temperature line comes
        /// from GetTemperature, so it includes the baseline.
        /// </summary>
        private static void LogDayDataToConsole(JournalViewDayData dayData, int dayNumber)
        {
            string log = string.Format("<b><color=yellow>Day {0} Data:</color></b>\n", dayNumber);
             foreach (DayPeriod period in dayData.EnemiesPerPeriod.Keys)
             {
                 string enemiesString = string.Join(", ", dayData.EnemiesPerPeriod[period]);
                 float minTemperature = dayData.GetTemperature(period);
                 string snowStormStatus = dayData.SnowstormPerPeriod.ContainsKey(period) && dayData.SnowstormPerPeriod[period] ? "Yes" : "No";

                 log += string.Format("  <color=cyan>Period: {0}</color>\n", period);  
                 log += "    <color=green>Enemies: " + enemiesString + "</color>\n";
                 log += string.Format("    <color=blue>Min Temperature: {0}°C</color>\n", minTemperature);
                 log += "    <color=red>Snowstorm: " + snowStormStatus + "</color>\n";
             }
            Debug.Log(log);
        }

        public static void OpenPhotosPanel()
        {
            // Synchronize current day with game day cycle when opening photos panel
            SynchronizeCurrentDayWithCycle();

            Input.PushRegion(Input.InputRegion.PhotosPopup);

            _photosPopupView.Open(JournalController.PhotosIds);

            var rectTransforms = _photosPopupView.PhotoButtonRects;

            NavigationGraph navigationGraph =
                _navigationGraphGenerator.GenerateGraph(rectTransforms, _photosPopupView.OnNodeSelected, null,
                    GetFirstVisibleButtonIndex(rectTransforms));
            _photosPopupView.InitializeWithNavigationGraph(navigationGraph);
        }
        
        /// <summary>
        /// Checks activeSelf, the button's own flag, not whether its parents are active. Example:
        /// if buttons 0 and 1 are hidden and button 2 is shown, it returns 2. With none active, it
        /// falls back to 0.
        /// </summary>
        private static int GetFirstVisibleButtonIndex(IReadOnlyList<RectTransform> rectTransforms)
        {
            for (int i = 0; i < rectTransforms.Count; i++)
            {
                if (rectTransforms[i].gameObject.activeSelf)
                {
                    return i;
                }
            }
            return 0;
        }
 
        /// <summary>
        /// The popup opens before its region is pushed. The matching removal happens in OnCloseNote
        /// when the popup closes.
        /// </summary>
        private static void OnNoteSelected(string noteId)
        {
            var note = JournalDatabase.GetNote(noteId);
            _notePopupView.Open(note.NoteContent, note.NoteTitle);
            Input.PushRegion(Input.InputRegion.NotePopup);
        }

        private static void OnPhotoSelected(string photoId)
        {
            var photo = JournalDatabase.GetPhoto(photoId);
            _photoPopupView.Open(photo.Photo, photo.PhotoDescription);
            Input.PushRegion(Input.InputRegion.PhotoPopup);
        }

        /// <summary>
        /// Pairs with the push in OpenNotesPanel.
        /// </summary>
        private static void OnNotesPopupClosed()
        {
            Input.RemoveRegion(Input.InputRegion.NotesPopup);
        }

        /// <summary>
        /// Pairs with the push in OpenPhotosPanel.
        /// </summary>
        private static void OnPhotosPopupClosed()
        {
            Input.RemoveRegion(Input.InputRegion.PhotosPopup);
        }

        private static void OnCloseNote()
        {
            Input.RemoveRegion(Input.InputRegion.NotePopup);
        }

        private static void OnClosePhoto()
        {
            Input.RemoveRegion(Input.InputRegion.PhotoPopup);
        }

        public static void Deinit()
        {
            _journalView.Deinit();
            _notesPopupView.Deinit();
            _photosPopupView.Deinit();
            _notePopupView.Deinit();
            _photoPopupView.Deinit();

            SurvivedStreakController.OnSurvivalStreak.RemoveListener(OnNewStreak);
        }
        
        /// <summary>
        /// Called once per day index from Init. The HashSet drops duplicate enemy names before the
        /// list is stored. Every period in DayPeriods.AllValues gets an entry in all three maps, so
        /// lookups for those periods find a value.
        /// </summary>
        private static JournalViewDayData CreateJournalDayData(int day)
        {
            JournalViewDayData journalViewDayData = new JournalViewDayData();
            foreach (DayPeriod dayPeriod in DayPeriods.AllValues)
            {
                // Fill enemies data for the specific day and period.
                HashSet<string> enemiesThisPeriod =
                    new HashSet<string>(Enemies.EnemyController.GetEnemyNamesForDayAndPeriod(day, dayPeriod));
                journalViewDayData.EnemiesPerPeriod[dayPeriod] = new List<string>(enemiesThisPeriod);

                // Fill temperature data for the specific day and period.
                float temperature =
                    BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings
                        .GetLowestTemperatureForDayAndPeriod(day, dayPeriod);
                journalViewDayData.SetTemperature(dayPeriod, temperature);

                // Fill snowstorm data for the specific day and period.
                string data = "";
                // Only the bool result is kept; whatever the settings write into data is
                // discarded.
                bool isSnowStorm = BaseSettings<WorldTemperatureBaseSettings, WorldTemperatureSettings>.Settings
                    .IsSnowstormAtDayPeriod(day, dayPeriod, ref data);
                journalViewDayData.SnowstormPerPeriod[dayPeriod] = isSnowStorm;
            }

            return journalViewDayData;
        }
        
        /// <summary>
        /// Opens the equipment popup from the HUD on the Journal panel. Closing with the same key
        /// is handled by JournalView.HandleInput.
        /// </summary>
        private static void HandleMainInput(ControlSchemeMain.DefaultActions actions)
        {
            if (actions.Journal.WasPressedThisFrame())
            {
                EquipmentViewController.OpenPopup(EquipmentViewSource.Hud,
                    EquipmentViewController.EquipmentPanels, EquipmentPanel.Journal);
            }
        }
    }
}
