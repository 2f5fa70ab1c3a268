/*
 * Shows the stamina bar. RefreshView sets the fill, the visibility methods fade a CanvasGroup with
 * DOTween, and DoBlink restarts a coroutine that flashes a coloured overlay.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MIVEREX.Player
{
    using Time = UnityEngine.Time;
	public class PlayerStaminaBarView : MonoBehaviour
	{
		[SerializeField] private Image staminaBar;
		[SerializeField] private Image staminaBarBlink;
		[SerializeField] private CanvasGroup mainCanvasGroup;
		[SerializeField] private float blinkTime;
		[SerializeField] private Color blinkColor;
		[SerializeField] private AnimationCurve blinkAnimationCurve;

		private bool _isVisible;
		private Tween _fadeTween;
		private Coroutine _blinkCoroutine;

		void Awake()
		{
			staminaBarBlink.enabled = false;
		}

		public void RefreshView(float currentValue, float maxValue)
		{
			staminaBar.fillAmount = currentValue / maxValue;
		}

		public void SetVisibleImmediate(bool visible)
		{
			// Kills any running fade so it cannot later overwrite the alpha set here.
			_fadeTween?.Kill();
			_isVisible = visible;
			mainCanvasGroup.alpha = visible ? 1.0f : 0.0f;
		}

		public void SetVisibleAnimated(bool visible)
		{
			// Returning early on an unchanged state lets callers invoke this every frame without
			// restarting the tween.
			if (_isVisible == visible)
				return;

			_fadeTween?.Kill();

			_isVisible = visible;
			var targetValue = visible ? 1.0f : 0.0f;
			// The duration equals the remaining alpha distance, so a full fade takes 1 second and
			// a half-finished one 0.5 seconds. Hiding waits 1 second first, while showing starts
			// at once.
			_fadeTween = mainCanvasGroup.DOFade(targetValue, Mathf.Abs(mainCanvasGroup.alpha - targetValue)).SetDelay(visible ? 0.0f : 1.0f).Play();
		}

		public void DoBlink()
		{
			if (_blinkCoroutine != null)
				StopCoroutine(_blinkCoroutine);

			_blinkCoroutine = StartCoroutine(DoBlinkRoutine());
		}

		IEnumerator DoBlinkRoutine()
		{
			staminaBarBlink.enabled = true;

			var startColor = blinkColor;
			// Starts from the blink colour at zero alpha, so the curve changes only opacity.
			startColor.a = 0.0f;
			float time = 0;

			while (time < blinkTime)
			{
				float progress = time / blinkTime;
				float alpha = blinkAnimationCurve.Evaluate(progress);

				staminaBarBlink.color = Color.Lerp(startColor, blinkColor, alpha);

				time += Time.deltaTime;
				yield return null;
			}

			staminaBarBlink.enabled = false;
		}
	}
}
