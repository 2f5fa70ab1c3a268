/*
 * Links quest data to the equipment screen's quest board panel and to player input. Init must run
 * once first: it registers the panel and main-input handlers, finds and initializes both popup
 * views (inactive ones included), and sizes a navigation graph for the board grid. Opening the
 * board fills it from QuestController.CurrentQuests and builds navigation over its buttons.
 * Selecting a quest pushes a popup input region that closing removes. New objectives refresh the
 * equipment view.
 */
using System.Linq;
using MIVEREX.Equipment;
using static MIVEREX.Input;
using UnityEngine;

namespace MIVEREX.Quests
{
	/// <summary>
	/// Explicit values; GetColorForQuestType gives any other value the default color.
	/// </summary>
	public enum QuestType
	{
		MainQuest = 0,
		SideQuest = 1,
		UpkeepingQuest = 2,
	}
	
	public static class QuestViewController
	{
		private static QuestBoardPopupView _questBoardPopupView;
		private static QuestPopupView _questPopupView;
		private static QuestColorSettings _questColorSettings;
		
		/// <summary>
		/// Stays null until the board opens with at least one quest, and HandleQuestBoardInput
		/// skips navigation while it is null.
		/// </summary>
		private static NavigationGraph navigationGraph;
		/// <summary>
		/// Allocated once in Init and reused to generate a graph on each board open.
		/// </summary>
		private static DynamicNavigationGraph dynamicNavigationGraph;
		
		public static void Init(QuestSettings questSettings)
		{
			EquipmentViewController.RegisterPanelHandler(EquipmentPanel.QuestBoardPanel, new EquipmentViewController.EquipmentPanelHandler() 
			{
				HandleInput = HandleQuestBoardInput,
				CheckNotifications = QuestController.HasNewObjectives
			});
			
			Input.RegisterRegionHandler(InputRegion.MainRegion, new InputRegionHandler()
			{
				HandleInput = HandleMainInput,
			});
			
			_questColorSettings = questSettings.QuestColorSettings;
			// Passing true also finds a view on an inactive object.
			_questBoardPopupView = Object.FindObjectOfType<QuestBoardPopupView>(true);			
			_questBoardPopupView.Init(OnQuestSelected, OnQuestBoardOpened, questSettings.QuestBoardSizeLimit);

			_questPopupView = Object.FindObjectOfType<QuestPopupView>(true);
			_questPopupView.Init(OnCloseQuest, OnOpenedQuest);
			// The quest popup starts closed until a quest is selected.
			_questPopupView.Close();

			// The node count is the grid's cell count. For example, a limit of (4,3) gives 12
			// nodes, with y passed as the first dimension when counting transitions.
			dynamicNavigationGraph = new DynamicNavigationGraph(questSettings.QuestBoardSizeLimit.x * questSettings.QuestBoardSizeLimit.y,
				DynamicNavigationGraph.CalculateTotalTransitionsForMatrixGraph(questSettings.QuestBoardSizeLimit.y, questSettings.QuestBoardSizeLimit.x));

			QuestController.OnNewObjectivesCreated.AddVoidListener(OnNewQuestObjective);
		}

		private static void HandleMainInput(ControlSchemeMain.DefaultActions actions)
		{
			if (actions.QuestBoard.WasPressedThisFrame())
			{
				EquipmentViewController.OpenPopup(EquipmentViewSource.Keyboard,
					EquipmentViewController.EquipmentPanels,
					EquipmentPanel.QuestBoardPanel);
			}
		}

		private static void OnNewQuestObjective()
		{
			EquipmentViewController.RefreshView();
		}
		
		private static void OnQuestBoardOpened()
		{
			_questBoardPopupView.OnOpen(QuestController.CurrentQuests);
			// A graph is built only when there is at least one quest, starting at the first
			// visible button.
			if (QuestController.CurrentQuests.Count > 0)
			{
				navigationGraph = dynamicNavigationGraph.GenerateGraph(_questBoardPopupView.QuestBoardButtonRects, _questBoardPopupView.Highlight, null, _questBoardPopupView.GetFirstVisibleQuestButtonIndex());
				navigationGraph?.SelectDefaultNode();
			}
		}

		private static void OnQuestSelected(string questID)
		{
			// An unknown ID opens nothing.
			QuestState questState = QuestController.CurrentQuests.FirstOrDefault(x => x.QuestID == questID);
			if (questState == null)
			{
				return;
			}
			
			questState.HasNewObjective = false;
			
			// Pushes the popup's input region; OnCloseQuest removes it, keeping the two paired.
			Input.PushRegion(InputRegion.QuestBoardPopup);
			_questPopupView.Open(questState);
		}

		private static void OnOpenedQuest(QuestState questState)
		{ 
			// Clears the unseen flag and refreshes the equipment view.
			questState.HasNewObjective = false;
			EquipmentViewController.RefreshView();
		}

		private static void OnCloseQuest()
		{
			Input.RemoveRegion(InputRegion.QuestBoardPopup);
		}

		public static void Deinit()
		{
			_questPopupView.Deinit();
			_questBoardPopupView.Deinit();
		}

		public static Color GetColorForQuestType(QuestType type)
		{
			// The default arm covers undefined enum values.
			return type switch
			{
				QuestType.MainQuest => _questColorSettings.MainQuestColor,
				QuestType.SideQuest => _questColorSettings.SideQuestColor,
				QuestType.UpkeepingQuest => _questColorSettings.UpkeepingQuestColor,
				_ => _questColorSettings.DefaultColor
			};
		}

		/// <summary>
		/// The quest board key and Close both close the popup, and the primary action opens the
		/// selected quest. Navigation then receives the same frame's input.
		/// </summary>
		private static void HandleQuestBoardInput(ControlSchemeMain.DefaultActions actions)
		{
			if (actions.QuestBoard.WasPressedThisFrame())
			{
				EquipmentViewController.ClosePopup();
			}

			if (actions.Close.WasPerformedThisFrame())
			{
				EquipmentViewController.ClosePopup();
			}
			
			if (actions.UIActionPrimary.WasPressedThisFrame())
			{
				_questBoardPopupView.OpenSelectedQuestView();
			}
			
			navigationGraph?.HandleInput(actions);
		}
	}
}
