/*
 * Displays a grid of item slots and passes each slot's pointer events on to the owner. The slot
 * views are assigned in the inspector. Init gives every view its list index as its slot ID and
 * routes its events back into this grid. Each handler then calls the owner's callback with the
 * grid itself and the slot ID, so one handler can serve several grids. RefreshSlots maps an item
 * list onto the slots by index, and the other setters address a single slot by ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Items
{
	public class ItemsGridView : MonoBehaviour
	{
		[SerializeField]
		private List<ItemStorageView> itemStorageViews = default;

		private Action<ItemsGridView, int> _onBeginDrag;
		private Action<ItemsGridView, int> _onDrag;
		private Action<ItemsGridView, int> _onEndDrag;
		private Action<ItemsGridView, int> _onPointerDown;
		private Action<ItemsGridView, int> _onDoubleClick;
		

		/// <summary>
		/// Every callback is optional. Must run before any interaction, because slot IDs are
		/// assigned here.
		/// </summary>
		public void Init(Action<ItemsGridView, int> onBeginDrag = null, Action<ItemsGridView, int> onDrag = null, Action<ItemsGridView, int> onEndDrag = null,
			Action<ItemsGridView, int> onPointerDown = null, Action<ItemsGridView, int> onDoubleClick = null)
		{
			_onBeginDrag = onBeginDrag;
			_onDrag = onDrag;
			_onEndDrag = onEndDrag;
			_onPointerDown = onPointerDown;
			_onDoubleClick = onDoubleClick;

			for (int i = 0; i < itemStorageViews.Count; i++)
			{
				// The index i becomes the slot's ID, reported in callbacks and by
				// IsItemOverAnySlot.
				itemStorageViews[i].Init(i, OnItemBeginDrag, OnItemDrag, OnItemEndDrag, OnItemPointerDown, OnItemDoubleClick);
			}
		}
		/// <summary>
		/// Maps item i to slot i. Slots past the end of the list, and entries whose Item is null,
		/// are cleared. With 6 slots and 4 items, slots 4 and 5 are cleared. The perks test runs
		/// only for slots that hold an item.
		/// </summary>
		public void RefreshSlots(IReadOnlyList<IReadOnlyItem> itemList, Func<ItemDefinition, bool> doesItemHavePerks)
		{
			for (int i = 0; i < itemStorageViews.Count; i++)
			{
				if (i < itemList.Count)
				{
					if (itemList[i].Item != null)
					{
						SetSlotItem(i, itemList[i], doesItemHavePerks(itemList[i].Item.Value.Definition));
					}
					else
					{
						ClearSlot(i);
					}
				}
				else
				{
					ClearSlot(i);
				}
			}
		}



		public void SetSlotItem(int slotID, Item? itemData, int count, bool showPerks)
		{
			itemStorageViews[slotID].SetContent(itemData, count, showPerks);
		}

		/// <summary>
		/// Unpacks the item and its count and forwards them to the overload above.
		/// </summary>
		public void SetSlotItem(int slotID, IReadOnlyItem itemData, bool showPerks)
		{
			SetSlotItem(slotID, itemData.Item, itemData.ContainedItemCount, showPerks);
		}

		public void ClearSlot(int slotID)
		{
			itemStorageViews[slotID].Clear();
		}

		public void SetSlotSelected(int slotID, bool selected)
		{
			itemStorageViews[slotID].SetSelected(selected);
		}

		public void SetSlotLabel(int slotID, string label)
		{
			itemStorageViews[slotID].SetLabel(label);
		}
		

		public void SetSlotBackground(int slotID, Sprite filledEquipmentSlotSprite, Sprite emptyEquipmentSlotSprite, Sprite itemSilhouette)
		{
			itemStorageViews[slotID].SetSlotBackground(filledEquipmentSlotSprite, emptyEquipmentSlotSprite, itemSilhouette);
		}

		public void DeselectAllSlots()
		{
			foreach (ItemStorageView itemStorageView in itemStorageViews)
			{
				itemStorageView.SetSelected(false);
			}
		}

		/// <summary>
		/// Tests the dragged RectTransform's position against each slot's MainRectTransform. The
		/// first slot containing it wins. Otherwise slotID is -1.
		/// </summary>
		public bool IsItemOverAnySlot(RectTransform item, out int slotID)
		{
			foreach (ItemStorageView itemStorageView in itemStorageViews)
			{
				if (RectTransformUtility.RectangleContainsScreenPoint(itemStorageView.MainRectTransform, item.position))
				{
					slotID = itemStorageView.ID;
					return true;
				}
			}

			slotID = -1;
			return false;
		}

		private void OnItemBeginDrag(int slotID)
		{
			// Uses the null-conditional call so slots still work when the owner passed no callback
			// for this event.
			_onBeginDrag?.Invoke(this, slotID);
		}

		private void OnItemDrag(int slotID)
		{
			_onDrag?.Invoke(this, slotID);
		}

		private void OnItemEndDrag(int slotID)
		{
			_onEndDrag?.Invoke(this, slotID);
		}

		private void OnItemPointerDown(int slotID)
		{
			_onPointerDown?.Invoke(this, slotID);
		}

		private void OnItemDoubleClick(int slotID)
		{
			_onDoubleClick?.Invoke(this, slotID);
		}
	}
}
