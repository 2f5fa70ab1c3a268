/*
 * Runs a full-screen game-over panel built from stacked canvas groups. Init hides it and hooks the
 * respawn callback, Show waits four seconds and then fades the layers in one after another, and
 * HideAnimated or HideInstant clear them again. Respawn fires from a click or from HandleInput,
 * but only while respawnButton.enabled is true. Show's sequence sets that flag when it ends, and
 * HideAnimated clears it first. _sequence holds the latest tween so that OnDestroy can kill it.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MIVEREX.DeathScreen
{
    public class DeathScreen : MonoBehaviour
    {
        [SerializeField] private CanvasGroup mainFade;
        [SerializeField] private CanvasGroup gameOverFade;
        [SerializeField] private CanvasGroup daysSurvivedFade;
        [SerializeField] private CanvasGroup respawnButtonFade;
        [SerializeField] private CanvasGroup hintFade;
        [SerializeField] private TMP_Text hintText;
        [SerializeField] private ALVETRO.AlvetroButton respawnButton;

        private bool _showAnimationFinished;
        private Sequence _sequence;
        
        public void Init(Action onRespawnButtonClicked)
        {
            mainFade.interactable = false;
            mainFade.blocksRaycasts = false;
            mainFade.alpha = 0;

            respawnButtonFade.interactable = false;
            respawnButtonFade.blocksRaycasts = false;
            respawnButtonFade.alpha = 0;
            
            respawnButton.OnClick.AddVoidListener(onRespawnButtonClicked);
        }

        /// <summary>
        /// Callers cannot await this async void method, so completion is reported through
        /// onAnimationEnded.
        /// </summary>
        public async void Show(string hint, Action onAnimationEnded)
        {
            _showAnimationFinished = false;
            respawnButton.enabled = false;
            
            respawnButtonFade.interactable = false;
            respawnButtonFade.blocksRaycasts = false;
            
            hintText.SetText(hint);
            
            // The panel takes raycasts from here on, through the four-second delay while its alpha
            // is still 0.
            mainFade.interactable = true;
            mainFade.blocksRaycasts = true;

            await UniTask.Delay(4000, false, PlayerLoopTiming.Update);
            
            // The steps run back to back: five one-second fades with 0.33 s gaps take 5 × 1 + 4 ×
            // 0.33 = 6.32 s, ending about 10.3 s after the call.
            _sequence = DOTween.Sequence();
            _sequence.Append(mainFade.DOFade(1f, 1f));
            _sequence.AppendInterval(0.33f);
            _sequence.Append(gameOverFade.DOFade(1f, 1f));
            _sequence.AppendInterval(0.33f);
            _sequence.Append(daysSurvivedFade.DOFade(1f, 1f));
            _sequence.AppendInterval(0.33f);
            _sequence.Append(hintFade.DOFade(1f, 1f));
            _sequence.AppendInterval(0.33f);
            _sequence.Append(respawnButtonFade.DOFade(1f, 1f));
            _sequence.onComplete += () =>
            {
                respawnButton.enabled = true;
                
                respawnButtonFade.interactable = true;
                respawnButtonFade.blocksRaycasts = true;
                
                onAnimationEnded?.Invoke();
            };
            _sequence.Play();
        }

        /// <summary>
        /// Fades the layers out in the reverse of Show's order; callers may await it or pass
        /// onAnimationFinished, which runs after the alphas are reset.
        /// </summary>
        public async UniTask HideAnimated(Action onAnimationFinished = null)
        {
            respawnButtonFade.interactable = false;
            respawnButtonFade.blocksRaycasts = false;
            
            respawnButton.enabled = false;
            
            // Five 0.66 s fades and four 0.66 s gaps take 9 × 0.66 = 5.94 s.
            _sequence = DOTween.Sequence();
            _sequence.Append(respawnButtonFade.DOFade(0f, 0.66f));
            _sequence.AppendInterval(0.66f);
            _sequence.Append(hintFade.DOFade(0f, 0.66f));
            _sequence.AppendInterval(0.66f);
            _sequence.Append(daysSurvivedFade.DOFade(0f, 0.66f));
            _sequence.AppendInterval(0.66f);
            _sequence.Append(gameOverFade.DOFade(0f, 0.66f));
            _sequence.AppendInterval(0.66f);
            _sequence.Append(mainFade.DOFade(0f, 0.66f));
            
            await _sequence.Play().AsyncWaitForCompletion();
            // After the fade, the main group stops taking input and the listed alphas are forced
            // to 0, so a later Show starts from hidden layers.
            mainFade.interactable = false;
            mainFade.blocksRaycasts = false;
            mainFade.alpha = 0;
            gameOverFade.alpha = 0;
            respawnButtonFade.alpha = 0;
            hintFade.alpha = 0;
            onAnimationFinished?.Invoke();
        }
        
        /// <summary>
        /// Stops input and zeroes every layer at once, with no tween and no callback.
        /// </summary>
        public void HideInstant()
        {
            mainFade.interactable = false;
            mainFade.blocksRaycasts = false;
            mainFade.alpha = 0;
            gameOverFade.alpha = 0;
            respawnButtonFade.interactable = false;
            respawnButtonFade.blocksRaycasts = false;
            respawnButtonFade.alpha = 0;
            hintFade.alpha = 0;
            daysSurvivedFade.alpha = 0;
        }

        /// <summary>
        /// Killing the sequence keeps its callbacks from running on a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            _sequence?.Kill();
            respawnButton.OnClick.Clear();
        }

        /// <summary>
        /// The enabled check keeps the primary action from respawning before Show finishes or after
        /// hiding has begun.
        /// </summary>
        public void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if (actions.UIActionPrimary.WasPressedThisFrame() && respawnButton.enabled)
            {
                respawnButton.OnClick.Invoke();
            }
        }
    }
}
