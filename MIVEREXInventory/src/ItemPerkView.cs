/*
 * Shows a perk's description in a panel that can be toggled: Init sets the text and SetVisible
 * switches the panel's root object.
 */
using MIVEREX.Perks;
using TMPro;
using UnityEngine;

namespace MIVEREX.Inventory
{
    public class ItemPerkView : MonoBehaviour
    {
        [SerializeField] private GameObject mainGameObject;
        [SerializeField] private TMP_Text descriptionText;

        public void Init(PerkDefinition perkDefinition)
        {
            descriptionText.SetText(perkDefinition.FindDescription());
        }

        public void SetVisible(bool visible)
        {
            mainGameObject.SetActive(visible);
        }
    }
}
