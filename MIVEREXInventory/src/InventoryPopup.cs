/*
 * Runs the inventory screen, with an equipment grid and a storage grid that the player works with
 * by mouse, by drag and drop, or by gamepad navigation. Every change to item data goes through
 * InventoryController; the screen then calls Refresh, which redraws both grids from the
 * controller's slot states. Init must run first: it wires the grids to the drag and click
 * callbacks and registers the Open, Close and HandleInput handlers. Open rebuilds both navigation
 * graphs each time it runs. The selection fields set in OnPointerDown decide which slot the drop,
 * consume, build and equip actions act on. Selection changes are announced through the two static
 * events.
 */
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.Equipment;
using MIVEREX.Items;
using MIVEREX.Items.Ingredients;
using MIVEREX.Localization;
using MIVEREX.Perks;
using MIVEREX.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Input = MIVEREX.Input;

namespace MIVEREX.Inventory
{
    using Event = ALVETRO.Event;
    using Debug = UnityEngine.Debug;
    using Time = UnityEngine.Time;
	public class InventoryPopup : MonoBehaviour
	{
		/// <summary>
		/// These events are static, so every instance shares them. OnDestroy calls Clear on both.
		/// The drag start sends the slot's full count in the ItemStack, while OnPointerDown sends a
		/// count of 1.
		/// </summary>
		public static readonly Event<ItemStack> OnInventoryItemSelected = new(false);
		public static readonly Event OnInventoryItemDeselected          = new(false);
		[SerializeField] private GameObject mainGameObject;
		[SerializeField] private ItemsGridView storageSlots;
		[SerializeField] private ItemsGridView equipmentSlots;
		/// <summary>
		/// Init copies these entries into _equipmentSlotRepresentations, keyed by target slot, for
		/// SetEquipmentSlotRepresentation.
		/// </summary>
		[SerializeField] private EquipmentSlotRepresentation[] equipmentSlotsRepresentations;

		// First is for equipment, second for storage
		[SerializeField] private NavigationGraphGenerator equipmentGraphGenerator;
		[SerializeField] private NavigationGraphGenerator storageGraphGenerator;

		[SerializeField] private DraggedItemView draggedItem;
		[SerializeField] private RectTransform   dropRect;
		[SerializeField] private RectTransform   consumeRect;

		[SerializeField] private ItemInfoPanelView itemInfoPanelView;
		[SerializeField] private Button            dropButton;
		[SerializeField] private Button            consumeButton;
		[SerializeField] private TMP_Text          consumeButtonText;
		[SerializeField] private Button            buildButton;
		[SerializeField] private Button            equipButton;
		[SerializeField] private GlyphUIView       dropGlyph;

		/// <summary>
		/// This storage index is the one used by consume, build and equip, and by drop when
		/// _selectedEquipment is false. Only OnPointerDown sets it, and only when the slot holds an
		/// item.
		/// </summary>
		private int _latestSelectedStorageSlot;

		private int  _lastSelectedEquipmentSlot;
		/// <summary>
		/// This flag chooses which of the two remembered indices DropItemFromSelectedSlot acts on.
		/// </summary>
		private bool _selectedEquipment         = false;

		private Dictionary<ItemTargetSlot, Image>    _equipmentSlotRepresentations;
		private bool                                 _isOpen;
		/// <summary>
		/// True from a successful OnStartDrag until OnEndDrag or Close.
		/// </summary>
		private bool                                 _isDraggingItem;
		/// <summary>
		/// Becomes true once the hold-to-drop delay has passed. While it is true, the primary
		/// action neither starts nor ends a drag.
		/// </summary>
		private bool                                 _dropHoldStarted;
		private int                                  _draggedItemSourceIndex;
		/// <summary>
		/// Holds the item that was unequipped when a drag started from the equipment grid, so that
		/// OnEndDrag can equip it again before deciding the move.
		/// </summary>
		private Item?                                _latestDraggedItem;
		private ItemsGridView                        _draggedItemSourceGrid;
		private NavigationGraph                      _equipmentNavigationGraph;
		private NavigationGraph                      _storageNavigationGraph;
		/// <summary>
		/// Always one of the two graphs above. Gamepad input and the focus switch between the grids
		/// go through it.
		/// </summary>
		private NavigationGraph                      _currentNavigationGraph;
		private Coroutine                            _holdToDropRoutine;
		private int                                  _startDragNodeIndex;

		/// <summary>
		/// Each button plays the click sound and then runs the same action that the drag zones and
		/// gamepad paths use.
		/// </summary>
		private void Start()
		{
			dropButton.onClick.AddListener(() =>
			{
				SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
				DropItemFromSelectedSlot();
			});
			consumeButton.onClick.AddListener(() =>
			{
				SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
				ConsumeItemFromSelectedSlot();
			});
			buildButton.onClick.AddListener(() =>
			{
				SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
				StartBuildingFromSelectedSlot();
			});
			equipButton.onClick.AddListener(() =>
			{
				SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
				EquipItemFromSelectedSlot();
			});
			
			InventoryController.OnEquipmentItemOverwritten.AddListener(OnEquipmentItemOverwritten);
		}

		private void OnDestroy()
		{
			dropButton.onClick.RemoveAllListeners();
			consumeButton.onClick.RemoveAllListeners();
			buildButton.onClick.RemoveAllListeners();
			equipButton.onClick.RemoveAllListeners();
			
			OnInventoryItemSelected.Clear();
			OnInventoryItemDeselected.Clear();
			
			InventoryController.OnEquipmentItemOverwritten.RemoveListener(OnEquipmentItemOverwritten);
		}

		/// <summary>
		/// Wires the slot grids, labels, navigation handler and starting visibility, then leaves
		/// the popup closed.
		/// </summary>
		public void Init()
		{
			// When an item breaks, any running hold-to-drop is cancelled and the equipment grid is
			// redrawn. That redraw does nothing while the popup is closed.
			InventoryController.OnItemBroken.AddListener(_ =>
			{
				CancelDropRoutine();
				RefreshEquipmentSlots();
			});
			
			// The `??=` plus `Clear` lets Init run more than once, reusing the same dictionary.
			_equipmentSlotRepresentations ??= new Dictionary<ItemTargetSlot, Image>(capacity: 5);
			_equipmentSlotRepresentations.Clear();
			
			foreach (EquipmentSlotRepresentation representation in equipmentSlotsRepresentations)
			{
				// If two representations share a target slot, TryAdd keeps the first one.
				_equipmentSlotRepresentations.TryAdd(representation.targetSlot, representation.image);
			}

			IReadOnlyList<IReadOnlyItem> equipmentStates = InventoryController.EquipmentSlotStates;
			for (int i = 0; i < equipmentStates.Count; i++)
			{
				string slotName = equipmentStates[i].ExpectedTargetSlot.ToString();
				equipmentSlots.SetSlotLabel(i,slotName);
			}

			// Both grids get the same callbacks. Each callback tells the grids apart by comparing
			// the grid it receives with equipmentSlots.
			storageSlots.Init(OnStartDrag, OnDrag, OnEndDrag, OnPointerDown, OnDoubleClick);
			equipmentSlots.Init(OnStartDrag, OnDrag, OnEndDrag, OnPointerDown, OnDoubleClick);
			
			// Close runs before the handler is registered, so the popup starts hidden and a
			// deselect event has already fired.
			Close();
			
			EquipmentViewController.RegisterPanelHandler(EquipmentPanel.Inventory, new EquipmentViewController.EquipmentPanelHandler()
			{
				HandleInput = HandleInput,
				OnOpen = Open,
				OnClose = Close,
			});
			consumeRect.gameObject.SetActive(false);
			itemInfoPanelView.SetVisible(false);
		}
        
		public void Deinit()
		{
		}

		//Display the Backpack UI container, and update his positions and his items
		public void Open()
		{
			// _isOpen has to be set before Refresh, because Refresh and RefreshEquipmentSlots
			// return early while it is false.
			_isOpen = true;
			itemInfoPanelView.SetVisible(false);
			
			mainGameObject.SetActive(true);
			draggedItem.SetVisible(false);

			DeselectAllSlots(true);
			Refresh();
			
			// The graphs are regenerated on each Open. Choosing a node calls OnPointerDown on the
			// matching grid, so gamepad focus and pointer clicks share one selection path.
			_storageNavigationGraph = storageGraphGenerator.GenerateGraph(id => OnPointerDown(storageSlots, id));
			_equipmentNavigationGraph = equipmentGraphGenerator.GenerateGraph(id => OnPointerDown(equipmentSlots, id), null, 1);
			// Navigation always starts on the storage grid.
			_currentNavigationGraph = _storageNavigationGraph;
			_currentNavigationGraph.SelectDefaultNode();
		}
		
		public void Close()
		{
			// The hold-to-drop is cancelled first so that a running hold cannot drop an item after
			// the popup has closed.
			CancelDropRoutine();
			
			mainGameObject.SetActive(false);
			_isOpen = false;
			_isDraggingItem = false;
			_dropHoldStarted = false;

			itemInfoPanelView.SetVisible(false);
			OnInventoryItemDeselected?.Invoke();
		}

		/// <summary>
		/// Redraws every equipment slot. A filled slot gets its perk flag, and an empty slot gets a
		/// per-slot placeholder background.
		/// </summary>
		private void RefreshEquipmentSlots()
		{
			if (!_isOpen)
			{
				return;
			}
			
			IReadOnlyList<IReadOnlyItem> equipmentSlotsState = InventoryController.EquipmentSlotStates;
			
			// Equipment states
			for (int i = 0; i < equipmentSlotsState.Count; i++)
			{
				bool hasPerk = false;
				Sprite backgroundSprite = null;
				if (equipmentSlotsState[i].Item.HasValue) {
					hasPerk = PerksController.HasPerkForItem(equipmentSlotsState[i].Item.Value.Definition);
				}
				else
				{
					// The slot index is cast straight to ItemTargetSlot, so empty slot i shows the
					// placeholder for enum value i.
					backgroundSprite = InventoryController.Settings.GetSpriteForEquipmentSlot((ItemTargetSlot)i);
				}

				equipmentSlots.SetSlotItem(i, equipmentSlotsState[i].Item, equipmentSlotsState[i].ContainedItemCount, hasPerk);
				equipmentSlots.SetSlotBackground(i, InventoryController.Settings.FilledEquipmentSlotSprite, InventoryController.Settings.EmptyEquipmentSlotSprite, backgroundSprite);
			}
		}
		
		/// <summary>
		/// Fires the deselect event and redraws equipment first, then storage. Empty storage slots
		/// are cleared rather than left showing an old item.
		/// </summary>
		public void Refresh()
		{
			if (!_isOpen)
			{
				return;
			}

			OnInventoryItemDeselected?.Invoke();
			RefreshEquipmentSlots();
			
			IReadOnlyList<IReadOnlyItem> mainStorageState = InventoryController.MainStorageSlotStates;

			// Storage states
			for (int i = 0; i < mainStorageState.Count; i++)
			{
				if (mainStorageState[i].Item.HasValue)
				{
					bool hasPerk = PerksController.HasPerkForItem(mainStorageState[i].Item.Value.Definition);
					storageSlots.SetSlotItem(i, mainStorageState[i].Item, mainStorageState[i].ContainedItemCount,
						hasPerk);
				}
				else
				{
					storageSlots.ClearSlot(i);
				}
			}
		}

		public void SetEquipmentSlotRepresentation(ItemTargetSlot targetSlot, Sprite image)
		{
			// The dictionary indexer throws if the target slot had no representation in Init, or
			// if Init has not yet run.
			_equipmentSlotRepresentations[targetSlot].sprite = image;
		}
		
		/// <summary>
		/// Navigation gets the input first. Only when the graph reports an unprocessed direction
		/// does focus switch grids: Left moves from storage to equipment, and Right moves back.
		/// Because of the else-if chain, at most one of drop, primary or secondary is handled per
		/// frame, while the Close check and the follow-position step below always run.
		/// </summary>
		public void HandleInput(ControlSchemeMain.DefaultActions actions)
		{
			(bool processedInput, NavigationDirection? takenDirection) = _currentNavigationGraph.HandleInput(actions);
			if (!processedInput && takenDirection.HasValue)
			{
				NavigationDirection direction = takenDirection.Value;
				
				if (_currentNavigationGraph == _storageNavigationGraph && direction == NavigationDirection.Left)
				{
					_currentNavigationGraph = _equipmentNavigationGraph;
					_currentNavigationGraph.SelectDefaultNode();
				} else if (_currentNavigationGraph == _equipmentNavigationGraph && direction == NavigationDirection.Right)
				{
					_currentNavigationGraph = _storageNavigationGraph;
					_currentNavigationGraph.SelectDefaultNode();
				}
			}
			else if (actions.Drop.WasPressedThisFrame())
			{
				// The hold only starts when the drop button is showing, which means the selected
				// item may be dropped. The focused node index is captured now for reselecting
				// after the drop.
				if (dropButton.gameObject.activeInHierarchy)
				{
					_holdToDropRoutine = CoroutineUtility.StartRoutine(HoldToDropRoutine(InventoryController.Settings.HoldToDropDelay, InventoryController.Settings.HoldToDropDuration, _currentNavigationGraph.GetCurrentNodeIndex()));
				}
			}
			else if (actions.Drop.WasReleasedThisFrame())
			{
				// Releasing before the delay plus the fill duration has run out cancels the
				// routine, so nothing is dropped.
				CancelDropRoutine();
			}
			else if (actions.UIActionPrimary.WasPressedThisFrame())
			{
				// The primary action toggles a drag. The first press picks up the item at the
				// focused node, and the second press ends the drag wherever the dragged view now
				// sits. The hold to drop is cancelled afterwards in every case.
				if (!_dropHoldStarted)
				{
					if (_isDraggingItem)
					{
						OnEndDrag(_draggedItemSourceGrid, _draggedItemSourceIndex);
					}
					else
					{
						ItemsGridView gridView = (_currentNavigationGraph == _equipmentNavigationGraph) ? equipmentSlots : storageSlots;
						_startDragNodeIndex = _currentNavigationGraph.GetCurrentNodeIndex();
						// On an empty slot OnStartDrag returns without starting a drag, but the
						// slot is still highlighted below.
						OnStartDrag(gridView, _startDragNodeIndex);
						
						DeselectAllSlots(true);
						gridView.SetSlotSelected(_startDragNodeIndex, true);

						// Places the dragged view over the focused node, because OnEndDrag works
						// out the target from the view's position.
						draggedItem.SetPosition(_currentNavigationGraph.currentNode.targetRect.position);
					}
				}

				CancelDropRoutine();
			}
			else if (actions.UIActionSecondary.WasPressedThisFrame())
			{
				// Runs the double-click action, then reselects the node through OnPointerDown so
				// the info panel and buttons match the slot's new content.
				ItemsGridView gridView = (_currentNavigationGraph == _equipmentNavigationGraph) ? equipmentSlots : storageSlots;
				int nodeIndex = _currentNavigationGraph.GetCurrentNodeIndex();
				OnDoubleClick(gridView, nodeIndex);
				
				DeselectAllSlots(true);
				OnPointerDown(gridView, nodeIndex);
			}
				
			if (actions.Close.WasPerformedThisFrame())
			{
				if (_isDraggingItem)
				{
					// Cancelling a drag moves the dragged view back over its source node.
					// OnEndDrag then finds it over its own slot and takes the return-to-source
					// path.
					actions.Close.Reset();
					NavigationGraph sourceGraph = _draggedItemSourceGrid == equipmentSlots ? _equipmentNavigationGraph : _storageNavigationGraph;
					draggedItem.SetPosition(sourceGraph.GetNode(_draggedItemSourceIndex).targetRect.position);
					OnEndDrag(_draggedItemSourceGrid, _draggedItemSourceIndex);
				}
			}
			
			// Away from mouse and keyboard the dragged item follows the focused node each frame while
			// a drag is active; under the mouse it follows the pointer.
			if (Input.CurrentInputState != Input.InputState.MouseAndKeyboard && _isDraggingItem)
			{
				draggedItem.SetPosition(_currentNavigationGraph.currentNode.targetRect.position);
			}
		}
		
		/// <summary>
		/// Reads the slot state before anything changes and ignores empty slots. An equipment item
		/// is really unequipped in the controller. A storage item is only cleared from the view,
		/// and its data stays put until OnEndDrag.
		/// </summary>
		private void OnStartDrag(ItemsGridView gridView, int slotID)
		{
			bool isEquipmentSlot = gridView == equipmentSlots;
			IReadOnlyItem itemPreviousState = isEquipmentSlot
				? InventoryController.EquipmentSlotStates[slotID]
				: InventoryController.MainStorageSlotStates[slotID];
			if (!itemPreviousState.Item.HasValue)
			{
				// No item was selected.
				return;
			}
            
			_draggedItemSourceIndex = slotID;
			_draggedItemSourceGrid = gridView;
			_isDraggingItem = true;
			draggedItem.SetVisible(true);

			draggedItem.SetContent(itemPreviousState.Item.Value);
			itemInfoPanelView.Init(itemPreviousState.Item.Value);
			itemInfoPanelView.SetVisible(true);
			OnInventoryItemSelected.Invoke(new ItemStack(itemPreviousState.Item.Value.Definition, itemPreviousState.ContainedItemCount));

			if (isEquipmentSlot)
			{
				_latestDraggedItem = InventoryController.UnequipItem(slotID);
				equipmentSlots.DeselectAllSlots();
				equipmentSlots.ClearSlot(slotID);
			}
			else
			{
				storageSlots.DeselectAllSlots();
				storageSlots.ClearSlot(slotID);
			}
		}

		/// <summary>
		/// Only the mouse position is followed here. For other input schemes, HandleInput moves the
		/// view.
		/// </summary>
		private void OnDrag(ItemsGridView gridView, int slotID)
		{
			draggedItem.SetPosition(Mouse.current.position.value);
		}
        
		private void OnEndDrag(ItemsGridView gridView, int sourceSlotID)
		{
			// Guards against a second call: once the view is hidden, a repeated end-drag does
			// nothing.
			if (!draggedItem.IsVisible)
			{
				return;
			}
			
			_isDraggingItem = false;
			draggedItem.SetVisible(false);
			
			SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
			
			bool itemComesFromEquipment = (gridView == equipmentSlots);

			#region Move using drag and drop

			if (itemComesFromEquipment)
			{
				// Re-equip item, since dragging caused it to be unequipped.
				InventoryController.TryEquipItem(_latestDraggedItem.Value);
			}
			_latestDraggedItem = null;
			
			IReadOnlyList<IReadOnlyItem> previousEquipmentSlots = InventoryController.EquipmentSlotStates;
			IReadOnlyList<IReadOnlyItem> previousStorageSlots = InventoryController.MainStorageSlotStates;

			IReadOnlyItem itemInSourceSlot = itemComesFromEquipment ? previousEquipmentSlots[sourceSlotID] : previousStorageSlots[sourceSlotID];
			
			// The source slot still holds the dragged item at this point, so `.Value` reads its
			// settings.
			ItemSettings sourceItemSettings = ItemDatabase.GetItemSettings(itemInSourceSlot.Item.Value.Definition);

			// Checks run in a fixed order: drop zone, consume zone, outside both grids, own slot,
			// equipment target, storage target. The drop acts on the slot recorded by the last
			// OnPointerDown, not on sourceSlotID.
			if ((dropButton.gameObject.activeInHierarchy && 
			    RectTransformUtility.RectangleContainsScreenPoint(dropButton.transform as RectTransform,
				    draggedItem.transform.position)) ||
			    RectTransformUtility.RectangleContainsScreenPoint(dropRect, draggedItem.transform.position))
			{
				DropItemFromSelectedSlot();
				RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
				
				return;
			}

			// The consume zone only counts for consumable items. Any other item over it falls
			// through to the grid checks.
			if (sourceItemSettings.Consumable &&
			    RectTransformUtility.RectangleContainsScreenPoint(consumeRect, draggedItem.transform.position))
			{
				ConsumeItemFromSelectedSlot();
				RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
				
				return;
			}

			// The equipment grid is tested first. The storage grid is tested only when that
			// misses, so hoveringSlotID comes from whichever grid was hit.
			bool hoveringEquipmentGrid = equipmentSlots.IsItemOverAnySlot(draggedItem.RectTransform, out int hoveringSlotID);
			bool hoveringInventoryGrid = !hoveringEquipmentGrid &&
			                             storageSlots.IsItemOverAnySlot(draggedItem.RectTransform, out hoveringSlotID);

			if (!hoveringEquipmentGrid && !hoveringInventoryGrid)
			{
				RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
				return;
			}

			// Releasing over the slot the item came from changes nothing.
			if (itemComesFromEquipment == hoveringEquipmentGrid && hoveringSlotID == sourceSlotID)
			{
				RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
				return;
			}

			if (hoveringEquipmentGrid)
			{
				IReadOnlyItem itemInHoveredSlot = previousEquipmentSlots[hoveringSlotID];
				// Equipment-to-equipment moves are rejected, as are storage items whose target
				// slot differs from the hovered slot's expected target slot.
				if (itemComesFromEquipment || (itemInHoveredSlot.ExpectedTargetSlot != sourceItemSettings.TargetEquipmentSlot))
				{
					RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
					return;
				}

				Item itemInDraggedSlot = itemInSourceSlot.Item.Value;
				// The item already equipped there is unequipped and written into the source
				// storage slot, replacing the dragged item. An empty target just takes one item
				// from the source slot.
				if (itemInHoveredSlot.Item.HasValue)
				{
					InventoryController.TryPutItemIntoStorageSlot(InventoryController.UnequipItem(hoveringSlotID), 1, sourceSlotID);
				}
				else
				{
					InventoryController.RemoveItemFromStorageSlot(sourceSlotID, 1);
				}

				InventoryController.TryEquipItem(itemInDraggedSlot);
				Refresh();
				// The hovered equipment slot becomes the selection, so drop and info follow the
				// newly equipped item.
				OnPointerDown(equipmentSlots, hoveringSlotID);
				return;
			}
			
			// Hovering storage.
			IReadOnlyItem itemInstorageSlot = previousStorageSlots[hoveringSlotID];

			// Moving from equipment to storage: an empty target takes the unequipped item
			// directly. An occupied target swaps when both items share a target slot. Otherwise
			// the equipped source item is added anywhere in storage, and the hovered item stays
			// where it is.
			if (itemComesFromEquipment)
			{
				// Moving equip to storage slot.
				if (itemInstorageSlot.Item.HasValue)
				{
					// Trying to swap with existing item.
					ItemSettings hitItemSettings = ItemDatabase.GetItemSettings(itemInstorageSlot.Item.Value.Definition);
					if (hitItemSettings.TargetEquipmentSlot == sourceItemSettings.TargetEquipmentSlot)
					{
						// Just swap them.
						Item unequippedSourceItem = InventoryController.UnequipItem(sourceSlotID);
						// The first element of the returned tuple is the item removed from the
						// hovered slot, which is equipped in place of the source item.
						InventoryController.TryEquipItem(InventoryController.RemoveItemFromStorageSlot(hoveringSlotID, 1).Item1);
						InventoryController.TryPutItemIntoStorageSlot(unequippedSourceItem, 1, hoveringSlotID);
					}
					else
					{
						// Try to put everything in its place.
						InventoryController.TryGetEquippedItemInSlot(sourceSlotID, out Item hitItem);
						bool success = InventoryController.TryAddItemsToStorage(hitItem, out int _, countToAdd: 1);
						if (success)
						{
							InventoryController.UnequipItem(sourceSlotID);
						}
						else
						{
							RefreshAndSelectSourceSlot(this, itemComesFromEquipment, sourceSlotID);
							return;
						}
					}
				}
				else
				{
					InventoryController.TryPutItemIntoStorageSlot(InventoryController.UnequipItem(sourceSlotID), 1, hoveringSlotID);
				}
			}
			else
			{
				if (itemInstorageSlot.Item.HasValue)
				{
					// Swapping from one storage slot to another.
					Item itemInstorageSlotItem = itemInstorageSlot.Item.Value;
					ItemSettings hitItemSettings = ItemDatabase.GetItemSettings(itemInstorageSlot.Item.Value.Definition);
					if (itemInstorageSlotItem.Definition == itemInSourceSlot.Item.Value.Definition)
					{
						// Moving into slot of the same item.
						if (sourceItemSettings.StackSize == 1)
						{
							// Prevents an edge-case where stacking two single-stacks of the same item breaks.
							Item sourceItem = itemInSourceSlot.Item.Value;
							InventoryController.TryPutItemIntoStorageSlot(itemInstorageSlotItem, 1, sourceSlotID);
							InventoryController.TryPutItemIntoStorageSlot(sourceItem, 1, hoveringSlotID);
						}
						else
						{
							// Try to add to the destination slot and all the remainder (if any) to the source slot
							int destinationSlotMaxFillAmount = hitItemSettings.StackSize - itemInstorageSlot.ContainedItemCount;
							int amountMovedToDestination = Mathf.Min(itemInSourceSlot.ContainedItemCount, destinationSlotMaxFillAmount);
							int amountMovedToSource = itemInSourceSlot.ContainedItemCount - amountMovedToDestination;
							
							// The count passed is the destination's new total, not the amount
							// added.
							InventoryController.TryPutItemIntoStorageSlot(itemInstorageSlotItem, amountMovedToDestination + itemInstorageSlot.ContainedItemCount, hoveringSlotID);
							
							// Move overflow back to source slot
							bool hasOverflow = amountMovedToSource > 0;
							if (hasOverflow)
							{
								InventoryController.TryPutItemIntoStorageSlot(itemInstorageSlotItem, amountMovedToSource, sourceSlotID);
							}
							else
							{
								// If moved everything, we need to clear the source slot.
								InventoryController.RemoveItemFromStorageSlot(sourceSlotID, amountMovedToDestination);
							}
						}
					}
					else
					{
						// Swapping with existing item.
						Item itemInSourceSlotItem = itemInSourceSlot.Item.Value;
						int sourceItemCount = itemInSourceSlot.ContainedItemCount;
						InventoryController.TryPutItemIntoStorageSlot(itemInstorageSlotItem, itemInstorageSlot.ContainedItemCount, sourceSlotID);
						InventoryController.TryPutItemIntoStorageSlot(itemInSourceSlotItem, sourceItemCount, hoveringSlotID);
					}
				}
				else
				{
					// Move to empty slot.
					InventoryController.TryPutItemIntoStorageSlot(itemInSourceSlot.Item.Value, itemInSourceSlot.ContainedItemCount, hoveringSlotID);
					InventoryController.RemoveItemFromStorageSlot(sourceSlotID, itemInSourceSlot.ContainedItemCount);
				}
			}
			
			Refresh();
			OnPointerDown(storageSlots, hoveringSlotID);

			#endregion

			// Used by every path that leaves the item where it started. It redraws both grids and
			// reselects the source slot in its grid.
			static void RefreshAndSelectSourceSlot(InventoryPopup popup, bool fromEquipment, int slotIndex)
			{
				popup.Refresh();
				popup.OnPointerDown(fromEquipment ? popup.equipmentSlots : popup.storageSlots, slotIndex);
			}
		}

		private void OnPointerDown(ItemsGridView gridView, int slotID)
		{
			// The clicked slot is highlighted even when it is empty. The action buttons and info
			// panel stay hidden in that case, because the early return below skips them.
			DeselectAllSlots(true);
			OnInventoryItemDeselected?.Invoke();
			gridView.SetSlotSelected(slotID, true);

			bool isEquipmentSlot = gridView == equipmentSlots;
			IReadOnlyItem itemState = isEquipmentSlot
				? InventoryController.EquipmentSlotStates[slotID]
				: InventoryController.MainStorageSlotStates[slotID];

			if (!itemState.Item.HasValue)
			{
				// No item was selected.
				return;
			}

			NavigationGraph graph = gridView == equipmentSlots ? _equipmentNavigationGraph : _storageNavigationGraph;
			_currentNavigationGraph = graph;
			// Keeps navigation focus on the slot chosen by pointer, switching to the other grid's
			// graph if needed.
			graph.ForceSelectNode(slotID, false);
			
			Item item = itemState.Item.Value;
			ItemDefinition itemDefinition = item.Definition;
			ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemDefinition);

			if (isEquipmentSlot)
			{
				_lastSelectedEquipmentSlot = slotID;
				_selectedEquipment = true;
			}
			else
			{
				_selectedEquipment = false;
				_latestSelectedStorageSlot = slotID;
				// The equip button is only offered for storage slots. Equipment slots leave it
				// hidden by DeselectAllSlots.
				equipButton.gameObject.SetActive(itemSettings.Equippable);
			}
			
			dropButton.gameObject.SetActive(!itemSettings.DroppingBlocked);
			consumeButton.gameObject.SetActive(itemSettings.Consumable);
			if (itemSettings.Consumable)
			{
				// Set button text based on if item is food or not.
				bool usesConsumeAction = true;
				// Ingredients not marked as food get the "use" label. Every other consumable gets
				// "consume". ConsumeItemFromSelectedSlot uses the same rule to choose its sound.
				if (itemDefinition.ItemType == ItemType.Ingredient)
				{
					IngredientSettings ingredientSettings = IngredientDatabase.GetIngredientSettings(itemDefinition);
					if (!ingredientSettings.IsFood)
					{
						usesConsumeAction = false;
					}
				}
				
				string text = LocalizationController.GetLocalizedString(usesConsumeAction ? "EQ_BACKPACK_RIGHT_BUTTON_CONSUME" : "EQ_BACKPACK_RIGHT_BUTTON_USE");
				consumeButtonText.SetText(text);
			}

			buildButton.gameObject.SetActive(ItemsController.IsBuildingItem(item.Definition));
			
			// The deselect event fires again just before the select event, so listeners reset
			// before the new item is announced.
			OnInventoryItemDeselected?.Invoke();
			itemInfoPanelView.Init(item);
			itemInfoPanelView.SetVisible(true);
			OnInventoryItemSelected?.Invoke(new ItemStack { item = item.Definition, count = 1 });

			SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
		}
		
		/// <summary>
		/// An equipment item goes into any free storage space and is unequipped only if it fit. A
		/// storage item is consumed, built, or for Clothes and Tool items equipped, in that order
		/// of priority.
		/// </summary>
		private void OnDoubleClick(ItemsGridView gridView, int slotID)
		{
			bool isEquipmentSlot = gridView == equipmentSlots;
			IReadOnlyItem itemStateSource = isEquipmentSlot
				? InventoryController.EquipmentSlotStates[slotID]
				: InventoryController.MainStorageSlotStates[slotID];
			if (!itemStateSource.Item.HasValue)
			{
				return;
			}
			
			Item itemSource = itemStateSource.Item.Value;
			ItemSettings itemSettings = ItemDatabase.GetItemSettings(itemSource.Definition);
			
			if (isEquipmentSlot)
			{
				// Equipment --> Backpack
				bool success = InventoryController.TryAddItemsToStorage(itemSource, out int _, 1);
				if (success)
				{
					InventoryController.UnequipItem(slotID);
				}
			}
			else
			{
				// Backpack --> Equipment or consume
				bool performedAction = false;
				if (itemSettings.Consumable)
				{
					// Consume and build act on the slot recorded by the last OnPointerDown, not on
					// slotID.
					ConsumeItemFromSelectedSlot();
					performedAction = true;
				} else if (ItemsController.IsBuildingItem(itemSource.Definition))
				{
					StartBuildingFromSelectedSlot();
					performedAction = true;
				}
				else if (itemSettings.Definition.ItemType == ItemType.Clothes || itemSettings.Definition.ItemType == ItemType.Tool)
				{
					// Only the first equipment slot that expects the item's target slot is tried;
					// the loop breaks after it.
					for (int i = 0; i < InventoryController.EquipmentSlotStates.Count; i++)
					{
						if (itemSettings.TargetEquipmentSlot == InventoryController.EquipmentSlotStates[i].ExpectedTargetSlot)
						{
							bool hasItem = InventoryController.TryGetEquippedItemInSlot(i, out Item itemTarget);
							if (hasItem)
							{
								// The occupant is unequipped first. After a successful equip it
								// goes into the storage slot that the new item just left.
								InventoryController.UnequipItem(i);
							}
							
							if (InventoryController.TryEquipItem(itemSource))
							{
								InventoryController.RemoveItemFromStorageSlot(slotID, 1);
                                
								if (hasItem)
								{
									InventoryController.TryPutItemIntoStorageSlot(itemTarget, 1, slotID);
								}

								performedAction = true;
							}
                            
							break;
						}
					}
				}
				
				// After any action the drag view and consume zone are hidden, so a finished action
				// leaves no drag visuals behind.
				if (performedAction)
				{
					draggedItem.SetVisible(false);
					consumeRect.gameObject.SetActive(false);
				}
			}
			
			Refresh();
		}
		
		/// <summary>
		/// Works in two phases. First it waits out the delay with no feedback, then it fills the
		/// drop glyph from 0 towards 1 over the duration, and then it drops. For example, with a
		/// duration of 1 the fill is 0.25 after 0.25 s. CancelDropRoutine stops it at any point.
		/// </summary>
		private IEnumerator HoldToDropRoutine(float delay, float duration, int slotID)
		{
			_dropHoldStarted = false;
			
			float timeRemaining = delay;
			while (timeRemaining > 0)
			{
				timeRemaining -= Time.deltaTime;
				yield return null;
			}
			
			_dropHoldStarted = true;
			dropGlyph.SetHoldFillAmount(0);
			timeRemaining = duration;
			while (timeRemaining > 0)
			{
				timeRemaining -= Time.deltaTime;
				// timeRemaining can fall slightly below zero on the last frame, so the final fill
				// can be just over 1.
				dropGlyph.SetHoldFillAmount((duration - timeRemaining) / duration);
				yield return null;
			}
			
			DropItemFromSelectedSlot();
			// Reselects the slot in the grid the drop came from.
			(_selectedEquipment ? equipmentSlots : storageSlots).SetSlotSelected(slotID, true);
		}
		
		/// <summary>
		/// Drops from the equipment or storage slot chosen by _selectedEquipment, then clears the
		/// selection, so a second drop needs a fresh selection.
		/// </summary>
		private void DropItemFromSelectedSlot()
		{
			if (_selectedEquipment)
			{
				InventoryController.DropItemFromEquipmentSlot(_lastSelectedEquipmentSlot);
			}
			else
			{
				InventoryController.DropItemFromStorageSlot(_latestSelectedStorageSlot);
			}
			Refresh();
			itemInfoPanelView.SetVisible(false);
			
			DeselectAllSlots(true);
		}

		/// <summary>
		/// Always acts on the storage slot, and logs a warning and returns if it is empty. After
		/// consuming, the slot is read again: the info panel stays open for a partly used stack and
		/// is hidden once the stack is gone.
		/// </summary>
		private void ConsumeItemFromSelectedSlot()
		{
			Item? item = InventoryController.MainStorageSlotStates[_latestSelectedStorageSlot].Item;
			if (!item.HasValue)
			{
				Debug.LogWarning("Trying to consume non existing item.");
				return;
			}

			ItemDefinition consumedItem = item.Value.Definition;
			InventoryController.ConsumeItemInStorageSlot(_latestSelectedStorageSlot);
			Refresh();

			item = InventoryController.MainStorageSlotStates[_latestSelectedStorageSlot].Item;
			bool didItemStayInSlot = item.HasValue;
			if (didItemStayInSlot)
			{
				itemInfoPanelView.Init(item.Value);
			}
			itemInfoPanelView.SetVisible(didItemStayInSlot);
			
			bool usesConsumeAction = true;
			if (consumedItem.ItemType == ItemType.Ingredient)
			{
				IngredientSettings ingredientSettings = IngredientDatabase.GetIngredientSettings(consumedItem);
				if (!ingredientSettings.IsFood)
				{
					usesConsumeAction = false;
				}
			}
			SoundController.PlayOneTimeSound2D(usesConsumeAction ? SoundDatabase.ConsumeItemSettings : SoundDatabase.UseItemSettings);
		}

		/// <summary>
		/// Building goes through the same ConsumeItemInStorageSlot call as consuming, then clears
		/// the selection.
		/// </summary>
		private void StartBuildingFromSelectedSlot()
		{
			InventoryController.ConsumeItemInStorageSlot(_latestSelectedStorageSlot);
			Refresh();
			itemInfoPanelView.SetVisible(false);
			DeselectAllSlots(true);
		}

		/// <summary>
		/// Equipping from the button reuses the double-click path for the selected storage slot.
		/// </summary>
		private void EquipItemFromSelectedSlot()
		{
			OnDoubleClick(storageSlots, _latestSelectedStorageSlot);
		}
		
		/// <summary>
		/// Hides every action button and the info panel. OnPointerDown shows them again for a
		/// filled slot. Every call in this class passes true.
		/// </summary>
		private void DeselectAllSlots(bool hideStats = true)
		{
			equipmentSlots.DeselectAllSlots();
			storageSlots.DeselectAllSlots();
			if (hideStats)
			{
				OnInventoryItemDeselected?.Invoke();
			}
			dropButton.gameObject.SetActive(false);
			consumeButton.gameObject.SetActive(false);
			buildButton.gameObject.SetActive(false);
			equipButton.gameObject.SetActive(false);
			itemInfoPanelView.SetVisible(false);
		}
		
		/// <summary>
		/// Resets the hold flag and the glyph fill along with stopping the routine, so the next
		/// press starts from zero.
		/// </summary>
		private void CancelDropRoutine()
		{
			CoroutineUtility.StopRoutine(_holdToDropRoutine);
			_dropHoldStarted = false;
			dropGlyph.SetHoldFillAmount(0);
		}

		/// <summary>
		/// Redraws the one slot the same way as the loop in RefreshEquipmentSlots, reading from the
		/// controller rather than the item argument. Unlike that method, it runs even while the
		/// popup is closed.
		/// </summary>
		private void OnEquipmentItemOverwritten(Item item, int slotID)
		{
			IReadOnlyList<IReadOnlyItem> equipmentSlotsState = InventoryController.EquipmentSlotStates;

			bool hasPerk = false;
			Sprite backgroundSprite = null;
			if (equipmentSlotsState[slotID].Item.HasValue) {
				hasPerk = PerksController.HasPerkForItem(equipmentSlotsState[slotID].Item.Value.Definition);
			}
			else
			{
				backgroundSprite = InventoryController.Settings.GetSpriteForEquipmentSlot((ItemTargetSlot)slotID);
			}

			equipmentSlots.SetSlotItem(slotID, equipmentSlotsState[slotID].Item, equipmentSlotsState[slotID].ContainedItemCount, hasPerk);
			equipmentSlots.SetSlotBackground(slotID, InventoryController.Settings.FilledEquipmentSlotSprite, InventoryController.Settings.EmptyEquipmentSlotSprite, backgroundSprite);
		}
	}
}
