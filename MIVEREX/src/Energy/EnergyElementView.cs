/*
 * Shows one energy unit as a left and a right half, each an Image that swaps between filled and
 * empty sprites from the settings. Init shows only the left half, AddHalf reveals one more empty
 * half, and Regain fills the left half first and then the right. ResetView hides both halves and
 * empties them again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Energy
{
    public class EnergyElementView : MonoBehaviour
    {
        [SerializeField] private Image leftEnergyIconImg = null;
        [SerializeField] private Image rightEnergyIconImg = null;

        private Sprite rightEnergyIcon;
        private Sprite leftEnergyIcon;

        private Sprite emptyRightEnergyIcon;
        private Sprite emptyLeftEnergyIcon;
        /// <summary>
        /// 0 when nothing is filled, 0.5 after the left half, 1 after both.
        /// </summary>
        private float regainedValue;

        public void Init(EnergyBaseSettings.EnergySettings settings)
        {
            rightEnergyIcon = settings.RightEnergyIcon;
            leftEnergyIcon = settings.LeftEnergyIcon;
            emptyRightEnergyIcon = settings.EmptyRightEnergyIcon;
            emptyLeftEnergyIcon = settings.EmptyLeftEnergyIcon;

            leftEnergyIconImg.enabled = true;
            rightEnergyIconImg.enabled = false;

            regainedValue = 0;
        }

        public void Regain()
        {
            // The first call fills the left half, and every later call fills the right half, even
            // if it is already full.
            if(regainedValue < 0.5f)
            {
                leftEnergyIconImg.sprite = leftEnergyIcon;
                regainedValue = 0.5f;
            }
            else
            {
                rightEnergyIconImg.sprite = rightEnergyIcon;
                regainedValue = 1;
            }
        }

        public void AddHalf()
        {
            // Reveals the left half first and the right half only once the left is visible; with
            // both halves visible it does nothing.
            if (!leftEnergyIconImg.enabled)
            {
                leftEnergyIconImg.sprite = emptyLeftEnergyIcon;
                leftEnergyIconImg.enabled = true;
                
            }
            else if(!rightEnergyIconImg.enabled)
            {
                rightEnergyIconImg.sprite = emptyRightEnergyIcon;
                rightEnergyIconImg.enabled = true;
            }
        }

        /// <summary>
        /// Restoring the empty sprites means a later AddHalf shows the halves as empty.
        /// </summary>
        public void ResetView()
        {
            rightEnergyIconImg.enabled = false;
            leftEnergyIconImg.enabled = false;
            leftEnergyIconImg.sprite = emptyLeftEnergyIcon;
            rightEnergyIconImg.sprite = emptyRightEnergyIcon;
            regainedValue = 0;
        }
    }

}
