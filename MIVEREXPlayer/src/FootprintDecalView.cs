/*
 * Fades a URP decal out and then destroys its GameObject. Init sets the projector's fadeFactor
 * back to full baseOpacity. Fade starts a coroutine that first waits, then lowers the fadeFactor
 * linearly toward zero over fadeTime seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MIVEREX.Player
{
    using Time = UnityEngine.Time;
    public class FootprintDecalView : MonoBehaviour
    {
        [SerializeField] private DecalProjector decalProjector;
        [SerializeField] private float baseOpacity;
        
        public void Init()
        {
            SetOpacity(1f);
        }

        public void Fade(float waitTime, float fadeTime)
        {
            StartCoroutine(FadeRoutine(waitTime, fadeTime));
        }

        private IEnumerator FadeRoutine(float waitTime, float fadeTime)
        {
            yield return new WaitForSeconds(waitTime);

            float t = fadeTime;
            while (t > 0)
            {
                // t/fadeTime falls from 1 toward 0 as frames pass; a fadeTime of 0 skips the loop,
                // so the decal drops straight to 0 and is destroyed.
                SetOpacity(t / fadeTime);
                t -= Time.deltaTime;
                yield return null;
            }
            
            SetOpacity(0);
            Destroy(gameObject);
        }

        private void SetOpacity(float opacityPercent)
        {
            decalProjector.fadeFactor = baseOpacity * opacityPercent;
        }
    }
}
