/*
 * Drives a two-grid loot popup: the left grid shows the open lootable's slots (the container) and
 * the right grid shows the player's storage. Init runs once to register the popup's input region
 * and build a navigation graph per grid. Open binds a lootable and its callbacks,
 * RefreshDisplayedItems supplies the read-only slot lists that every index lookup uses, and Close
 * hides the popup and removes the input region. Mouse drags, slot clicks and keyboard or gamepad
 * input all lead into the same selection, drag, drop and double-click handlers. Those handlers
 * write item moves through LootableController and InventoryController, and hold-to-confirm actions
 * run as coroutines that fill a glyph.
 */
namespace MIVEREX.Lootables {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using NaughtyAttributes;
    using ALVETRO;
    using MIVEREX.Inventory;
    using MIVEREX.Items;
    using MIVEREX.Perks;
    using MIVEREX.Sound;
    using TMPro;
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.UI;
    using Event = ALVETRO.Event;
    using Input = MIVEREX.Input;

    public class LootablePopup : MonoBehaviour {
        public bool                      IsOpen => _isOpen;

        [SerializeField] private Button                         fadeButton = null;
        [SerializeField] private CanvasGroup                    mainCanvasGroup = null;
        [SerializeField] private ItemsGridView                  containerSlots = null;
        [SerializeField] private ItemsGridView                  storageSlots = null;
        [SerializeField] private DraggedItemView                draggedItem = null;
        [SerializeField] private ButtonEventsHandler            takeAllButton = null;
        [SerializeField] private Button                         dropButton = null;
        [SerializeField] private Button                         consumeButton = null;
        [SerializeField] private Button                         moveButton = null;
        [SerializeField] private GlyphUIView                    takeAllGlyph = null;
        [SerializeField] private GlyphUIView                    dropGlyph = null;
        [SerializeField] private GameObject                     containerHeader = null;
        [SerializeField] private TMP_Text                       containerTitle = null;
        [SerializeField] private List<ItemInfoPanelView>        itemInfoPanelViews = null;
        [SerializeField] private NavigationGraphGenerator       storageGraphGenerator = null;
        [SerializeField] private NavigationGraphGenerator       containerGraphGenerator = null;

        /// <summary>
        /// Static events are shared by every popup instance. Listeners added in Init stay attached
        /// until OnDestroy clears them.
        /// </summary>
        public static readonly Event<ItemStack> OnLootableItemSelected = new Event<ItemStack>();
        public static readonly Event OnLootableItemDeselected = new Event();
        public static readonly Event OnPopupClosed = new Event();
        public static readonly Event OnPopupOpened = new Event();

        /// <summary>
        /// Open replaces the three callbacks on each call. Each call site uses ?.Invoke, so a
        /// callback that was never set is skipped.
        /// </summary>
        private Action                                  _takeAllCallback = null;
        private Action<int>                             _dropItemFromSlotCallback = null;
        private Action<int>                             _consumeItemFromSlotCallback = null;
        private IReadOnlyList<IReadOnlyItem>            _containerSlotStates = null;            // Only use for rendering, modifying this directly will not work
        private IReadOnlyList<IReadOnlyItem>            _storageItems = null;                   // Only use for rendering, modifying this directly will not work
        /// <summary>
        /// IDs of the input sources currently holding take-all: the take-all button's instance ID
        /// or this popup's own instance ID. The hold routine is stopped only once every source has
        /// released, unless a forced stop clears the set.
        /// </summary>
        private HashSet<int>                            openSources = new();
        private LootablesSettings                       _settings = null;
        private LootableState                           _currentLootable = null;

        /// <summary>
        /// Slot index of the last selection in either grid. Drop and consume read it as a storage
        /// index.
        /// </summary>
        private int                                     _latestSelectedSlotIndex;

        /// <summary>
        /// Set only when the primary UI action starts a drag, so the same action can end the drag
        /// from the same slot.
        /// </summary>
        private ItemsGridView                           _draggedItemSourceGrid;
        private int                                     _draggedItemSourceIndex;

        private bool                                    _isOpen;
        /// <summary>
        /// True from a successful drag start until the drag ends or the popup closes. It blocks the
        /// take-all tap and decides whether the primary action ends a drag or starts one.
        /// </summary>
        private bool                                    _isDraggingItem;

        private Coroutine                               _holdAndDropRoutine;
        /// <summary>
        /// Written by the hold coroutines as they move from Waiting to Started to Performed. The
        /// release handlers read it to tell a short tap from an unfinished hold.
        /// </summary>
        private InputActionPhase                        _holdAndDropPhase;
        private Coroutine                               _holdAndTakeAllRoutine;
        private InputActionPhase                        _holdAndTakeAllPhase;

        private NavigationGraph                         _storageNavigationGraph;
        private NavigationGraph                         _containerNavigationGraph;
        /// <summary>
        /// Points to either the storage or the container graph. It decides which grid keyboard and
        /// gamepad actions apply to.
        /// </summary>
        private NavigationGraph                         _currentNavigationGraph;

        /// <summary>
        /// The take-all button has separate press and release callbacks, both keyed by the button's
        /// instance ID. A mouse hold and a keyboard hold therefore count as separate entries in
        /// openSources.
        /// </summary>
        private void Start() {
            takeAllButton.Init(
                () => StartTakingAllItems(takeAllButton.GetInstanceID()),
                () => StopTakingAllItems(takeAllButton.GetInstanceID(), false)
            );

            fadeButton.onClick.AddListener(Close);
            dropButton.onClick.AddListener(DropCurrentlySelectedItem);
            moveButton.onClick.AddListener(MoveCurrentlySelectedItem);
            consumeButton.onClick.AddListener(ConsumeCurrentlySelectedItem);

            // Both grids report to the same handlers, which then compare the grid argument with
            // containerSlots to tell the two sides apart.
            containerSlots.Init(OnItemStartedDrag, OnItemDragged, OnItemEndDrag, OnSlotPointerDown, OnSlotDoubleClick);
            storageSlots.Init(OnItemStartedDrag, OnItemDragged, OnItemEndDrag, OnSlotPointerDown, OnSlotDoubleClick);

            takeAllGlyph.SetHoldFillEnabled(true);
            dropGlyph.SetHoldFillEnabled(true);
        }

        private void OnDestroy() {
            fadeButton.onClick.RemoveListener(Close);
            dropButton.onClick.RemoveListener(DropCurrentlySelectedItem);
            moveButton.onClick.RemoveListener(MoveCurrentlySelectedItem);
            consumeButton.onClick.RemoveListener(ConsumeCurrentlySelectedItem);
            // The events are static, so clearing them here stops listeners from outliving this
            // instance.
            OnPopupClosed.Clear();
            OnPopupOpened.Clear();
            OnLootableItemDeselected.Clear();
            OnLootableItemSelected.Clear();
        }

        public void Init(LootablesSettings settings, Action onPopupClosed, Action onPopupOpened) {
            _settings = settings;
            // Entering the loot region shows the virtual cursor and leaving it hides the cursor
            // again. While the region is active, HandleInput receives the frame's actions.
            Input.RegisterRegionHandler(Input.InputRegion.PopupLootTree, new InputRegionHandler {
                OnRegionEntered = () => { Input.SetVirtualCursorVisible(true, true); },
                OnRegionExited = () => { Input.SetVirtualCursorVisible(false, true); },
                HandleInput = HandleInput
            });
            OnPopupClosed.AddVoidListener(onPopupClosed);
            OnPopupOpened.AddVoidListener(onPopupOpened);

            // Starts with every info panel and the dragged-item preview hidden, so nothing shows
            // before the first Open.
            SetInfoPanelViewsVisible(false);
            draggedItem.SetVisible(false);
            // Selecting a node in either graph calls OnSlotPointerDown with the matching grid.
            _storageNavigationGraph = storageGraphGenerator.GenerateGraph(id => OnSlotPointerDown(storageSlots, id));
            // Slot clicks and navigation share the same selection path.
            _containerNavigationGraph = containerGraphGenerator.GenerateGraph(id => OnSlotPointerDown(containerSlots, id));
            _currentLootable = null;
        }

        public void Open(LootableState currentLootable, string containerName, Action takeAllCallback, Action<int> dropItemFromSlotCallback,
            Action<int> consumeItemFromSlotCallback) {
            // A blank or whitespace name hides the whole header, and the text is still assigned
            // either way.
            containerHeader.SetActive(!string.IsNullOrWhiteSpace(containerName));
            containerTitle.SetText(containerName);
            _isOpen = true;
            _currentLootable = currentLootable;
            _dropItemFromSlotCallback = dropItemFromSlotCallback;
            _consumeItemFromSlotCallback = consumeItemFromSlotCallback;
            _takeAllCallback = takeAllCallback;
            mainCanvasGroup.SetVisible(true);
            SetInfoPanelViewsVisible(false);
            OnPopupOpened?.Invoke();
            // Pushing the region here and removing it in Close keeps HandleInput active only while
            // the popup is open.
            Input.PushRegion(Input.InputRegion.PopupLootTree);
            // A forced stop clears any hold sources and any take-all coroutine left over from a
            // previous opening, so a new hold starts from zero.
            StopTakingAllItems(0, true);

            // Focus always starts on the container grid at node 0.
            _currentNavigationGraph = _containerNavigationGraph;
            _currentNavigationGraph.ForceSelectNode(0, true);
        }

        public void Close() {
            _isDraggingItem = false;
            _isOpen = false;
            mainCanvasGroup.SetVisible(false);
            SetInfoPanelViewsVisible(false);
            // Deactivates the dragged preview's GameObject rather than calling SetVisible. Any
            // drag in progress is dropped, and nothing is written to the lootable or storage.
            draggedItem.gameObject.SetActive(false);
            OnPopupClosed?.Invoke();
            Input.RemoveRegion(Input.InputRegion.PopupLootTree);
        }

        /// <summary>
        /// The two lists become the only source for slot lookups by index in every handler below.
        /// Slot selection, the info panels and the drop, consume and move buttons are all reset,
        /// because the indices they pointed at may now hold different items.
        /// </summary>
        public void RefreshDisplayedItems(IReadOnlyList<IReadOnlyItem> containedItems, IReadOnlyList<IReadOnlyItem> storedItems) {
            SetInfoPanelViewsVisible(false);
            DeselectAllSlots();
            dropButton.gameObject.SetActive(false);
            consumeButton.gameObject.SetActive(false);
            moveButton.gameObject.SetActive(false);
            _containerSlotStates = containedItems;
            _storageItems = storedItems;
            // Each grid redraws from its list, with PerksController.HasPerkForItem passed through
            // to the grid.
            containerSlots.RefreshSlots(containedItems, PerksController.HasPerkForItem);
            storageSlots.RefreshSlots(storedItems, PerksController.HasPerkForItem);
        }

        /// <summary>
        /// Every press adds its source, but only the first active press starts the coroutine. A
        /// second source holding at the same time just joins the set.
        /// </summary>
        private void StartTakingAllItems(int source) {
            openSources.Add(source);
            if (_holdAndTakeAllRoutine != null)
                return;
            takeAllGlyph.SetHoldFillEnabled(true);
            takeAllGlyph.SetHoldFillAmount(0f);
            // Take-all waits HoldToTakeAllPressPoint seconds, then fills over
            // HoldToTakeAllDuration seconds before it fires.
            _holdAndTakeAllRoutine = CoroutineUtility.StartRoutine(HoldAndTakeAll(_settings.HoldToTakeAllPressPoint,
                _settings.HoldToTakeAllDuration));
        }

        /// <summary>
        /// With force set, every source is dropped at once. Otherwise only the given source is
        /// removed, and the method returns early while any other source is still holding.
        /// </summary>
        private void StopTakingAllItems(int source, bool force) {
            if (force)
                openSources.Clear();
            else
                openSources.Remove(source);

            if (openSources.Count > 0)
                return;

            // The glyph is reset even when no routine is running, for example on the forced stop
            // in Open.
            takeAllGlyph.SetHoldFillAmount(0f);
            if (_holdAndTakeAllRoutine == null)
                return;
            CoroutineUtility.StopRoutine(_holdAndTakeAllRoutine);
            _holdAndTakeAllRoutine = null;
        }

        private void TakeAllItems() {
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            // Runs before the callback, so openSources is empty and the routine reference is
            // cleared before any new take-all press can arrive.
            StopTakingAllItems(0, true);
            _takeAllCallback?.Invoke();
        }

        /// <summary>
        /// Two timed phases. It first waits pressPoint seconds in Waiting, then fills dropGlyph
        /// over holdDuration seconds in Started, then marks Performed and drops the selected item.
        /// If the routine is stopped early, the drop never happens.
        /// </summary>
        private IEnumerator HoldAndDrop(float pressPoint, float holdDuration) {
            _holdAndDropPhase = InputActionPhase.Waiting;
            // Each loop subtracts the frame's delta and yields once per frame, so the wait depends
            // on elapsed time and not on the frame count.
            var timeLeft = pressPoint;
            while (timeLeft > 0f) {
                timeLeft -= Time.deltaTime;
                yield return null;
            }

            _holdAndDropPhase = InputActionPhase.Started;
            timeLeft = holdDuration;
            // If holdDuration is zero the loop body never runs, so the fill division below is
            // never evaluated with a zero divisor.
            while (timeLeft > 0f) {
                timeLeft -= Time.deltaTime;
                // Fill is the elapsed fraction. With holdDuration 2 and 0.5 seconds left, the fill
                // is (2 - 0.5) / 2 = 0.75.
                dropGlyph.SetHoldFillAmount((holdDuration - timeLeft) / holdDuration);
                yield return null;
            }

            _holdAndDropPhase = InputActionPhase.Performed;
            DropCurrentlySelectedItem();
        }

        /// <summary>
        /// Same two-phase timing as HoldAndDrop. On completion it runs TakeAllItems, which sends
        /// the whole lootable through the take-all callback.
        /// </summary>
        private IEnumerator HoldAndTakeAll(float pressPoint, float holdDuration) {
            _holdAndTakeAllPhase = InputActionPhase.Waiting;
            var timeLeft = pressPoint;
            while (timeLeft > 0f) {
                timeLeft -= Time.deltaTime;
                yield return null;
            }

            _holdAndTakeAllPhase = InputActionPhase.Started;
            timeLeft = holdDuration;
            while (timeLeft > 0f) {
                timeLeft -= Time.deltaTime;
                takeAllGlyph.SetHoldFillAmount((holdDuration - timeLeft) / holdDuration);
                yield return null;
            }

            _holdAndTakeAllPhase = InputActionPhase.Performed;
            TakeAllItems();
        }

        /// <summary>
        /// The branches form an else-if chain, so at most one action is handled per frame. Priority
        /// order is close, primary, secondary, drop press, drop release, take-all press, take-all
        /// release, and finally navigation.
        /// </summary>
        private void HandleInput(ControlSchemeMain.DefaultActions actions) {
            if (actions.Close.WasPerformedThisFrame())
                Close();
            else if (actions.UIActionPrimary.WasPerformedThisFrame()) {
                // The primary action toggles. If a drag is active it ends that drag at the dragged
                // preview's current position. Otherwise it picks up the focused slot.
                if (_isDraggingItem) {
                    OnItemEndDrag(_draggedItemSourceGrid, _draggedItemSourceIndex);
                    return;
                }

                // The grid is chosen by comparing the current graph with the storage graph, so any
                // graph that is not the storage graph maps to the container grid.
                var index = _currentNavigationGraph.GetCurrentNodeIndex();
                var grid = _currentNavigationGraph == _storageNavigationGraph ? storageSlots : containerSlots;
                _draggedItemSourceGrid = grid;
                _draggedItemSourceIndex = index;
                OnItemStartedDrag(grid, index);
                DeselectAllSlots();
                grid.SetSlotSelected(index, true);
                // The preview is placed on the focused node's rect because OnItemEndDrag finds the
                // drop target from the preview's rect and not from the graph.
                draggedItem.SetPosition(_currentNavigationGraph.currentNode.targetRect.position);
            }
            // Instant consume keyboard
            else if (actions.UIActionSecondary.WasPressedThisFrame()) {
                // Consume returns early unless the storage graph is current and the slot holds a
                // consumable. The pointer-down that follows then reselects the focused node, which
                // refreshes the buttons and info panel for whatever is left there.
                ConsumeCurrentlySelectedItem();
                var grid = _currentNavigationGraph == _storageNavigationGraph ? storageSlots : containerSlots;
                OnSlotPointerDown(grid, _currentNavigationGraph.GetCurrentNodeIndex());
            }
            // Drop known item
            else if (actions.Drop.WasPressedThisFrame()) {
                // The drop hold only starts while the storage grid has focus, because the drop
                // callback is keyed to a storage slot index.
                if (_currentNavigationGraph == _storageNavigationGraph) {
                    dropGlyph.SetHoldFillEnabled(true);
                    dropGlyph.SetHoldFillAmount(0f);
                    // The drop hold reuses the take-all press point and duration settings, so both
                    // holds take the same time.
                    _holdAndDropRoutine = CoroutineUtility.StartRoutine(HoldAndDrop(_settings.HoldToTakeAllPressPoint, _settings.HoldToTakeAllDuration));
                }
            }
            else if (actions.Drop.WasReleasedThisFrame()) {
                // Releasing early stops the coroutine before it reaches DropCurrentlySelectedItem,
                // and resets the phase and glyph.
                dropGlyph.SetHoldFillAmount(0f);
                CoroutineUtility.StopRoutine(_holdAndDropRoutine);
                _holdAndDropPhase = InputActionPhase.Waiting;
            }
            // Take All Items
            else if (actions.UIActionTertiary.WasPressedThisFrame())
                // We'll use this for hold and double-tap detection
                StartTakingAllItems(GetInstanceID());
            else if (actions.UIActionTertiary.WasReleasedThisFrame() && !_isDraggingItem) {
                // A release in Waiting came before the press point, so it counts as a tap and
                // moves the focused slot's contents across like a double-click. A release in
                // Started means the hold was cut short and is cancelled. A release in Performed
                // has nothing left to stop, because TakeAllItems already force-cleared the hold.
                switch (_holdAndTakeAllPhase) {
                    case InputActionPhase.Waiting: {
                        var index = _currentNavigationGraph.GetCurrentNodeIndex();
                        var grid = _currentNavigationGraph == _storageNavigationGraph ? storageSlots : containerSlots;
                        OnSlotDoubleClick(grid, index);
                        DeselectAllSlots();
                        grid.SetSlotSelected(index, true);
                        StopTakingAllItems(GetInstanceID(), false);
                        break;
                    }
                    // Removes only this popup's source, so a take-all button that is still held
                    // keeps the routine running.
                    case InputActionPhase.Started:
                        StopTakingAllItems(GetInstanceID(), false);
                        break;
                }

                // Resetting here lets the next press-and-release start from the tap case again.
                _holdAndTakeAllPhase = InputActionPhase.Waiting;
            }
            else {
                // The graph reports whether it consumed the input and which direction, if any, was
                // pressed.
                var (handled, dir) = _currentNavigationGraph.HandleInput(actions);

                dropGlyph.SetHoldFillAmount(0f);
                // Any directional input cancels a drop hold and its glyph fill, so a hold cannot
                // finish on a slot other than the one it began on.
                if (dir != null) {
                    CoroutineUtility.StopRoutine(_holdAndDropRoutine);
                    // A direction the graph could not handle means the edge of the grid was
                    // reached. Left from storage moves focus to the container grid and right from
                    // the container moves it to storage, each landing on that graph's default
                    // node.
                    if (!handled) {
                        var direction = dir.Value;
                        if (_currentNavigationGraph == _storageNavigationGraph && direction == NavigationDirection.Left) {
                            _currentNavigationGraph = _containerNavigationGraph;
                            _currentNavigationGraph.SelectDefaultNode();
                        }
                        else if (_currentNavigationGraph == _containerNavigationGraph && direction == NavigationDirection.Right) {
                            _currentNavigationGraph = _storageNavigationGraph;
                            _currentNavigationGraph.SelectDefaultNode();
                        }
                    }
                }

                // With keyboard and mouse active, the dragged preview snaps to the newly focused
                // node so the primary action drops it there.
                if (Input.CurrentInputState == Input.InputState.KeyboardMouse && _isDraggingItem)
                    draggedItem.SetPosition(_currentNavigationGraph.currentNode.targetRect.position);
            }
        }

        private enum SlotType {
            Container,
            Storage
        }

        /// <summary>
        /// Hides every info panel, clears selection in both grids and fires the deselected event,
        /// so listeners always hear about a deselect.
        /// </summary>
        private void DeselectAllSlots() {
            SetInfoPanelViewsVisible(false);
            containerSlots.DeselectAllSlots();
            storageSlots.DeselectAllSlots();
            OnLootableItemDeselected?.Invoke();
        }


        /// <summary>
        /// Picking up an empty slot does nothing. Otherwise only the view changes: the source slot
        /// is cleared on screen while _containerSlotStates and _storageItems still hold the item. A
        /// cancelled drop can therefore restore everything by redrawing from those lists.
        /// </summary>
        private void OnItemStartedDrag(ItemsGridView gridView, int slotID) {
            var isContainer = gridView == containerSlots;
            var draggedSource = isContainer ? _containerSlotStates[slotID] : _storageItems[slotID];
            if (!draggedSource.Item.HasValue) {
                return;
            }

            _isDraggingItem = true;
            draggedItem.SetVisible(true);
            draggedItem.SetContent(draggedSource.Item.Value);
            InitInfoPanelViews(draggedSource.Item.Value);
            // Panel 0 is used for container items and panel 1 for storage items. The same
            // convention holds in every call below.
            SetInfoPanelViewsVisible(true, isContainer ? 0 : 1);
            // The drag reports the slot's full count, while a plain click in OnSlotPointerDown
            // reports a count of 1.
            OnLootableItemSelected.Invoke(new ItemStack(draggedSource.Item.Value.Definition, draggedSource.ContainedItemCount));
            if (isContainer) {
                containerSlots.DeselectAllSlots();
                containerSlots.ClearSlot(slotID);
            }
            else {
                storageSlots.DeselectAllSlots();
                storageSlots.ClearSlot(slotID);
            }
        }

        /// <summary>
        /// The preview follows the mouse position in screen coordinates. Keyboard and gamepad drags
        /// position it from HandleInput instead.
        /// </summary>
        private void OnItemDragged(ItemsGridView view, int slotID) {
            draggedItem.SetPosition(Mouse.current.position.ReadValue());
        }

        /// <summary>
        /// Returns at once if no preview is showing, so a drag that never started, or one already
        /// ended by the other input path, is handled only once.
        /// </summary>
        private void OnItemEndDrag(ItemsGridView view, int sourceSlotID) {
            if (!draggedItem.IsVisible) {
                return;
            }

            _isDraggingItem = false;
            draggedItem.SetVisible(false);
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            var sourceWasContainer = view == containerSlots;
            // The container grid is tested first, and storage is tested only when the preview is
            // not over a container slot. Both calls write the same targetIndex.
            var droppedInContainerGrid = containerSlots.IsItemOverAnySlot(draggedItem.RectTransform, out var targetIndex);
            var droppedInStorageGrid = !droppedInContainerGrid && storageSlots.IsItemOverAnySlot(draggedItem.RectTransform, out targetIndex);

            // Dropped outside grids, refresh and keep the item where it was
            if (!droppedInContainerGrid && !droppedInStorageGrid) {
                // Nothing has been written yet, so redrawing from the unchanged lists puts the
                // item back in its source slot.
                RefreshDisplayedItems(_containerSlotStates, _storageItems);
                (sourceWasContainer ? containerSlots : storageSlots).SetSlotSelected(sourceSlotID, true);
            }
            // Dropped in same grid, refresh and keep the item where it was
            else if (sourceWasContainer == droppedInContainerGrid && targetIndex == sourceSlotID) {
                // Neither grid is hit and the side matches the source, and the index is unchanged,
                // so this is a drop onto its own slot and is treated like a cancel.
                RefreshDisplayedItems(_containerSlotStates, _storageItems);
                (sourceWasContainer ? containerSlots : storageSlots).SetSlotSelected(sourceSlotID, true);
            }
            // Dropped in a different slot, dispatch inventory and refresh
            else {
                // Dropped on container grid
                if (droppedInContainerGrid) {
                    // from container to container grid
                    if (sourceWasContainer) {
                        // Container-to-container uses three cases, all written through
                        // LootableController: merge when both slots hold the same definition, swap
                        // when the definitions differ, and move into an empty slot.
                        IReadOnlyItem sourceState = _containerSlotStates[sourceSlotID];
                        var source = new ItemStateStack(sourceState.Item!.Value, sourceState.ContainedItemCount);
                        IReadOnlyItem targetState = _containerSlotStates[targetIndex];
                        if (targetState.Item != null) {
                            var target = new ItemStateStack(targetState.Item!.Value, targetState.ContainedItemCount);
                            if (target.item.Definition == source.item.Definition) {
                                // Merge math, for example with stack size 10, target 7 and source
                                // 5: space is 3, toAdd is 3 and the remainder is 2. toAdd then
                                // becomes 10, so the target is set to 10 and the source slot keeps
                                // 2. If the remainder is 0 the source slot is cleared.
                                var space = ItemDatabase.GetItemSettings(target.item.Definition).StackSize - target.count;
                                var toAdd = Mathf.Min(source.count, space);
                                var remainderCount = source.count - toAdd;
                                toAdd += target.count;
                                if (remainderCount > 0) {
                                    LootableController.SetSlotContentsInLootable(_currentLootable, sourceSlotID,
                                        new ItemStateStack(target.item, remainderCount));
                                }
                                else {
                                    LootableController.ClearSlotContentsInLootable(_currentLootable, sourceSlotID);
                                }

                                LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex,
                                    new ItemStateStack(source.item, toAdd));
                            }
                            else {
                                // Swap: each slot is given the other's stack with its full count.
                                LootableController.SetSlotContentsInLootable(_currentLootable, sourceSlotID, target);
                                LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex, source);
                            }
                        }
                        else {
                            LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex,
                                new ItemStateStack(sourceState.Item!.Value, sourceState.ContainedItemCount));
                            LootableController.ClearSlotContentsInLootable(_currentLootable, sourceSlotID);
                        }
                    }
                    // from storage to container grid
                    else if (_currentLootable.SupportsStorage) {
                        // Items from storage may enter this lootable only if their settings allow
                        // it for the lootable's ID. A refused item redraws the old state and
                        // selects its storage slot, and nothing is written.
                        if (!ItemDatabase.GetItemSettings(_storageItems[sourceSlotID].Item!.Value.Definition).CanDropToContainer(_currentLootable.ID)) {
                            RefreshDisplayedItems(_containerSlotStates, _storageItems);
                            (sourceWasContainer ? containerSlots : storageSlots).SetSlotSelected(sourceSlotID, true);
                            return;
                        }
                        // Storage-to-container uses the same merge, swap and move cases. The
                        // storage side goes through InventoryController and the container side
                        // through LootableController.
                        var source = new ItemStateStack(_storageItems[sourceSlotID].Item!.Value, _storageItems[sourceSlotID].ContainedItemCount);
                        IReadOnlyItem targetState = _containerSlotStates[targetIndex];
                        if (targetState.Item != null) {
                            var target = new ItemStateStack(targetState.Item!.Value, targetState.ContainedItemCount);
                            if (target.item.Definition == source.item.Definition) {
                                // Same merge math as above. A remainder is written back into the
                                // source storage slot, and with no remainder the whole source
                                // count is removed from that slot.
                                var space = ItemDatabase.GetItemSettings(target.item.Definition).StackSize - target.count;
                                var toTake = Mathf.Min(source.count, space);
                                var remainderCount = source.count - toTake;
                                toTake += target.count;
                                if (remainderCount > 0) {
                                    InventoryController.TryPutItemIntoStorageSlot(target.item, remainderCount, sourceSlotID);
                                }
                                else {
                                    InventoryController.RemoveItemFromStorageSlot(sourceSlotID, source.count);
                                }

                                LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex,
                                    new ItemStateStack(source.item, toTake));
                            }
                            else {
                                // Swap: the container's former stack goes into the storage slot
                                // the item was dragged from.
                                InventoryController.TryPutItemIntoStorageSlot(target.item, target.count, sourceSlotID);
                                LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex, source);
                            }
                        }
                        else {
                            LootableController.SetSlotContentsInLootable(_currentLootable, targetIndex,
                                new ItemStateStack(_storageItems[sourceSlotID].Item!.Value, _storageItems[sourceSlotID].ContainedItemCount));
                            InventoryController.RemoveItemFromStorageSlot(sourceSlotID, source.count);
                        }
                    }
                    // The selection is read from _containerSlotStates only after the refresh call,
                    // so it reflects whatever that call leaves in the list.
                    LootableViewController.RefreshLootPopup(_currentLootable);
                    // Normally selects the target and shows the info panel for the item dropped
                    // there. The fallback below selects the source slot instead, using the panel
                    // that matches its side.
                    var droppedState = _containerSlotStates[targetIndex];
                    if (droppedState.Item != null) {
                        InitInfoPanelViews(droppedState.Item!.Value);
                        SetInfoPanelViewsVisible(true);
                        containerSlots.SetSlotSelected(targetIndex, true);
                    }
                    else {
                        // Hopefully this can't happen
                        // But just in case, select the source slot
                        if (sourceWasContainer) {
                            var sourceState = _containerSlotStates[sourceSlotID];
                            InitInfoPanelViews(sourceState.Item!.Value);
                            SetInfoPanelViewsVisible(true);
                            containerSlots.SetSlotSelected(sourceSlotID, true);
                        }
                        else {
                            var sourceState = _storageItems[sourceSlotID];
                            InitInfoPanelViews(sourceState.Item!.Value);
                            SetInfoPanelViewsVisible(true, 1);
                            storageSlots.SetSlotSelected(sourceSlotID, true);
                        }
                    }
                }
                // Dropped on storage grid
                else {
                    // The target is read once for both storage-target cases below.
                    IReadOnlyItem targetState = _storageItems[targetIndex];

                    // from container to storage grid
                    if (sourceWasContainer) {
                        IReadOnlyItem sourceState = _containerSlotStates[sourceSlotID];
                        // Container-to-storage uses the same three cases. The container side is
                        // written through LootableController and the storage side through
                        // InventoryController.
                        var source = new ItemStateStack(sourceState.Item!.Value, sourceState.ContainedItemCount);
                        if (targetState.Item != null) {
                            var target = new ItemStateStack(targetState.Item!.Value, targetState.ContainedItemCount);
                            if (target.item.Definition == source.item.Definition) {
                                // Same merge math. The remainder stays in the container's source
                                // slot, and the storage target is filled up to toAdd.
                                var space = ItemDatabase.GetItemSettings(target.item.Definition).StackSize - target.count;
                                var toAdd = Mathf.Min(source.count, space);
                                var remainderCount = source.count - toAdd;
                                toAdd += target.count;
                                if (remainderCount > 0) {
                                    LootableController.SetSlotContentsInLootable(_currentLootable, sourceSlotID,
                                        new ItemStateStack(target.item, remainderCount));
                                }
                                else {
                                    LootableController.ClearSlotContentsInLootable(_currentLootable, sourceSlotID);
                                }

                                InventoryController.TryPutItemIntoStorageSlot(source.item, toAdd, targetIndex);
                            }
                            else {
                                // In a swap the storage item travels into the container, so its
                                // own CanDropToContainer permission is checked. A refusal cancels
                                // the whole drop before anything is written.
                                var settings = ItemDatabase.GetItemSettings(target.item.Definition);
                                if (!settings.CanDropToContainer(_currentLootable.ID)) {
                                    RefreshDisplayedItems(_containerSlotStates, _storageItems);
                                    (sourceWasContainer ? containerSlots : storageSlots).SetSlotSelected(sourceSlotID, true);
                                    return;
                                }

                                InventoryController.TryPutItemIntoStorageSlot(source.item, source.count, targetIndex);
                                LootableController.SetSlotContentsInLootable(_currentLootable, sourceSlotID, target);
                            }
                        }
                        else {
                            // Moving into an empty storage slot puts the full stack there and
                            // clears the container slot.
                            InventoryController.TryPutItemIntoStorageSlot(source.item, source.count, targetIndex);
                            LootableController.ClearSlotContentsInLootable(_currentLootable, sourceSlotID);
                        }
                    }
                    // from storage to storage grid
                    else {
                        // Storage-to-storage is written entirely through InventoryController,
                        // using the same merge, swap and move cases.
                        var sourceState = _storageItems[sourceSlotID];
                        var source = new ItemStateStack(sourceState.Item!.Value, sourceState.ContainedItemCount);
                        if (targetState.Item != null) {
                            var target = new ItemStateStack(targetState.Item!.Value, targetState.ContainedItemCount);
                            if (target.item.Definition == source.item.Definition) {
                                var space = ItemDatabase.GetItemSettings(target.item.Definition).StackSize - target.count;
                                var toTake = Mathf.Min(source.count, space);
                                var remainderCount = source.count - toTake;
                                toTake += target.count;
                                if (remainderCount > 0) {
                                    // Merge remainder: the leftover count is written back into the
                                    // source storage slot, and the target receives the filled
                                    // stack.
                                    InventoryController.TryPutItemIntoStorageSlot(target.item, remainderCount, sourceSlotID);
                                }
                                else {
                                    InventoryController.RemoveItemFromStorageSlot(sourceSlotID, source.count);
                                }

                                InventoryController.TryPutItemIntoStorageSlot(source.item, toTake, targetIndex);
                            }
                            else {
                                // Swap: each storage slot is set directly to the other's stack.
                                InventoryController.TryPutItemIntoStorageSlot(source.item, source.count, targetIndex);
                                InventoryController.TryPutItemIntoStorageSlot(target.item, target.count, sourceSlotID);
                            }
                        }
                        else {
                            // The item is put into the target slot first, and only then is the
                            // full count removed from the source slot.
                            InventoryController.TryPutItemIntoStorageSlot(source.item, source.count, targetIndex);
                            InventoryController.RemoveItemFromStorageSlot(sourceSlotID, source.count);
                        }
                    }
                    // Whenever the drop lands in the storage grid, the target storage slot is
                    // selected and the item's info is shown in panel 1.
                    LootableViewController.RefreshLootPopup(_currentLootable);
                    storageSlots.SetSlotSelected(targetIndex, true);
                    var droppedState = _storageItems[targetIndex];
                    InitInfoPanelViews(droppedState.Item!.Value);
                    SetInfoPanelViewsVisible(true, 1);
                }
            }
        }

        /// <summary>
        /// Used for mouse clicks and for graph node selection. It moves focus to the clicked grid's
        /// graph, makes this slot the only selected one, remembers its index, then shows the info
        /// panel and action buttons for the item in the slot.
        /// </summary>
        private void OnSlotPointerDown(ItemsGridView gridView, int index) {
            _currentNavigationGraph = gridView == containerSlots ? _containerNavigationGraph : _storageNavigationGraph;
            // Keeps the graph's focused node in step with a mouse click, so later keyboard or
            // gamepad input continues from the clicked slot.
            _currentNavigationGraph.ForceSelectNode(index, false);
            OnLootableItemDeselected?.Invoke();
            DeselectAllSlots();
            var isContainer = containerSlots == gridView;
            if (isContainer) {
                containerSlots.SetSlotSelected(index, true);
            }
            else {
                storageSlots.SetSlotSelected(index, true);
            }
            _latestSelectedSlotIndex = index;
            // An empty slot stays selected but hides all three action buttons and shows no info
            // panel.
            var item = isContainer ? _containerSlotStates[index].Item : _storageItems[index].Item;
            if (item == null) {
                dropButton.gameObject.SetActive(false);
                consumeButton.gameObject.SetActive(false);
                moveButton.gameObject.SetActive(false);
                return;
            }

            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            Item itemVal = item.Value;
            var settings = ItemDatabase.GetItemSettings(itemVal.Definition);
            // Drop and consume are offered only for storage items. Drop also requires
            // DroppingBlocked to be false, and consume requires the item to be Consumable.
            dropButton.gameObject.SetActive(!settings.DroppingBlocked && !isContainer);
            consumeButton.gameObject.SetActive(settings.Consumable && !isContainer);
            // Moving out of the container is always offered. Moving from storage is offered only
            // if the item may enter this lootable.
            moveButton.gameObject.SetActive(isContainer || settings.CanDropToContainer(_currentLootable.ID));
            InitInfoPanelViews(itemVal);
            SetInfoPanelViewsVisible(true, isContainer ? 0 : 1);
            // Selection reports a single unit of the item's definition, whatever the slot's actual
            // count.
            OnLootableItemSelected?.Invoke(new ItemStack {
                item = itemVal.Definition,
                count = 1
            });
        }

        /// <summary>
        /// Sends a whole stack to the other side. If the add succeeds, the source slot is cleared
        /// or emptied. If it fails, the source slot is rewritten with the remainder the add
        /// reported, which is the part that did not fit.
        /// </summary>
        private void OnSlotDoubleClick(ItemsGridView view, int slotID) {
            if (containerSlots == view) {
                IReadOnlyItem slot = _containerSlotStates[slotID];
                if (slot.Item == null) {
                    return; // Clicked an empty slot
                }

                // A failed add out of the container keeps only the remainder in the lootable slot.
                if (InventoryController.TryAddItemsToStorage(slot.Item.Value, out var remainder, slot.ContainedItemCount)) {
                    LootableController.ClearSlotContentsInLootable(_currentLootable, slotID);
                }
                else {
                    LootableController.SetSlotContentsInLootable(_currentLootable, slotID,
                        new ItemStateStack(slot.Item.Value, remainder));
                }
            }
            else {
                IReadOnlyItem slot = _storageItems[slotID];
                if (slot.Item == null) {
                    return; // Clicked an empty slot
                }

                // In the other direction the lootable is filled first. On success the full stack
                // count is removed from the storage slot, and on failure the slot is set to the
                // remainder.
                if (LootableController.TryAddItemsToLootable(_currentLootable, slot.Item.Value, out var remainder, slot.ContainedItemCount)) {
                    InventoryController.RemoveItemFromStorageSlot(slotID, slot.ContainedItemCount);
                }
                else {
                    InventoryController.TryPutItemIntoStorageSlot(slot.Item.Value, remainder, slotID);
                }
            }

            // Runs after either direction, including a partial transfer, so both grids are redrawn
            // from the updated state.
            LootableViewController.RefreshLootPopup(_currentLootable);
        }

        /// <summary>
        /// Runs from the drop button and from a completed drop hold. The drop itself happens in the
        /// callback given to Open, keyed by the last selected storage slot index.
        /// </summary>
        private void DropCurrentlySelectedItem() {
            SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
            // The index is looked up in the storage list, which matches the drop button only being
            // shown for storage slots.
            var slotUnder = _storageItems[_latestSelectedSlotIndex];
            if (slotUnder.Item == null)
                return; // theoretically impossible, you can't drag out nothing
            // The popup is redrawn from its stored lists, and afterwards the hold glyph and
            // coroutine are reset.
            _dropItemFromSlotCallback?.Invoke(_latestSelectedSlotIndex);
            RefreshDisplayedItems(_containerSlotStates, _storageItems);
            DeselectAllSlots();
            dropGlyph.SetHoldFillAmount(0f);
            CoroutineUtility.StopRoutine(_holdAndDropRoutine);
            SetInfoPanelViewsVisible(false);
            // With keyboard and mouse, the same slot index is reselected so the buttons and info
            // panel update for whatever now sits there. With other input the selection stays
            // cleared.
            if (Input.CurrentInputState == Input.InputState.KeyboardMouse)
                OnSlotPointerDown(storageSlots, _latestSelectedSlotIndex);
        }

        /// <summary>
        /// Works only while the storage graph is current. The slot is read from
        /// InventoryController.MainStorageSlotStates and not from _storageItems, and non-consumable
        /// items are ignored.
        /// </summary>
        private void ConsumeCurrentlySelectedItem() {
            if (_currentNavigationGraph != _storageNavigationGraph)
                return;

            IReadOnlyItem slotUnder = InventoryController.MainStorageSlotStates[_latestSelectedSlotIndex];
            if (slotUnder.Item == null)
                return; // theoretically impossible, you can't consume nothing

            if (!ItemDatabase.GetItemSettings(slotUnder.Item!.Value.Definition).Consumable)
                return;
            SoundController.PlayOneTimeSound2D(SoundDatabase.ConsumeItemSettings);
            // The consume callback given to Open does the actual consumption. The steps that
            // follow mirror DropCurrentlySelectedItem.
            _consumeItemFromSlotCallback?.Invoke(_latestSelectedSlotIndex);
            RefreshDisplayedItems(_containerSlotStates, _storageItems);
            DeselectAllSlots();
            SetInfoPanelViewsVisible(false);
            if (Input.CurrentInputState == Input.InputState.KeyboardMouse)
                OnSlotPointerDown(storageSlots, _latestSelectedSlotIndex);
        }

        /// <summary>
        /// The move button takes the same path as a double-click on the last selected slot. The
        /// grid is chosen from the currently focused graph.
        /// </summary>
        private void MoveCurrentlySelectedItem() {
            var gridView = _currentNavigationGraph == _containerNavigationGraph ? containerSlots : storageSlots;
            OnSlotDoubleClick(gridView, _latestSelectedSlotIndex);
        }

        /// <summary>
        /// Every panel is given the same item. SetInfoPanelViewsVisible then decides which single
        /// panel is shown.
        /// </summary>
        private void InitInfoPanelViews(Item item) {
            foreach (ItemInfoPanelView itemInfoPanelView in itemInfoPanelViews) {
                itemInfoPanelView.Init(item);
            }
        }

        /// <summary>
        /// At most one panel is shown: the one whose list position equals activePanel. If visible
        /// is false, or activePanel is outside the list, every panel is hidden.
        /// </summary>
        private void SetInfoPanelViewsVisible(bool visible, int activePanel = 0) {
            var i = 0;
            foreach (ItemInfoPanelView itemInfoPanelView in itemInfoPanelViews) {
                itemInfoPanelView.SetVisible(visible && i == activePanel);
                i++;
            }
        }
    }
}
