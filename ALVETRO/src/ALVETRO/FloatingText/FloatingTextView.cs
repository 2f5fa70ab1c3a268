/*
 * Spawns pooled text labels on a canvas and animates each with its own coroutine. ShowText takes a
 * label from the pool, nudges it away from the screen edges and starts Animation. Animation waits,
 * rises and fades, then returns the label and drops its bookkeeping. activeTexts and
 * activeAnimations track running labels, so HideAllTexts can stop and return them all at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ALVETRO.FloatingText
{
    public class FloatingTextView : MonoBehaviour
    {
        [SerializeField] private FloatingText prefab;
        [SerializeField] private FloatingTextPool floatingTextPool;
        
        [SerializeField] private Vector3 offset;
        [SerializeField] private float animationTimeInSeconds;
        [SerializeField] private float padding;
        [SerializeField] private RectTransform canvasScalerTransform;

        private RectTransform rectTransform;
        
        private readonly List<FloatingText> activeTexts = new List<FloatingText>(8);
        private readonly Dictionary<int, Coroutine> activeAnimations = new Dictionary<int, Coroutine>(8);

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Replaces any serialized pool with a fresh one whose items are parented to this
            // transform.
            floatingTextPool = new FloatingTextPool();
            floatingTextPool.Init(prefab, transform);
        }

        public void ShowText(string text, float textSize, Vector3 position, float delayTime = 1f)
        {
            FloatingText floatingText = floatingTextPool.GetItemFromPool();
            floatingText.gameObject.SetActive(true);
            floatingText.SetText(text);
            floatingText.SetTextSize(textSize);
            activeTexts.Add(floatingText);

            // Edge limits in scaled canvas units. With width 1000, label width 100, padding 20 and
            // scale 1, maxWidth is 930 and minWidth is 50; an x of 950 shifts once by padding, to
            // 930.
            float maxWidth = (rectTransform.sizeDelta.x - floatingText.GetWidth()/2f - padding) * canvasScalerTransform.localScale.x;
            float minWidth = floatingText.GetWidth() * canvasScalerTransform.localScale.x / 2f;
            if (position.x > maxWidth)
            {
                position.x -= padding * canvasScalerTransform.localScale.x;
            }
            else if (position.x < minWidth)
            {
                position.x += padding * canvasScalerTransform.localScale.x;
            }

            // The random id keys the coroutine so Animation can remove its own entry when it
            // finishes.
            int id = Random.Range(int.MinValue, int.MaxValue);
            activeAnimations.Add(id, StartCoroutine(Animation(id, animationTimeInSeconds, floatingText, position, delayTime)));
        }

        public void HideAllTexts()
        {
            // Stopped coroutines never reach their cleanup, so this method returns the labels and
            // clears both collections itself; enumerating the dictionary here is allowed because
            // stopping does not modify it.
            foreach (KeyValuePair<int, Coroutine> animation in activeAnimations)
            {
                StopCoroutine(animation.Value);
            }
            for (int i = 0; i < activeTexts.Count; i++)
            {
                floatingTextPool.ReturnItemToPool(activeTexts[i]);
            }
            activeAnimations.Clear();
            activeTexts.Clear();
        }

        private IEnumerator Animation(int id, float animationTimeInSeconds, FloatingText text, Vector3 position, float delayTime)
        {
            float progress = 0f;
            Vector3 scaledOffset = offset;
            scaledOffset.y *= canvasScalerTransform.localScale.y;
            // The label starts one scaled offset from position and ends three offsets away, with
            // only the y offset scaled by the canvas.
            Vector3 to = position + 3f * scaledOffset;
            Vector3 from = position + scaledOffset;
            text.transform.position = from;
            text.SetAlpha(1f);

            float delay = 0f;
            while (delay < delayTime)
            {
                delay += Time.deltaTime;
                yield return null;
            }
            
            float alpha = 1f;
            // Position and alpha both advance by deltaTime over the duration, so alpha reaches
            // about zero as the label arrives; Vector3.Lerp clamps any progress past 1.
            while (progress < 1f)
            {
                progress += Time.deltaTime / animationTimeInSeconds;
                text.transform.position = Vector3.Lerp(from, to, progress);
                alpha -= Time.deltaTime / animationTimeInSeconds;
                text.SetAlpha(alpha);
                yield return null;
            }
            
            activeTexts.Remove(text);
            floatingTextPool.ReturnItemToPool(text);
            activeAnimations.Remove(id);
        }
    }
}
