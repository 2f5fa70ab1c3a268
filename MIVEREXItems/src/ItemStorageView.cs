/*
 * Displays one slot for an owner that initialises it with an id and callbacks. The slot does not
 * hold the item itself; it only shows what SetContent passes in and reports pointer input by id,
 * so the owner maps slot to data. The background sprite swaps between filled and empty according
 * to whether content is set. Double clicks use unscaled time, so they still register while the
 * game's time scale is 0.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    /// <summary>
    /// One item slot: icon, count, perk marker and selection, and the pointer events of the slot
    /// reported with its id. A second press within the double-click interval is a double click.
    /// </summary>
    public class ItemStorageView : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform mainRectTransform;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image silhouetteImage;
        [SerializeField] private Image iconImage;
        [SerializeField] private TMP_Text countText;
        [SerializeField] private TMP_Text labelText;
        [SerializeField] private GameObject perkIndicator;
        [SerializeField] private GameObject selectedIndicator;
        [SerializeField] private float doubleClickInterval = 0.3f;

        private int _id;
        private Action<int> _onBeginDrag;
        private Action<int> _onDrag;
        private Action<int> _onEndDrag;
        private Action<int> _onPointerDown;
        private Action<int> _onDoubleClick;
        private bool _hasItem;
        private Sprite _filledSprite;
        private Sprite _emptySprite;
        /// <summary>
        /// Negative infinity means the first press can never count as the second half of a double
        /// click.
        /// </summary>
        private float _lastPointerDownTime = float.NegativeInfinity;

        public RectTransform MainRectTransform => mainRectTransform;
        public int ID => _id;

        /// <summary>
        /// Must be called before input arrives so events carry the right id; a null callback is
        /// simply skipped at invoke time.
        /// </summary>
        public void Init(int id, Action<int> onBeginDrag, Action<int> onDrag, Action<int> onEndDrag, Action<int> onPointerDown, Action<int> onDoubleClick)
        {
            _id = id;
            _onBeginDrag = onBeginDrag;
            _onDrag = onDrag;
            _onEndDrag = onEndDrag;
            _onPointerDown = onPointerDown;
            _onDoubleClick = onDoubleClick;
        }

        public void SetContent(Item? item, int count, bool showPerks)
        {
            // A null item clears the slot whatever count is passed.
            if (!item.HasValue)
            {
                Clear();
                return;
            }

            _hasItem = true;
            iconImage.sprite = ItemDatabase.GetItemSettings(item.Value.Definition).Icon;
            iconImage.enabled = true;
            // The count shows only above 1: 1 leaves it blank, and 5 shows "5".
            countText.SetText(count > 1 ? count.ToString() : string.Empty);
            perkIndicator.SetActive(showPerks);
            RefreshBackground();
        }

        public void Clear()
        {
            _hasItem = false;
            iconImage.sprite = null;
            iconImage.enabled = false;
            countText.SetText(string.Empty);
            perkIndicator.SetActive(false);
            RefreshBackground();
        }

        public void SetSelected(bool selected)
        {
            selectedIndicator.SetActive(selected);
        }

        public void SetLabel(string label)
        {
            labelText.SetText(label);
        }

        /// <summary>
        /// The silhouette shows what belongs in an empty slot; null hides it.
        /// </summary>
        public void SetSlotBackground(Sprite filled, Sprite empty, Sprite silhouette)
        {
            _filledSprite = filled;
            _emptySprite = empty;
            silhouetteImage.sprite = silhouette;
            silhouetteImage.enabled = silhouette != null;
            RefreshBackground();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // The press callback fires on every press, including the second press of a double
            // click, before the double-click callback.
            _onPointerDown?.Invoke(_id);

            float now = UnityEngine.Time.unscaledTime;
            // With a 0.3 interval, presses at 1.0 and 1.25 make a double click, while presses at
            // 1.0 and 1.35 do not.
            if (now - _lastPointerDownTime <= doubleClickInterval)
            {
                // Resetting the timer makes a triple click count as one double click plus a new
                // first press, not two double clicks.
                _lastPointerDownTime = float.NegativeInfinity;
                _onDoubleClick?.Invoke(_id);
                return;
            }

            _lastPointerDownTime = now;
        }

        public void OnBeginDrag(PointerEventData eventData) => _onBeginDrag?.Invoke(_id);
        public void OnDrag(PointerEventData eventData) => _onDrag?.Invoke(_id);
        public void OnEndDrag(PointerEventData eventData) => _onEndDrag?.Invoke(_id);

        private void RefreshBackground()
        {
            // If neither sprite was ever set, the background keeps whatever sprite the prefab gave
            // it.
            if (_filledSprite != null || _emptySprite != null)
            {
                backgroundImage.sprite = _hasItem ? _filledSprite : _emptySprite;
            }
        }
    }
}
