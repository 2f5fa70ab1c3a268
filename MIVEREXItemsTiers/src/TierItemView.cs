/*
 * Drives a recipe cell from pointer presses. A press selects the cell and reports it through the
 * two callbacks given to Init. On an unlockable recipe the press also starts a coroutine that
 * waits, then fills, then unlocks. Releasing early stops the coroutine, and Refresh resets the
 * fill. Refresh derives the state from ItemsController and colours the cell from ItemsSettings, so
 * Init must run before Refresh.
 */
using System;
using System.Collections;
using MIVEREX.Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIVEREX.Items.Tiers
{
    /// <summary>
    /// One recipe cell of a tier. A press selects it and shows its tooltip; holding it on a recipe
    /// that can be unlocked fills the unlock after the trigger time and unlocks it when full.
    /// </summary>
    public class TierItemView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image itemIcon;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image unlockFillImage;
        [SerializeField] private GameObject selectedIndicator;
        [SerializeField] private CanvasGroup canvasGroup;

        private ItemRecipe _recipe;
        private TierItemState _state;
        private Action<TierItemView> _onShowTooltip;
        private Action<TierItemView> _onSelect;
        /// <summary>
        /// Non-null only while a hold runs. It stops a second press from starting a second
        /// coroutine and tells OnPointerUp whether there is anything to cancel.
        /// </summary>
        private Coroutine _holdRoutine;

        public ItemRecipe Recipe => _recipe;
        public TierItemState State => _state;

        public void Init(ItemRecipe recipe, Action<TierItemView> onShowTooltip, Action<TierItemView> onSelect)
        {
            _recipe = recipe;
            _onShowTooltip = onShowTooltip;
            _onSelect = onSelect;
            itemIcon.sprite = ItemDatabase.GetItemSettings(recipe.Result.Item).Icon;
            selectedIndicator.SetActive(false);
        }

        public void Refresh()
        {
            // Checks run in priority order. Unlocked wins over everything; then a tier too low
            // means Locked even with enough exp; only after that does exp split AvailableToUnlock
            // from UnavailableToUnlock.
            if (ItemsController.HasUnlockedRecipe(_recipe))
                _state = TierItemState.Unlocked;
            else if (!ItemsController.HasEnoughTierToUnlock(_recipe))
                _state = TierItemState.Locked;
            else if (ItemsController.HasEnoughExpToUnlock(_recipe))
                _state = TierItemState.AvailableToUnlock;
            else
                _state = TierItemState.UnavailableToUnlock;

            ItemsSettings settings = ItemsController.Settings;
            itemIcon.color = _state == TierItemState.Unlocked ? settings.UnlockedTierItemColor : settings.LockedTierItemColor;
            // Unlocked falls to the default arm.
            backgroundImage.color = _state switch
            {
                TierItemState.Locked => settings.LockedTierItemBackgroundColor,
                TierItemState.UnavailableToUnlock => settings.UnavailableTierItemBackgroundColor,
                TierItemState.AvailableToUnlock => settings.AvailableTierItemBackgroundColor,
                _ => settings.UnlockedTierItemBackgroundColor,
            };
            // Unlocked shows a full fill and every other state an empty one, which also clears a
            // partial fill left by an interrupted hold.
            SetUnlockProgress(_state == TierItemState.Unlocked ? 1f : 0f);
        }

        /// <summary>
        /// Locked recipes and views faded out cannot be selected.
        /// </summary>
        public bool CanBeSelected() => _state != TierItemState.Locked && canvasGroup.alpha > 0f;

        public void SetSelected(bool selected)
        {
            selectedIndicator.SetActive(selected);
            if (selected)
            {
                // The select callback fires only when the cell is selected, not when the selection
                // is cleared.
                _onSelect?.Invoke(this);
            }
        }

        public void SetUnlockProgress(float progress)
        {
            unlockFillImage.fillAmount = Mathf.Clamp01(progress);
        }

        public void OnPointerDown()
        {
            // A locked or faded-out cell ignores the press entirely: no selection, no tooltip, no
            // hold.
            if (!CanBeSelected())
            {
                return;
            }

            SetSelected(true);
            _onShowTooltip?.Invoke(this);

            // Only AvailableToUnlock starts a hold. Pressing an unlocked or unaffordable cell only
            // selects it and shows the tooltip.
            if (_state == TierItemState.AvailableToUnlock && _holdRoutine == null)
            {
                _holdRoutine = StartCoroutine(HoldToUnlockRoutine());
            }
        }

        public void OnPointerUp()
        {
            // A release with no running hold does nothing, including a release after the unlock
            // has finished.
            if (_holdRoutine == null)
            {
                return;
            }

            StopCoroutine(_holdRoutine);
            _holdRoutine = null;
            // Refresh puts the fill back to match the state, so a cancelled hold shows an empty
            // fill again.
            Refresh();
        }

        /// <summary>
        /// The interface handlers forward to the parameterless overloads, which can also be called
        /// directly.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) => OnPointerDown();
        public void OnPointerUp(PointerEventData eventData) => OnPointerUp();

        /// <summary>
        /// Unscaled time, as the popup pauses the game.
        /// </summary>
        private IEnumerator HoldToUnlockRoutine()
        {
            // First phase: the trigger time passes with no visible progress, so a short tap never
            // starts filling.
            float triggerTimeLeft = ItemsController.Settings.UnlockTierItemButtonTriggerTime;
            while (triggerTimeLeft > 0f)
            {
                triggerTimeLeft -= UnityEngine.Time.unscaledDeltaTime;
                yield return null;
            }

            float holdTime = ItemsController.Settings.UnlockTierItemButtonHoldTime;
            float timeHeld = 0f;
            while (timeHeld < holdTime)
            {
                timeHeld += UnityEngine.Time.unscaledDeltaTime;
                // Example: with holdTime 2 and 0.5 s held, the fill is 0.25. The last frame can go
                // past 1, which SetUnlockProgress clamps.
                SetUnlockProgress(timeHeld / holdTime);
                yield return null;
            }

            // Cleared before unlocking, so the release that follows returns early instead of
            // cancelling.
            _holdRoutine = null;
            SetUnlockProgress(1f);
            ItemsController.UnlockRecipe(_recipe);
            SoundController.PlayOneTimeSound2D(SoundDatabase.TierUnlockSettings);
        }
    }
}
