/*
 * Plays a video cutscene full-screen and lets the player skip it by holding an input. Play looks
 * up a clip for a cutscene type in CutsceneDatabase, renders it into a new RenderTexture shown on
 * a RawImage, pushes the cutscene input region and starts a coroutine that waits out the clip's
 * length. Either that wait or a completed skip hold reaches OnCutsceneEnded. It fades the screen
 * out and back in, and then EndPlay pops the input region, hides the view and fires the caller's
 * callback. Init must run before Play so cutscene input reaches HandleInput.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ALVETRO;
using MIVEREX.VisualUtilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MIVEREX.Cutscene
{
    using Time = UnityEngine.Time;
    public class CutsceneController : MonoSingleton<CutsceneController>
    {
        /// <summary>
        /// Blend weight toward full opacity used in Update, so the skip group's alpha never drops
        /// below this value.
        /// </summary>
        [SerializeField]
        private float skipGroupMinAlpha = 0.125f;

        [SerializeField]
        private GameObject mainGameObject;

        [SerializeField]
        private CanvasGroup cutsceneCanvas;

        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private RawImage videoImage;

        [SerializeField]
        private Image skipFill;

        [SerializeField]
        private CanvasGroup skipGroup;

        [SerializeField]
        private AudioSource videoAudioSource;

        #region Private Variables

        private RenderTexture _videoTexture;
        /// <summary>
        /// Kept so SkipCutscene can stop the wait and keep OnCutsceneEnded from running a second
        /// time.
        /// </summary>
        private Coroutine _waitForCutsceneRoutine;
        private bool _isPlaying;
        /// <summary>
        /// Seconds the skip input has been held, minus decay while released, clamped to 0..1;
        /// reaching 1 skips.
        /// </summary>
        private float _skipProgress;
        /// <summary>
        /// Stored by Play because the callback runs only after both fades, in EndPlay.
        /// </summary>
        private Action _onCutsceneEnded;

        #endregion Private Variables

        #region Public Methods

        public static bool IsPlaying => instance._isPlaying;

        #endregion Public Methods

        #region Public Static Methods

        /// <summary>
        /// Routes input from the cutscene region to HandleInput and starts the view hidden.
        /// </summary>
        public static void Init()
        {
            Input.RegisterRegionHandler(Input.InputRegion.Cutscene, new InputRegionHandler()
            {
                HandleInput = instance.HandleInput
            }
            );
            instance.SetActive(false);
        }

        public static void Play(CutsceneType cutsceneType, Action onCutsceneEnded = null)
        {
            var videoClip = CutsceneDatabase.FindClipForType(cutsceneType);
            instance.Play(videoClip, onCutsceneEnded);
        }

        public static void Skip()
        {
            instance.SkipCutscene();
        }

        #endregion Public Static Methods

        #region MonoBehaviour Methods

        private void SetActive(bool isActive)
        {
            instance.mainGameObject.SetActive(isActive);
        }

        private void Update()
        {
            // Moves alpha a fixed fraction of the way from the progress toward 1; with the default
            // 0.125, progress 0 gives 0.125, 0.5 gives 0.5625 and 1 gives 1.
            skipGroup.alpha = Mathf.Lerp(_skipProgress, 1, skipGroupMinAlpha);
        }

        #endregion MonoBehaviour Methods

        #region Private Methods

        private void Play(VideoClip cutsceneClip, Action onCutsceneEnded)
        {
            _onCutsceneEnded = onCutsceneEnded;
            _isPlaying = true;
            _skipProgress = 0;
            skipFill.fillAmount = 0;
            Input.PushRegion(Input.InputRegion.Cutscene);
            cutsceneCanvas.alpha = 1;
            // Sized to the clip's pixel dimensions; a type with no database entry gives a null
            // clip, which throws here.
            _videoTexture = new RenderTexture((int)cutsceneClip.width, (int)cutsceneClip.height, 0, RenderTextureFormat.ARGB32);
            _videoTexture.Create();
            videoPlayer.targetTexture = _videoTexture;
            videoPlayer.clip = cutsceneClip;
            videoImage.texture = _videoTexture;

            SetActive(true);

            // Sends audio track 0 through videoAudioSource instead of direct output.
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, videoAudioSource);
            videoPlayer.Play();
            _waitForCutsceneRoutine = StartCoroutine(WaitForEndRoutine(OnCutsceneEnded));
        }

        private void SkipCutscene()
        {
            // Skip requests after the cutscene has ended, including during the closing fades, are
            // ignored.
            if (!_isPlaying)
            {
                return;
            }

            if (_waitForCutsceneRoutine != null)
            {
                StopCoroutine(_waitForCutsceneRoutine);
                _waitForCutsceneRoutine = null;
            }

            OnCutsceneEnded();
        }

        private void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            if (!_isPlaying)
            {
                return;
            }

            // Holding fills the bar and releasing drains it at the same rate, so about one second
            // of continuous hold reaches 1, e.g. 60 frames at 60 fps.
            if (actions.Skip.IsInProgress())
            {
                _skipProgress += Time.deltaTime;
            }
            else
            {
                _skipProgress -= Time.deltaTime;
            }
            _skipProgress = Mathf.Clamp(_skipProgress, 0, 1);
            skipFill.fillAmount = _skipProgress;

            if (_skipProgress >= 1)
            {
                SkipCutscene();
            }
        }

        private IEnumerator WaitForEndRoutine(Action onFinished = null)
        {
            // Counts down the clip length in scaled frame time rather than the player's clock, so
            // the time scale affects when it ends.
            float delay = (float)videoPlayer.clip.length;
            while (delay > 0)
            {
                delay -= Time.deltaTime;
                yield return null;
            }
            onFinished?.Invoke();
        }

        private void OnCutsceneEnded()
        {
            // Cleared first so skips and skip input stop while the fades run.
            _isPlaying = false;
            instance.videoPlayer.Stop();
            instance.videoPlayer.EnableAudioTrack(0, false);

            // Fades out over 1 second, hides the cutscene canvas while the screen is covered, then
            // fades in over 0.5 seconds before EndPlay.
            StartCoroutine(FadeViewController.FadeOut(1, () =>
            {
                cutsceneCanvas.alpha = 0;
                StartCoroutine(FadeViewController.FadeIn(0.5f, EndPlay));
            }));
        }

        private void EndPlay()
        {
            // The region is popped only now, so the cutscene keeps capturing input until the
            // fade-in finishes.
            Input.RemoveRegion(Input.InputRegion.Cutscene);
            SetActive(false);
            _onCutsceneEnded?.Invoke();
        }

        #endregion Private Methods
    }
}
