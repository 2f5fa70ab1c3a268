using MIVEREX.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Lootables
{
	/// <summary>
	/// Responsible for handling the UI of the single lootable slot.
	/// </summary>
	public class LootablePopupSlotView : MonoBehaviour
	{
		[SerializeField] private Image itemIcon;
		[SerializeField] private TMP_Text countLabel;

		/// <summary>
		/// Count arrives preformatted, so the caller decides how an empty or single stack is shown.
		/// </summary>
		public void Init(Sprite icon, string count)
		{
			itemIcon.sprite = icon;
			countLabel.SetText(count);
		}
	}
}
