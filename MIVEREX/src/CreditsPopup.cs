/*
 * Plays a credits sequence on a canvas and closes it either when the sequence ends or when the
 * player holds the skip action long enough. Play resets the visuals and starts PlayRoutine, which
 * mutes other sounds, loops the credits music and pushes the credits input region. It then runs
 * timed stages: fade-in, logo zoom, scrolling and the end-logo fade. HandleInput, called through
 * the input region handler, fills a skip meter and clears IsOpen when the meter is full. Each
 * later stage checks IsOpen, so a completed skip drops straight through to the shared cleanup.
 */
using System;
using System.Collections;
using MIVEREX;
using MIVEREX.Sound;
using MIVEREX.SaveLoading;
using UnityEngine;
using UnityEngine.UI;
using ALVETRO;
using static MIVEREX.Input;
using Input = MIVEREX.Input;

public class CreditsPopup : MonoBehaviour
{
    [SerializeField] private float fadeInDuration = 2f;

    [SerializeField] private float logoStartScale = 75f;
    [SerializeField] private float logoEndScale = 1f;
    [SerializeField] private float logoAnimationDuration = 1f;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image logo;
    [SerializeField] private AnimationCurve logoAnimationCurve;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private float scrollingSpeed = 0.1f;
    [SerializeField] private Image endLogoImage;
    [SerializeField] private float finishedCloseDelay = 0.5f;

    [SerializeField] private CanvasGroup skipGroup;
    [SerializeField] private Image skipFill;
    [SerializeField] private float skipGroupMinAlpha = 0.125f;

    private bool _isSkipping;
    /// <summary>
    /// Kept within 0 to 1 and measured in real seconds, so holding skip for one second fills the
    /// meter and releasing drains it at the same rate.
    /// </summary>
    private float _skipProgress;
    
    private InputRegionHandler _inputHandler;
    
    public bool IsOpen { get; private set; }

    private void Awake()
    {
        // The handler is created once and registered again at the start of every playback.
        _inputHandler = new InputRegionHandler()
        {
            HandleInput = HandleInput,
        };
    }

    private Action _onStarted;
    [ContextMenu("Play")]
    public Coroutine Play(Action onStarted)
    {
        _onStarted = onStarted;
        _skipProgress = 0;
        _isSkipping = false;
        skipFill.fillAmount = 0.125f;
        endLogoImage.color = new Color(1, 1, 1, 0);
        skipGroup.alpha = skipGroupMinAlpha;
        skipGroup.gameObject.SetActive(false);
        
        // The flag is saved as soon as playback starts, so it is set even if the credits are
        // skipped.
        GlobalSaveData.SetBool("CREDITS_SEEN", true);
        
        // reset
        scrollRect.verticalNormalizedPosition = 1;
        canvasGroup.alpha = 0;
        logo.transform.localScale = Vector3.one * logoStartScale;
        gameObject.SetActive(true);

        // Stopping running routines first means a second Play restarts the sequence instead of
        // running two routines side by side. The returned coroutine lets a caller yield until the
        // credits close.
        StopAllCoroutines();
        return StartCoroutine(PlayRoutine());
    }

    [ContextMenu("Play")]
    private void DebugPlay()
    {
        Play(null);
    }

    private void Update()
    {
        skipGroup.alpha = Mathf.Lerp(_skipProgress, 1, skipGroupMinAlpha);
    }

    private void HandleInput(ControlSchemeMain.DefaultActions actions)
    {
        // Skip input is ignored until PlayRoutine shows the skip group after the logo animation.
        if (!skipGroup.gameObject.activeInHierarchy)
            return;
        
        if (actions.Skip.IsInProgress())
        {
            _skipProgress += Time.unscaledDeltaTime;
            _isSkipping = true;
        }
        else
        {
            _skipProgress -= Time.unscaledDeltaTime;
            _isSkipping = false;
        }
        _skipProgress = Mathf.Clamp01(_skipProgress);

        skipFill.fillAmount = _skipProgress;

        // Clearing IsOpen is the only way input ends the sequence. The PlayRoutine loops see it on
        // their next check and go on to cleanup.
        if (_skipProgress >= 1)
        {
            IsOpen = false;
        }
    }

    private IEnumerator PlayRoutine()
    {
        // The end time is one play of the clip from now, even though the music loops, so an
        // unskipped sequence stays open at least that long.
        var endTime = Time.unscaledTime + SoundDatabase.CreditsMusic.Clip.length;
        SoundController.MuteAllRunningSounds();
        SoundController.PlaySoundInLoop(SoundDatabase.CreditsMusic);
        Input.RegisterRegionHandler(InputRegion.Credits, _inputHandler);
        Input.PushRegion(InputRegion.Credits);
        
        _onStarted?.Invoke();
        IsOpen = true;
        var time = 0f;
        
        // This loop does not check IsOpen, but skipping cannot happen yet because the skip group
        // is still inactive.
        while (time < fadeInDuration)
        {
            time = Mathf.MoveTowards(time, fadeInDuration, Time.unscaledDeltaTime);
            canvasGroup.alpha = time / fadeInDuration;
            yield return null;
        }

        if (IsOpen)
            yield return new WaitForSecondsRealtime(0.25f);


        time = 0;
        while (time < logoAnimationDuration && IsOpen)
        {
            time = Mathf.MoveTowards(time, logoAnimationDuration, Time.unscaledDeltaTime);
            logo.transform.localScale = Vector3.one * (Mathf.Lerp(logoStartScale, logoEndScale,
                logoAnimationCurve.Evaluate(time / logoAnimationDuration)));
            // The logo becomes fully opaque after 0.125 seconds, well before the zoom finishes.
            logo.color = new Color(1, 1, 1, Mathf.Clamp01(time / 0.125f));
            yield return null;
        }
        
        skipGroup.gameObject.SetActive(true);
        if (IsOpen)
            yield return new WaitForSecondsRealtime(1f);

        time = 0;
        var target = 1f;
        while (target > 0 && IsOpen)
        {
            // This uses unscaled time, so the half-second ease-in ramp runs even if timeScale is zero.
            time += Time.unscaledDeltaTime;
            // The speed ramps up over half a second. At 0.25 seconds it runs at half speed, or
            // 0.05 of the scroll range per second with the default speed. At full speed the
            // default takes about ten seconds to reach the bottom.
            target = Mathf.MoveTowards(scrollRect.verticalNormalizedPosition, 0,
                scrollingSpeed * Time.unscaledDeltaTime * Mathf.Clamp01(time / 0.5f));
            scrollRect.verticalNormalizedPosition = target;
            yield return null;
        }

        time = 0;
        var duration = 3f;
        while (time < duration && IsOpen)
        {
            time = Mathf.MoveTowards(time, duration, Time.unscaledDeltaTime);
            endLogoImage.color = new Color(1, 1, 1, time / duration);
            yield return null;
        }

        // This holds the credits until the music end time unless a skip clears IsOpen first.
        while (IsOpen && Time.unscaledTime < endTime)
            yield return null;

        // The close delay also runs after a skip, so the skip meter stays visible for a moment
        // before the credits close.
        yield return new WaitForSecondsRealtime(finishedCloseDelay);

        gameObject.SetActive(false);
        Input.RemoveRegion(InputRegion.Credits);
        SoundController.UnmuteAllSounds();

        CoroutineUtility.StartRoutine(SoundController.StopSound(SoundDatabase.CreditsMusic));
    }
}
