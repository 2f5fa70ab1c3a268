/*
 * Shows an icon for a rate by picking the sprite of a matching tier from the given settings. Init
 * must run first, and a rate of zero hides the icon.
 */
using MIVEREX.GeneralNeeds;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace MIVEREX.Needs
{
    public class ModifierIndicatorView : MonoBehaviour
    {
        [SerializeField] private Image img;

        private ModifierTierSettings settings;

        public void Init(ModifierTierSettings settings)
        {
            this.settings = settings;
        }
        
        public void DisplayIndicator(float modifierRate)
        {
            img.enabled = modifierRate != 0;
            if (modifierRate == 0)
            {
                return;
            }

            // Without a break, the last matching tier wins; if none matches, the previous sprite
            // stays.
            foreach (var tier in settings.EnergyFallingTiers)
            {
                if (modifierRate >= tier.lowerBound && modifierRate < tier.upperBound)
                {
                    img.sprite = tier.tierIndicatorSprite;
                }
            }
        }
    }
}
