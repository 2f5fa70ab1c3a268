/*
 * Drives the delivery-point popup. It shows one point's required items with their counters and the
 * player's storage grid, and offers hold-to-deliver or hold-to-complete controls. Items move by
 * mouse drag, by controller pick-and-drop or by double-click. Refresh copies the current state,
 * required items and storage contents into fields that the drag, drop and hold handlers read
 * later, so it must run before those handlers act on a state. Open builds a navigation graph over
 * the grid, pushes an input region and may pause game time, and Close undoes each of these.
 * Deliveries and moves go to DeliveryPointsController or InventoryController, and then
 * RefreshPopup updates the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Items;
using UnityEngine;
using UnityEngine.UI;
using MIVEREX.Localization;
using MIVEREX.Time;
using MIVEREX.Sound;
using MIVEREX.Inventory;
using TMPro;
using UnityEngine.InputSystem;

namespace MIVEREX.DeliveryPoints
{
	public class DeliveryPointPopup : MonoBehaviour
	{
		[SerializeField] private Button                      fadeButton;
		[SerializeField] private ButtonEventsHandler         completeOrDeliverHold;
		[SerializeField] private Image                       deliverButtonImage;
		[SerializeField] private DraggedItemView             draggedItem;
		[SerializeField] private Image                       previewImage;
		[SerializeField] private GameObject                  mainGameObject;
		[SerializeField] private DeliveryPointRequiredItemView[] requiredItemViews;
		[SerializeField] private ItemsGridView               storageItems;
		[SerializeField] private TextMeshProUGUI             titleTextDisplayed;
		[SerializeField] private TextMeshProUGUI             activeTextLabel;
		[SerializeField] private TextMeshProUGUI             completeButtonTextLabel;
		[SerializeField] private GameObject                  inactivePanel;
		[SerializeField] private RectTransform               activePanel;
		[SerializeField] private TextMeshProUGUI             inactiveTextMeshProUGUI;
		[SerializeField] private AlvetroButton                 closeButton;
		[SerializeField] private AlvetroButton                 trackButton;
		[SerializeField] private AlvetroButton                 untrackButton;
		[SerializeField] private Image                       trackIcon;
		[SerializeField] private GlyphUIView                 holdGlyph;
		[SerializeField] private NavigationGraphGenerator    navigationGraphGenerator;
		[SerializeField] private GameObject                  completeButton;
		[SerializeField] private GameObject                  deliverButton;

		/// <summary>
		/// Callbacks supplied by Init. The deliver and complete callbacks are invoked without a
		/// null check, so Init must run before any hold can finish.
		/// </summary>
		private Action                        _onDeliverClicked;
		private Action                        _onCompleteClicked;
		private Action                        _onClosed;
		/// <summary>
		/// Set by Refresh. Together with the state's IsCompleted, this chooses the complete hold
		/// over the deliver hold.
		/// </summary>
		private bool                          _readyToComplete;
		private DeliveryPointState            _currentState;
		private NavigationGraph               _navigationGraph;
		/// <summary>
		/// Grid and slot that a controller pick-up started from. The primary action drops the item
		/// back using them.
		/// </summary>
		private ItemsGridView                 _draggedItemSourceGrid;
		/// <summary>
		/// Non-null while a hold coroutine runs. At most one of the two is set, because
		/// StartCompleteOrDeliverRoutine refuses to start while either exists.
		/// </summary>
		private Coroutine                     _deliveryHoldRoutine;
		private Coroutine                     _completeHoldRoutine;
		private InputActionPhase              _holdAndDeliverAllPhase;
		/// <summary>
		/// Slot-indexed storage contents from the last Refresh. Slot IDs from the grid index
		/// straight into this list.
		/// </summary>
		private IReadOnlyList<IReadOnlyItem>  _allAvailableItems;
		private IReadOnlyList<ItemStack>      _requiredItems;

		private int  _latestSelectedSlotIndex;
		private int  _draggedItemSourceIndex;
		private bool _isDraggingItem;
		private bool _canDeliverAnyItems;
		private bool _isOpen;
		private bool _isActive;

		private void Start()
		{
			// Input for the DeliveryPointPopup region is routed to HandleInput. The region is live
			// only between Open's PushRegion and Close's RemoveRegion.
			Input.RegisterRegionHandler(Input.InputRegion.DeliveryPointPopup, new InputRegionHandler
			{
				HandleInput = HandleInput
			});
			fadeButton.onClick.AddListener(Close);
			// Pressing the hold button starts the hold routine and releasing it goes to
			// StopHolding, which is the same pair the tertiary action uses.
			completeOrDeliverHold.Init(StartCompleteOrDeliverRoutine, StopHolding, null, null);
			trackButton.OnClick.AddVoidListener(() =>
			{
				DeliveryPointsController.TrackDeliveryPoint(_currentState.DeliveryPointID);
				trackButton.gameObject.SetActive(false);
				untrackButton.gameObject.SetActive(true);
				trackIcon.gameObject.SetActive(true);
			});
			untrackButton.OnClick.AddVoidListener(() =>
			{
				RequiredItemsTrackingController.StopTracking();
				untrackButton.gameObject.SetActive(false);
				trackButton.gameObject.SetActive(true);
				trackIcon.gameObject.SetActive(false);
			});
			// Every required-item view and its parent start hidden, and Refresh reveals as many as
			// the state has requirements.
			foreach (var view in requiredItemViews)
			{
				view.gameObject.SetActive(false);
				view.transform.parent.gameObject.SetActive(false);
			}

			// The popup is marked open first so that the Close below is not skipped by its early
			// return. Close then hides the popup and resets the drag and hold state.
			_isOpen = true;
			storageItems.Init(
				OnItemStartedDrag,
				OnItemDragged,
				OnItemEndDrag,
				OnSlotPointerDown,
				OnSlotDoubleClick
			);
			Close();
		}

		private void OnDestroy()
		{
			fadeButton.onClick.RemoveListener(Close);
		}

		/// <summary>
		/// Redraws the popup for one delivery point. requiredItems and collectedItemCounts are
		/// parallel lists, and requiredItems.Count must not exceed requiredItemViews.Length because
		/// the views are indexed by the same i.
		/// </summary>
		public void Refresh(DeliveryPointState state, bool anyItemsCanBeDelivered, bool isReadyToComplete, IReadOnlyList<ItemStack>        requiredItems,
		                    IReadOnlyList<int>           collectedItemCounts, IReadOnlyList<IReadOnlyItem> allAvailableItems, string                  titleText,
		                    string                 inactiveText,
		                    string                 activeText,
		                    string                 completeButtonText,
		                    Sprite                 previewImageSprite,
		                    Material               completedCounterTextColor,
		                    Material               uncompletedCounterTextColor,
		                    bool                   isActive)
		{
			_readyToComplete = isReadyToComplete;
			_currentState    = state;
			_isActive        = isActive;
			inactiveTextMeshProUGUI.text = inactiveText;

			// Any running hold is cancelled so that it cannot finish against the state being
			// replaced.
			StopHoldRoutines();

			_allAvailableItems = allAvailableItems;
			_requiredItems     = requiredItems;
			_canDeliverAnyItems = anyItemsCanBeDelivered;

			// The hold button shows when either delivery or completion is possible. The
			// non-short-circuit | gives the same result as || for bools.
			completeOrDeliverHold.gameObject.SetActive(anyItemsCanBeDelivered | isReadyToComplete);
			
			completeButton.SetActive(isReadyToComplete);
			deliverButton.SetActive(!isReadyToComplete);

			deliverButtonImage.color = anyItemsCanBeDelivered ? DeliveryPointsController.Settings.DeliveryPossibleColor : DeliveryPointsController.Settings.DeliveryImpossibleColor;

			for (int i = 0; i < requiredItems.Count; i++)
			{
				var icon = ItemDatabase.GetItemSettings(requiredItems[i].item).Icon;
				// The counter reads collected over required, so 3 of 5 shows as 3/5.
				requiredItemViews[i].Init(requiredItems[i].item, icon,
				                          $"{collectedItemCounts[i]}/{requiredItems[i].count}");
				requiredItemViews[i].gameObject.SetActive(true);
				
				// Completed styling applies only when the collected count equals the required
				// count, as in 5/5. Any other count gets the uncompleted material.
				requiredItemViews[i].SetCompletedState(collectedItemCounts[i] == requiredItems[i].count, 
				                                       completedCounterTextColor,
				                                       uncompletedCounterTextColor);
				
				if(!requiredItemViews[i].transform.parent.gameObject.activeSelf)
					requiredItemViews[i].transform.parent.gameObject.SetActive(true);
			}
			
			// Views past the requirement count are hidden, and their parents are left as they
			// were.
			for (int i = requiredItems.Count; i < requiredItemViews.Length; i++)
			{
				requiredItemViews[i].gameObject.SetActive(false);
			}

			// The predicate returns false for every slot, so no storage slot is marked.
			storageItems.RefreshSlots(allAvailableItems, _ => false);

			titleTextDisplayed.text = titleText;
			activeTextLabel.SetText(activeText);
			completeButtonTextLabel.SetText(completeButtonText);
			previewImage.sprite = previewImageSprite;

			// The track and untrack buttons swap so that only the one matching the current
			// tracking state is visible.
			var isTracking = IsTrackingCurrentDelivery();
			
			trackButton.gameObject.SetActive(!isTracking);
			untrackButton.gameObject.SetActive(isTracking);
			trackIcon.gameObject.SetActive(isTracking);
		}

		public void Open()
		{
			// A new graph is generated on each open. Selecting one of its nodes selects the
			// matching storage slot.
			_navigationGraph = navigationGraphGenerator.GenerateGraph(id => OnSlotPointerDown(storageItems, id));
			
			mainGameObject.SetActive(true);
			activePanel.gameObject.SetActive(_isActive);
			inactivePanel.gameObject.SetActive(!_isActive);

			Input.PushRegion(Input.InputRegion.DeliveryPointPopup);
			_isOpen = true;
			
			// This pause pairs with the resume in Close, and the same setting gates both.
			if(DeliveryPointsBaseSettings.Settings.PauseTimeOnOpenView)
				GameTimeController.PauseGame();
			
			// Any selection left from the previous session is cleared before the graph picks its
			// default node.
			DeselectAllSlots();
			_navigationGraph.SelectDefaultNode();
		}

		public void Close()
		{
			// Repeated calls return here, so removing the input region, calling _onClosed and
			// resuming time do not run twice.
			if (!_isOpen) return;

			_isOpen             = false;
			_isDraggingItem     = false;
			_holdAndDeliverAllPhase = InputActionPhase.Waiting;
			mainGameObject.SetActive(false);
			Input.RemoveRegion(Input.InputRegion.DeliveryPointPopup);
			_onClosed?.Invoke();
			StopHoldRoutines();

			if (DeliveryPointsBaseSettings.Settings.PauseTimeOnOpenView) GameTimeController.ResumeGame();
			
			// Hides any dragged item left from an unfinished drag.
			draggedItem.SetVisible(false);
		}

		/// <summary>
		/// Ends a hold. While the phase is Waiting, a release also counts as a tap on the focused
		/// slot: it delivers that slot's items through the double-click path and then reselects the
		/// same slot in the grid and in the navigation graph.
		/// </summary>
		private void StopHolding()
		{
			if (_holdAndDeliverAllPhase == InputActionPhase.Waiting)
			{
				var currentIndex = _navigationGraph.GetCurrentNodeIndex();
				OnSlotDoubleClick(storageItems, currentIndex);
				DeselectAllSlots();
				OnSlotPointerDown(storageItems, currentIndex);
			}
			
			_holdAndDeliverAllPhase = InputActionPhase.Waiting;
			StopHoldRoutines();
		}

		/// <summary>
		/// Resets the hold fill to zero and stops whichever hold coroutine is running. When neither
		/// is running, only the fill is reset.
		/// </summary>
		private void StopHoldRoutines()
		{
			holdGlyph.SetHoldFillAmount(0);
			
			if (_deliveryHoldRoutine != null)
			{
				StopCoroutine(_deliveryHoldRoutine);
				_deliveryHoldRoutine = null;
			}
			if (_completeHoldRoutine != null)
			{
				StopCoroutine(_completeHoldRoutine);
				_completeHoldRoutine = null;
			}
		}

		private void StartCompleteOrDeliverRoutine()
		{
			// Only one hold may run at a time, so a press while a hold is running is ignored.
			if (_completeHoldRoutine != null || _deliveryHoldRoutine != null) return;

			// Completion takes priority: a point that is already completed or ready gets the
			// complete hold, even if items could still be delivered.
			if (_currentState.IsCompleted || _readyToComplete)
			{
				_completeHoldRoutine = StartCoroutine(InvokeCallbackAfterHold(DeliveryPointsController.Settings.ButtonHoldTime,
				                                                              () =>
				                                                              {
					                                                              OnCompleteClicked();
					                                                              _completeHoldRoutine = null;
				                                                              }));
			}
			else if (_canDeliverAnyItems)
			{
				// The deliver hold starts only when Refresh reported deliverable items. If neither
				// condition holds, the press does nothing.
				_deliveryHoldRoutine = StartCoroutine(InvokeCallbackAfterHold(DeliveryPointsController.Settings.ButtonHoldTime,
				                                                              () =>
				                                                              {
					                                                              // IsCompleted is read again when the hold ends, so a
					                                                              // point that became complete in the meantime is
					                                                              // completed instead of delivered to.
					                                                              if(_currentState.IsCompleted)
						                                                              OnCompleteClicked();
					                                                              else
						                                                              OnDeliverClicked();
					                                                              _deliveryHoldRoutine = null;
				                                                              }));
			}
		}

		/// <summary>
		/// Handles one frame of popup input. Every action branch returns, so navigation and cursor
		/// following run only on frames with none of the popup actions.
		/// </summary>
		private void HandleInput(ControlSchemeMain.DefaultActions actions)
		{
			if (actions.Close.WasPerformedThisFrame())
			{
				Close();
				return;
			}

			// The primary action is a two-step controller drag. The first press picks up the
			// focused slot's item, and the second press drops it wherever the navigation graph now
			// points.
			if (actions.UIActionPrimary.WasPressedThisFrame())
			{
				// Ignored during a hold so that the hold's delivery and a drag cannot interleave.
				if (_completeHoldRoutine != null || _deliveryHoldRoutine != null) return;

				if (_isDraggingItem)
				{
					OnItemEndDrag(_draggedItemSourceGrid, _draggedItemSourceIndex);
				}
				else
				{
					var currentIndex = _navigationGraph.GetCurrentNodeIndex();
					_draggedItemSourceGrid  = storageItems;
					_draggedItemSourceIndex = currentIndex;
					OnItemStartedDrag(storageItems, currentIndex);
					DeselectAllSlots();
					storageItems.SetSlotSelected(currentIndex, true);
					
					// The dragged item is placed over the focused node, because with a controller
					// there is no pointer to follow.
					draggedItem.SetPosition(_navigationGraph.currentNode.targetRect.position);
				}
				return;
			}
			else if (actions.UIActionSecondary.WasPressedThisFrame() && _isActive)
			{
				// Secondary toggles tracking, but only while the point is active. It invokes the
				// visible button's handler so that the button swap stays consistent.
				if(IsTrackingCurrentDelivery())
					untrackButton.OnClick.Invoke();
				else
					trackButton.OnClick.Invoke();
				return;
			}
			else if (actions.UIActionTertiary.WasPressedThisFrame())
			{
				// While an item is being dragged, tertiary drops it instead of starting a hold.
				if (_isDraggingItem)
				{
					OnItemEndDrag(storageItems, _draggedItemSourceIndex);
				}
				else
				{
					StartCompleteOrDeliverRoutine();
				}
				return;
			}
			else if (actions.UIActionTertiary.WasReleasedThisFrame() && !_isDraggingItem)
			{
				// Release ends the hold only when no item is being dragged, so it does not trigger
				// StopHolding's tap delivery mid-drag.
				StopHolding();
				return;
			}

			_navigationGraph.HandleInput(actions);

			// With keyboard and mouse, the dragged item follows the focused node after navigation
			// moves it.
			if (Input.CurrentInputState == Input.InputState.KeyboardMouse && _isDraggingItem)
				draggedItem.SetPosition(_navigationGraph.currentNode.targetRect.position);
		}

		/// <summary>
		/// Fills the hold glyph from 0 toward 1 and then runs the callback. Time is counted with
		/// unscaledDeltaTime, so Time.timeScale does not slow the hold. With holdTime 1 and frames
		/// of 0.25 s, the fill shows 0, 0.25, 0.5 and 0.75, and the callback runs after the fourth
		/// frame. A holdTime of zero or less skips the loop and calls back at once, so the division
		/// never runs with zero.
		/// </summary>
		private IEnumerator InvokeCallbackAfterHold(float holdTime, Action callback)
		{
			var timeLeft = holdTime;
			while (timeLeft > 0)
			{
				holdGlyph.SetHoldFillAmount((holdTime - timeLeft) / holdTime);
				timeLeft -= UnityEngine.Time.unscaledDeltaTime;
				yield return null;
			}
			callback();
		}

		/// <summary>
		/// True only when the tracking controller is tracking a delivery point whose ID equals this
		/// state's ID.
		/// </summary>
		private bool IsTrackingCurrentDelivery()
			=> RequiredItemsTrackingController.IsTracking && RequiredItemsTrackingController.TrackedType == RequiredItemsTrackingType.DeliveryPoint && RequiredItemsTrackingController.TrackedID.Equals(_currentState.DeliveryPointID);

		private void OnDeliverClicked()
		{
			// Inactive points ignore both deliver and complete.
			if(!_isActive) return;
			
			_onDeliverClicked();
			// With a controller the selection is cleared after the action, while with keyboard and
			// mouse it is kept.
			if (Input.CurrentInputState != Input.InputState.KeyboardMouse)
				DeselectAllSlots();
			holdGlyph.SetHoldFillAmount(0);
		}
		
		private void OnCompleteClicked()
		{
			if(!_isActive) return;
			
			_onCompleteClicked();
			if (Input.CurrentInputState != Input.InputState.KeyboardMouse)
				DeselectAllSlots();
			holdGlyph.SetHoldFillAmount(0);
		}

		/// <summary>
		/// Stores the callbacks and hooks the close button. Deinit removes the listener that this
		/// adds.
		/// </summary>
		public void Init(Action onDeliverButtonClicked, Action onCompleteButtonClicked, Action onClose)
		{
			_onClosed          = onClose;
			_onDeliverClicked  = onDeliverButtonClicked;
			_onCompleteClicked = onCompleteButtonClicked;
			closeButton.OnClick.AddVoidListener(Close);
		}

		public void Deinit()
		{
			closeButton.OnClick.RemoveVoidListener(Close);
		}

		/// <summary>
		/// Starts a drag from a slot, and an empty slot starts nothing. The grid slot is cleared
		/// while the item is shown as the dragged item.
		/// </summary>
		private void OnItemStartedDrag(ItemsGridView view, int slotID)
		{
			var item = _allAvailableItems[slotID];
			if (!item.Item.HasValue) return;
			draggedItem.            SetVisible(true);
			draggedItem.SetContent(item.Item.Value);
			_isDraggingItem = true;
			storageItems.ClearSlot(slotID);
			storageItems.DeselectAllSlots();
		}

		private void OnItemDragged(ItemsGridView view, int slotID)
		{
			// Mouse drags follow the pointer's screen position.
			draggedItem.SetPosition(Mouse.current.position.value);
		}

		private void OnItemEndDrag(ItemsGridView view, int sourceSlotID)
		{
			// No visible dragged item means no drag is in progress, so a second end call does
			// nothing.
			if (!draggedItem.IsVisible) return;
			
			draggedItem.SetVisible(false);
			var sourceItem = _allAvailableItems[sourceSlotID];

			//try place in active required items
			bool isDelivered = false;
			_isDraggingItem = false;

			// A drop over the visible active panel counts as a delivery attempt even if no
			// requirement matches. It skips the slot move below and still plays the deliver sound.
			if (activePanel.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(activePanel, draggedItem.Position))
			{
				isDelivered = true;
				for (int i = 0; i < _requiredItems.Count; i++)
				{
					// Every matching requirement is tried with the slot's full stack count.
					if (sourceItem.Item.HasValue && _requiredItems[i].item == sourceItem.Item.Value.Definition)
					{
						DeliveryPointsController.TryDeliverItemsToDeliveryPointSlot(_currentState, i,
						                                                            sourceItem.Item.Value,
						                                                            sourceItem.ContainedItemCount,
						                                                            out int newDeliveredCount);

						// A result of zero removes the source slot's stack. Any other result is
						// written back as the source slot's new count.
						if (newDeliveredCount == 0)
						{
							DeliveryPointsController.ItemRemovalFromTargetSlotFunction.Invoke(sourceSlotID, sourceItem.ContainedItemCount);
						}
						else
						{
							DeliveryPointsController.ItemSlotSetterFunction.Invoke(sourceItem.Item.Value, newDeliveredCount, sourceSlotID);
						}
					}
				}
				
				SoundController.PlayOneTimeSound2D(SoundDatabase.DeliverItemBoatSettings);
				// A second sound plays when the drop left the point completed.
				if (_currentState.IsCompleted)
				{
					SoundController.PlayOneTimeSound2D(SoundDatabase.DeliveryPopupDeliverSettings);
				}
			}
			
			//try switch storage slots
			if (!isDelivered && storageItems.IsItemOverAnySlot(draggedItem.RectTransform, out int targetSlotID))
			{
				var targetItem      = _allAvailableItems[targetSlotID];
				var sourceItemState = new ItemStateStack(sourceItem.Item.Value, sourceItem.ContainedItemCount);

				if (targetItem.Item.HasValue)
				{
					var targetItemState = new ItemStateStack(targetItem.Item.Value, targetItem.ContainedItemCount);

					// The same item in another slot merges. With stack size 20, a target of 15 and
					// a source of 8, 5 move, the target becomes 20 and 3 stay in the source. With
					// a source of 4, all 4 move, the target becomes 19 and the source slot is
					// emptied.
					if(targetSlotID != sourceSlotID && targetItemState.item.Definition == sourceItemState.item.Definition)
					{
						var spaceLeft = ItemDatabase.GetItemSettings(targetItemState.item.Definition).StackSize - targetItemState.count;
						var itemsToTransfer = Mathf.Min(sourceItemState.count, spaceLeft);
						var sourceItemsLeft = sourceItemState.count - itemsToTransfer;
						
						var newCount = itemsToTransfer + targetItemState.count;
						
						if (sourceItemsLeft > 0)
							InventoryController.TryPutItemIntoStorageSlot(targetItemState.item, sourceItemsLeft, sourceSlotID);
						else
							InventoryController.RemoveItemFromStorageSlot(sourceSlotID, sourceItemState.count);
						
						InventoryController.TryPutItemIntoStorageSlot(sourceItemState.item, newCount, targetSlotID);
					}
					else
					{
						// Different items, or a drop on the source slot itself, exchange the two
						// stacks.
						InventoryController.TryPutItemIntoStorageSlot(sourceItemState.item, sourceItemState.count, targetSlotID);
						InventoryController.TryPutItemIntoStorageSlot(targetItemState.item, targetItemState.count, sourceSlotID);
					}
				}
				else
				{
					// An empty target receives the whole stack, and the source slot is emptied.
					InventoryController.TryPutItemIntoStorageSlot(sourceItemState.item, sourceItemState.count, targetSlotID);
					InventoryController.RemoveItemFromStorageSlot(sourceSlotID, sourceItemState.count);
				}
				
				// The slot the item landed on is left selected.
				storageItems.SetSlotSelected(targetSlotID, true);
			}

			// The popup is refreshed after every drop, including one that moved nothing.
			DeliveryPointViewController.RefreshPopup(_currentState);
		}

		/// <summary>
		/// Selects one slot in both the grid and the navigation graph, so pointer and controller
		/// focus stay on the same slot.
		/// </summary>
		private void OnSlotPointerDown(ItemsGridView view, int slotID)
		{
			DeselectAllSlots();
			_latestSelectedSlotIndex = slotID;
			_navigationGraph.ForceSelectNode(slotID, false);
			
			storageItems.SetSlotSelected(slotID, true);
		}

		/// <summary>
		/// Delivers a slot's stack straight to matching requirements. It acts only when the active
		/// panel is shown and the slot holds an item.
		/// </summary>
		private void OnSlotDoubleClick(ItemsGridView view, int slotID)
		{
			var item = _allAvailableItems[slotID];

			if (!activePanel.gameObject.activeInHierarchy) return;
			if (!item.Item.HasValue) return;

			for (int i = 0; i < requiredItemViews.Length; i++)
			{
				// The loop stops at whichever is shorter, the view list or the requirement list.
				if (i >= _requiredItems.Count)
				{
					break;
				}

				if (_requiredItems[i].item == item.Item.Value.Definition)
				{
					DeliveryPointsController.TryDeliverItemsToDeliveryPointSlot(_currentState, i, item.Item.Value,
					                                                            item.ContainedItemCount,
					                                                            out int newDeliveredCount);
					
					// Once the source stack is fully removed there is nothing left to deliver, so
					// the loop ends.
					if (newDeliveredCount == 0)
					{
						DeliveryPointsController.ItemRemovalFromTargetSlotFunction(slotID, item.ContainedItemCount);
						break;
					}
					else
					{
						DeliveryPointsController.ItemSlotSetterFunction(item.Item.Value, newDeliveredCount, slotID);
					}
				}
			}
			
			DeliveryPointViewController.RefreshPopup(_currentState);
		}

		private void DeselectAllSlots() => storageItems.DeselectAllSlots();
	}
}
