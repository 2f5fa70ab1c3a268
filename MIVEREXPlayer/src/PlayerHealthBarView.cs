/*
 * Draws the health bar from values pushed in every frame. RefreshView stores current and max
 * health, sets the fill and colour, and animates a fall indicator that blinks faster for each
 * empty need. SetPotentialAmount previews a gain or loss against the stored amounts, so it must
 * run after RefreshView in the same frame, because RefreshView resets both potential indicators to
 * the current fill. OnHitBlink restarts a coroutine that flashes a blink overlay and then shrinks
 * a fallback bar from the old fill down to the current one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Player
{
    using Time = UnityEngine.Time;
    public class PlayerHealthBarView : MonoBehaviour
    {
        [SerializeField] private Image healthBar;
        [SerializeField] private Image healthBarBlink;
        [SerializeField] private Image fallIndicator;
        [SerializeField] private Image fallbackIndicator;
        [SerializeField] private Image potentialPositiveIndicator;
        [SerializeField] private Image potentialNegativeIndicator;

        [SerializeField] private Color criticalColor;
        [SerializeField] private float blinkTime;
        [SerializeField] private float blinkWaitTime;
        [SerializeField] private float blinkFallbackTime;
        [SerializeField] private AnimationCurve blinkAnimationCurve;
        [SerializeField] private float fallIndicatorRegularBlinkSpeed;
        [SerializeField] private AnimationCurve fallIndicatorBlinkAnimationCurve;

        /// <summary>
        /// Last values given to RefreshView; SetPotentialAmount measures previews against them.
        /// </summary>
        private float _currentAmount;
        private float _maxAmount;
        
        private Coroutine _animateBlinkRoutine;
        /// <summary>
        /// Blink speed eases toward its target over frames. Progress stays within [0, 1) and is the
        /// input to the fall indicator's alpha curve.
        /// </summary>
        private float _currentFallIndicatorBlinkSpeed;
        private float _currentFallIndicatorBlinkProgress;

        public void RefreshView(float currentAmount, float maxAmount, float criticalThresholdPercent = 0.0f, int emptyNeedsCount = 0)
        {
            _currentAmount = currentAmount;
            _maxAmount = maxAmount;
            // maxAmount must be above zero for the fill to be a valid 0 to 1 ratio.
            healthBar.fillAmount = currentAmount / maxAmount;
            potentialPositiveIndicator.fillAmount = healthBar.fillAmount;
            potentialNegativeIndicator.fillAmount = healthBar.fillAmount;
            
            // The bar stays white only when the ratio is strictly above the threshold. With the
            // default threshold of 0, only an empty bar turns critical.
            healthBar.color = _currentAmount / _maxAmount > criticalThresholdPercent ? Color.white : criticalColor;

            bool enableFallIndicator = emptyNeedsCount > 0;
            
            // When no need is empty, blink speed and progress are left as they were, so the next
            // activation resumes from those values.
            fallIndicator.enabled = enableFallIndicator;
            //Fall indicator enabled if at least 1 need is empty
            if (enableFallIndicator)
            {
                //set alpha in based on curve
                float newAlpha = fallIndicatorBlinkAnimationCurve.Evaluate(_currentFallIndicatorBlinkProgress);
                Color color = fallIndicator.color;
                color.a = newAlpha;
                fallIndicator.color = color;
                
                //get blink speed based on how many needs are empty
                float targetBlinkSpeed = fallIndicatorRegularBlinkSpeed * Mathf.Pow(2, emptyNeedsCount - 1);
                
                // The target is the regular speed times 2^(empty - 1): one empty need gives 1x,
                // two give 2x and three give 4x. Lerp with deltaTime as the factor closes only
                // part of the gap each frame, so the speed ramps instead of jumping.
                _currentFallIndicatorBlinkSpeed = Mathf.Lerp(_currentFallIndicatorBlinkSpeed, targetBlinkSpeed, Time.deltaTime);
                _currentFallIndicatorBlinkProgress += (_currentFallIndicatorBlinkSpeed * Time.deltaTime);
                // Wrapping keeps progress in one curve loop, so speed is measured in loops per
                // second.
                _currentFallIndicatorBlinkProgress %= 1.0f;
            }
        }

        public void SetPotentialAmount(float potentialAmount)
        {
            // A preview equal to the current amount changes nothing and leaves the fills
            // RefreshView set.
            if (Mathf.Abs(potentialAmount - _currentAmount) < float.Epsilon)
            {
                return;
            }

            // For a loss, the main bar and positive indicator drop to the preview while the
            // negative indicator keeps the old fill. For example, 80/100 previewing 60 gives a bar
            // of 0.6 against a negative fill of 0.8.
            if (potentialAmount < _currentAmount)
            {
                healthBar.fillAmount = potentialAmount / _maxAmount;
                potentialPositiveIndicator.fillAmount = healthBar.fillAmount;
            }
            else
            {
                // For a gain, only the positive indicator grows. For example, 60/100 previewing 75
                // gives 0.75 over a bar of 0.6.
                potentialPositiveIndicator.fillAmount = potentialAmount / _maxAmount;
            }
        }

        public void OnHitBlink()
        {
            // Stops any running blink first, so two coroutines never write to the same images.
            if (_animateBlinkRoutine != null)
                StopCoroutine(_animateBlinkRoutine);

            _animateBlinkRoutine = StartCoroutine(AnimateBlinkRoutine());
        }

        private IEnumerator AnimateBlinkRoutine()
        {
            healthBarBlink.enabled = true;
            // Both overlays start at the fill at the moment of the hit. The fallback keeps that
            // value through the blink and the wait.
            healthBarBlink.fillAmount = healthBar.fillAmount;
            fallbackIndicator.fillAmount = healthBar.fillAmount;

            float time = 0;

            while (time < blinkTime)
            {
                float progress = time / blinkTime;
                float alpha = blinkAnimationCurve.Evaluate(progress);

                // Tints from the bar's current colour toward criticalColor by the curve value at
                // this point in time.
                healthBarBlink.color = Color.Lerp(healthBar.color, criticalColor, alpha);

                time += Time.deltaTime;
                yield return null;
            }

            healthBarBlink.enabled = false;

            yield return new WaitForSeconds(blinkWaitTime);

            time = 0;
            // The shrink starts from the fill captured at the hit.
            var startFillAmount = fallbackIndicator.fillAmount;

            while (time < blinkFallbackTime)
            {
                float progress = time / blinkFallbackTime;

                // Lerps toward the live bar fill, so healing or damage during the shrink moves its
                // end point.
                fallbackIndicator.fillAmount = Mathf.Lerp(startFillAmount, healthBar.fillAmount, progress);

                time += Time.deltaTime;
                yield return null;
            }

            // The loop stops before progress reaches 1, so the fallback is then hidden by setting
            // its fill to 0 rather than by disabling it.
            fallbackIndicator.fillAmount = 0;
        }
    }
}
