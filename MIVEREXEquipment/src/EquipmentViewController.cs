/*
 * Coordinates the equipment popup from static state. Init finds the popup and the main-screen
 * buttons, wires their callbacks, and registers input handlers for the main screen and the
 * Equipment region. Panel code plugs in through RegisterPanelHandler. When the popup raises
 * OnTabOpened, the previous panel's OnClose and the new panel's OnOpen run. While the popup holds
 * the Equipment region, its input goes first to tab switching, then to the open panel's handler,
 * then to the close check. ClosePopup calls OnClose on every slot, and notification callbacks feed
 * the tab badges and main-screen indicators through RefreshView.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using MIVEREX.Game;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.Equipment
{
    public enum EquipmentViewSource
    {
        Equipment,
        CraftingTable,
        // Every opening other than at a crafting table is an opening from the menu.
        Inventory = Equipment,
        Hud = Equipment,
        MenuButton = Equipment,
        Keyboard = Equipment,
    }

    public enum EquipmentPanel
    {
        None = -1,
        Inventory = 0,
        Crafting = 1,
        QuestBoard = 2,
        Journal = 3,
        Map = 4,
        // Names the map and quest views use for their panels.
        World = Map,
        QuestBoardPanel = QuestBoard,
    }

    public static class EquipmentViewController
    {
        /// <summary>
        /// Callbacks that one panel supplies; any of them may be left null, and each call site
        /// skips a null one.
        /// </summary>
        public struct EquipmentPanelHandler
        {
            public Action OnOpen;
            public Action OnClose;
            public Action<ControlSchemeMain.DefaultActions> HandleInput;
            public Func<bool> CheckNotifications;
        }
        
        private static EquipmentPopup _equipmentPopup;
        /// <summary>
        /// Filled by FindObjectsOfType, which by default returns only active objects, so buttons
        /// that are inactive at Init are not wired.
        /// </summary>
        private static EquipmentPanelMainScreenButton[] _backpackIndicatorView;
        private static EquipmentSettings _equipmentSettings;
        /// <summary>
        /// Starts at Inventory, the default value 0, so before any Deinit the first opened tab also
        /// triggers Inventory's OnClose. ClosePopup leaves this field unchanged, so reopening
        /// closes the last panel again before opening the new one.
        /// </summary>
        private static EquipmentPanel _latestOpenedEquipmentPanel;
        private static EquipmentViewSource _source;
        /// <summary>
        /// One slot per enum name, including None and the aliases, so the slots are indexed by panel
        /// value 0 to 4 and the slots past 4 stay unused.
        /// </summary>
        private static readonly EquipmentPanelHandler[] _equipmentPanelHandlers = new EquipmentPanelHandler[Enum.GetNames(typeof(EquipmentPanel)).Length];
        private static readonly HashSet<EquipmentPanel> _equipmentPanels = new HashSet<EquipmentPanel>()
        {
            EquipmentPanel.Inventory,
            EquipmentPanel.Crafting,
            EquipmentPanel.QuestBoard,
            EquipmentPanel.Journal,
            EquipmentPanel.Map,
        };

        /// <summary>
        /// Holds the set from the most recent OpenPopup and is cleared on close; input falls back
        /// to all panels when it is null.
        /// </summary>
        private static HashSet<EquipmentPanel> _latestAvailablePanelsSet;
        private static EquipmentPanel _currentPanel;

        public static EquipmentSettings Settings => _equipmentSettings;
        public static EquipmentViewSource Source => _source;
        public static HashSet<EquipmentPanel> EquipmentPanels => _equipmentPanels;

        public static void Init(EquipmentSettings settings)
        {
            // Under unit tests nothing is set, so OpenPopup later returns early on the null popup.
            if (GameContext.GameMode == GameMode.UnitTests)
            {
                return;
            }
            
            _equipmentSettings = settings;
            
            // Includes inactive objects so that a popup hidden in the scene is still found; only
            // the first result is used.
            var popups = UnityEngine.Object.FindObjectsByType<EquipmentPopup>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _backpackIndicatorView = UnityEngine.Object.FindObjectsOfType<EquipmentPanelMainScreenButton>();
            foreach (var indicatorView in _backpackIndicatorView)
            {
                // Every button opens the popup with all five panels available, on the panel
                // serialized on that button.
                indicatorView.Init(panel =>
                {
                    OpenPopup(EquipmentViewSource.Equipment, _equipmentPanels, panel);
                });
            }
            
            _equipmentPopup = popups[0];

            _equipmentPopup.OnTabOpened.AddListener(OnEquipmentPanelOpened);
            Input.RegisterRegionHandler(Input.InputRegion.Equipment, new InputRegionHandler()
            {
                OnRegionEntered = () => Input.SetVirtualCursorVisible(true),
                OnRegionExited = () => Input.SetVirtualCursorVisible(false),
                HandleInput = HandlePopupInput,
            });
            Input.RegisterRegionHandler(Input.InputRegion.MainScreenHUD, new InputRegionHandler()
            {
                HandleInput = HandleMainScreenInput,
            });
            
            // Runs last because it reads both the popup and the button array set above.
            RefreshView();
        }

        public static void Deinit()
        {
            _equipmentPopup.OnTabOpened.RemoveListener(OnEquipmentPanelOpened);
            _latestOpenedEquipmentPanel = EquipmentPanel.None;
        }
        
        public static void RegisterPanelHandler(EquipmentPanel panel, EquipmentPanelHandler handler)
        {
            // Replaces any handler already in that slot. None casts to -1, which is outside the
            // array.
            _equipmentPanelHandlers[(int)panel] = handler;
        }

        public static void OpenPopup(EquipmentViewSource source, HashSet<EquipmentPanel> availablePanels, EquipmentPanel panel = EquipmentPanel.Inventory)
        {
            if (_equipmentPopup == null)
            {
                return;
            }
            
            _source = source;
            _latestAvailablePanelsSet = availablePanels;
            _equipmentPopup.SetAvailablePanels(availablePanels);
            // If the popup rejects the panel as unavailable, the badges still refresh, time is
            // still paused and the sound still plays.
            _equipmentPopup.OpenOnPanel(panel);
            RefreshView();
            
            // Runs on every OpenPopup, including each left or right tab switch, while ClosePopup
            // resumes only once.
            if (_equipmentSettings.PauseTimeOnOpenView)
            {
                GameTimeController.PauseGame();
            }
            
            SoundController.PlayOneTimeSound2D(SoundDatabase.OpenBackpackSettings);
        }
        
        public static void ClosePopup()
        {
            if (_equipmentSettings.PauseTimeOnOpenView)
            {
                GameTimeController.ResumeGame();
            }
            
            _latestAvailablePanelsSet = null;
            _equipmentPopup.Close();

            // Every slot is visited, so a registered OnClose runs even for panels that were never
            // opened.
            foreach (var handler in _equipmentPanelHandlers)
            {
                handler.OnClose?.Invoke();
            }
        }
        
        private static void OnEquipmentPanelOpened(EquipmentPanel panel)
        {
            // Closes the previous panel before recording and opening the new one, so OnClose and
            // OnOpen always run in that order. After Deinit no panel was open (None).
            if (_latestOpenedEquipmentPanel != EquipmentPanel.None)
                _equipmentPanelHandlers[(int)_latestOpenedEquipmentPanel].OnClose?.Invoke();
            _latestOpenedEquipmentPanel = panel;
            _equipmentPanelHandlers[(int)_latestOpenedEquipmentPanel].OnOpen?.Invoke();
        }

        private static void HandleMainScreenInput(ControlSchemeMain.DefaultActions actions)
        {
	        if (actions.OpenEquipment.WasPressedThisFrame())
	        {
		        // Opens on Inventory with all five panels available.
		        OpenPopup(EquipmentViewSource.Equipment, _equipmentPanels);
	        }
        }
        
        private static void HandlePopupInput(ControlSchemeMain.DefaultActions actions)
        {
	        var currentTabIndex = (int)_latestOpenedEquipmentPanel;
	        
	        if (actions.SelectLeft.WasPressedThisFrame())
	        {
		        // Steps by enum value: from Crafting (1), left opens Inventory (0), and from
		        // Inventory nothing happens.
		        if (currentTabIndex <= 0)
		        {
			        return;
		        }

		        var availablePanels = _latestAvailablePanelsSet == null ? _equipmentPanels : _latestAvailablePanelsSet;
		        // The neighbour is requested whether or not it is in the available set; the popup
		        // then leaves the tab unchanged when it is not.
		        OpenPopup(_source, availablePanels, (EquipmentPanel)(currentTabIndex - 1));
		        
		        // Returning here keeps a tab-switch frame from reaching the panel's input or the
		        // close check.
		        return;
	        }
	        
	        if (actions.SelectRight.WasPressedThisFrame())
	        {
		        // With five panels the last index is 4 (Map), so pressing right there does
		        // nothing.
		        if (currentTabIndex >= _equipmentPanels.Count - 1)
		        {
			        return;
		        }

		        var availablePanels = _latestAvailablePanelsSet == null ? _equipmentPanels : _latestAvailablePanelsSet;
		        OpenPopup(_source, availablePanels, (EquipmentPanel)(currentTabIndex + 1));
		        
		        return;
	        }
	        
	        // The open panel sees the input before the close check, in the same frame.
	        _equipmentPanelHandlers[(int)_latestOpenedEquipmentPanel].HandleInput?.Invoke(actions);

	        // The same OpenEquipment action that opens the popup from the main screen closes it
	        // here, so the action toggles the popup.
	        if (actions.Close.WasPerformedThisFrame() || actions.OpenEquipment.WasPressedThisFrame())
	        {
		        ClosePopup();
	        }
        }

        public static bool HasAnyNotification()
        {
	        foreach (var panelHandler in _equipmentPanelHandlers)
	        {
		        // Returns at the first panel reporting true; slots with no callback count as no
		        // notification.
		        if (panelHandler.CheckNotifications?.Invoke() == true)
		        {
			        return true;
		        }
	        }
	        
	        return false;
        }

        public static void RefreshView()
        {
	        _equipmentPopup.UpdateTabsNotifications();

	        // A button's indicator lights when at least one of its related panels reports a
	        // notification; with no panels listed it stays off.
	        foreach (var indicatorView in _backpackIndicatorView)
	        {
		        var showIndicator = false;
		        foreach (var indicatorViewNotificationRelatedPanel in indicatorView.NotificationRelatedPanels)
		        {
			        if (HasNotification(indicatorViewNotificationRelatedPanel))
			        {
				        showIndicator = true;
				        break;
			        }
		        }
		        indicatorView.ShowIndicator(showIndicator);
	        }
        }

        public static bool HasNotification(EquipmentPanel panel)
        {
	        // Only values from 0 up to the slot count are checked; anything else reports no
	        // notification.
	        if ((int)panel >= _equipmentPanelHandlers.Length || (int)panel < 0)
	        {
		        return false;
	        }
	        
	        return _equipmentPanelHandlers[(int)panel].CheckNotifications?.Invoke() == true;
        }
    }
}
