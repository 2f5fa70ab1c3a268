/*
 * Shows one required item in the popup with its icon and a counter text such as 3/5, and switches
 * the counter's font material between completed and uncompleted. The hover trigger is set up only
 * when one is assigned.
 */
using MIVEREX.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.DeliveryPoints
{
	public class DeliveryPointRequiredItemView : MonoBehaviour
	{
		[SerializeField] private Image mainIcon;
		[SerializeField] private TMP_Text counterText;
		[SerializeField] private ItemInfoHoverTrigger infoHoverTrigger;
		

		public void Init(ItemDefinition itemDefinition, Sprite mainIcon, string counterText)
		{
			this.mainIcon.   sprite = mainIcon;
			this.counterText.SetText(counterText);

			if(infoHoverTrigger != null)
				infoHoverTrigger.Init(transform as RectTransform, itemDefinition);
		}
		
		public void SetCompletedState(bool completed, Material completedColor, Material uncompletedColor)
		{
			counterText.fontMaterial = completed ? completedColor : uncompletedColor;
		}
	}
}
