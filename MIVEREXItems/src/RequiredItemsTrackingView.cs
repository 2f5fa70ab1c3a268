/*
 * Fills a fixed pool of icon and count rows from the list given to SetContent and switches off the
 * rows past the end of that list. Show and Hide only toggle the root object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Items
{
    /// <summary>
    /// HUD list of the items still needed: one row an item with its icon and collected/required
    /// count, in the fulfilled material once enough are collected.
    /// </summary>
    public class RequiredItemsTrackingView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private List<Image> itemIcons = new();
        [SerializeField] private List<TMP_Text> itemCountTexts = new();

        public void Show()
        {
            mainGameObject.SetActive(true);
        }

        public void Hide()
        {
            mainGameObject.SetActive(false);
        }

        public void SetContent(string title, IReadOnlyList<RequiredItemData> items)
        {
            titleText.SetText(title);

            // Rows run to the shorter of the two serialized lists. Items beyond the row count are
            // never shown, and rows beyond the item count are hidden.
            for (int i = 0; i < itemIcons.Count && i < itemCountTexts.Count; i++)
            {
                bool hasRow = i < items.Count;
                itemIcons[i].gameObject.SetActive(hasRow);
                itemCountTexts[i].gameObject.SetActive(hasRow);
                if (!hasRow)
                {
                    continue;
                }

                RequiredItemData item = items[i];
                // The icon comes from the item's settings in ItemDatabase, looked up each time
                // content is set.
                itemIcons[i].sprite = ItemDatabase.GetItemSettings(item.ItemDef).Icon;
                itemCountTexts[i].SetText($"{item.CollectedCount}/{item.RequiredCount}");
                // A row counts as fulfilled once collected reaches required: 3/3 and 4/3 use the
                // fulfilment material, while 2/3 keeps the basic one.
                itemCountTexts[i].fontSharedMaterial = item.CollectedCount >= item.RequiredCount
                    ? ItemsController.Settings.DeliveryPointTrackerFulfillmentMaterial
                    : ItemsController.Settings.DeliveryPointTrackerBasicMaterial;
            }
        }
    }
}
