/*
 * Runs the tier tree popup. Start creates one panel per tier, from 1 to MaxTier inclusive, and
 * flattens their item views into one list in tier order. The indices of that list are the
 * navigation graph's node ids. Start also hooks the close buttons and the refreshes on recipe
 * unlock and experience change, and then closes the popup. Open pushes the TiersPopup input
 * region, may pause time, refreshes, and on first open builds the navigation graph a few frames
 * later. TiersViewController routes that region's input to HandleInput, which covers closing,
 * primary press and release on the last navigated view, and scrolling when navigating near the
 * edges. Update hides the tooltip when the mouse clicks away from item views.
 */
using System.Collections.Generic;
using ALVETRO;
using static ControlSchemeMain;
using MIVEREX.Currency;
using MIVEREX.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MIVEREX.Input;
using static MIVEREX.NavigationDirection;
using static MIVEREX.Time.GameTimeController;

namespace MIVEREX.Items.Tiers
{
    public class TiersPopup : MonoBehaviour
    {
        [SerializeField]
        private GameObject mainGameObject;
        [SerializeField]
        private Button fadeButton;
        [SerializeField]
        private RectTransform tierPanelViewsParent;
        [SerializeField]
        private ScrollRect tierPanelViewsScrollRect;
        [SerializeField]
        private TierPanelView tierPanelViewPrefab;
        [SerializeField]
        private TMP_Text expAmountText;
        [SerializeField]
        private TierTooltipView tooltipView;
        [SerializeField]
        private RectTransform tooltipBoundsRect;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private TierRecipeUnlockedPopup recipeUnlockedPopup;

        /// <summary>
        /// Index into _allViews of the node the navigation graph last selected; it starts at 0.
        /// Primary press and release are forwarded to this view.
        /// </summary>
        private int _latestSelectedTierItemViewIndex;
        /// <summary>
        /// _allViews and _allViewRectTransforms are parallel: the same index refers to the same
        /// view in both, and that index is also the graph node id.
        /// </summary>
        private List<TierItemView> _allViews;
        private List<RectTransform> _allViewRectTransforms;
        private Dictionary<int, TierPanelView> _tierPanelViewsByTier;
        /// <summary>
        /// The view last reported through SelectItem. It is deselected when another view is
        /// selected and cleared on Open, and Refresh re-shows the tooltip for it.
        /// </summary>
        private TierItemView _selectedView;
        /// <summary>
        /// Stays null until the delayed build during the first Open, so HandleInput skips
        /// navigation until then.
        /// </summary>
        private NavigationGraph _navigationGraph;

        /// <summary>
        /// A node's y is rescaled to a 1080-pixel-high reference. Moving north above 830 scrolls up
        /// by 0.3 of the normalized range, and moving south below 400 scrolls down by the same
        /// amount.
        /// </summary>
        private const float REFERENCE_SCREEN_HEIGHT = 1080;
        private const float UPPER_SCROLL_VIEW_EDGE = 830;
        private const float LOWER_SCROLL_VIEW_EDGE = 400;
        private const float SCROLL_RECT_NORMALIZED_INCREMENT = 0.3f;

        private void Start()
        {
            // ??= keeps lists that already exist instead of replacing them.
            _allViews ??= new List<TierItemView>(64);
            _allViewRectTransforms ??= new List<RectTransform>(64);
            _tierPanelViewsByTier = new Dictionary<int, TierPanelView>(ItemsController.MaxTier);

            for (var i = 1; i <= ItemsController.MaxTier; i++)
            {
                var tierPanelView = Instantiate(tierPanelViewPrefab, tierPanelViewsParent);
                _tierPanelViewsByTier.Add(i, tierPanelView);

                var tierItemViews = tierPanelView.Init(i, tierPanelViewsScrollRect, ShowTooltip, SelectItem);
                _allViews.AddRange(tierItemViews);
            }

            foreach (var allView in _allViews)
            {
                _allViewRectTransforms.Add(allView.transform as RectTransform);
            }

            // A normalized position of (0, 1) starts the scroll view at the top.
            tierPanelViewsScrollRect.normalizedPosition = new Vector2(0, 1);

            fadeButton.onClick.AddListener(Close);
            closeButton.onClick.AddListener(() =>
            {
                SoundController.PlayOneTimeSound2D(SoundDatabase.GameplayButtonClickSettings);
                Close();
            });

            // Refresh runs before Hide because Refresh re-shows a visible tooltip, so hiding
            // afterwards leaves the tooltip closed behind the unlocked popup.
            ItemsController.OnRecipeUnlocked.AddListener(itemRecipe =>
            {
                Refresh();
                tooltipView.Hide();

                recipeUnlockedPopup.SetContent(itemRecipe);
                recipeUnlockedPopup.Open();
            });

            // Only experience changes matter here, since experience is what decides whether
            // recipes can be unlocked.
            CurrencyController.OnCurrencyChanged.AddListener(info =>
            {
                if (info.Type != CurrencyType.Exp)
                {
                    return;
                }

                Refresh();
            });

            tooltipView.Init();
            // Closing at the end of Start leaves the popup hidden until Open is called.
            Close();
        }

        private void OnDestroy()
        {
            fadeButton.onClick.RemoveAllListeners();
        }

        private void Update()
        {
            //Hack for cheking if user clicked somewhere else and unhover item
            //We dont use IPointerExitHandler because it is not compatible with the "InputRegions" system
            if (UnityEngine.Input.GetMouseButtonDown(0) && tooltipView.IsVisible && !tooltipView.IsOverButton(UnityEngine.Input.mousePosition))
            {
                // Raycasts every UI element under the mouse. The first hit that is a selectable
                // TierItemView wins and the loop stops.
                var pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {position = UnityEngine.Input.mousePosition};
                var results = new List<UnityEngine.EventSystems.RaycastResult>();
                UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEventData, results);

                var anyItemViewHovered = false;

                //We use the Raycast since the ItemView CanBeSelected depends per state and also checks the canvas group alpha
                foreach (var r in results)
                {
                    var tierItemView = r.gameObject.GetComponent<TierItemView>();
                    if (tierItemView != null && tierItemView.CanBeSelected())
                    {
                        anyItemViewHovered = true;

                        //if we dont call it, the view will not be selected if it is in the middle of fading animation
                        tierItemView.SetSelected(true);

                        //if you release mouse over an item view, show the tooltip again
                        ShowTooltip(tierItemView);
                        break;
                    }
                }

                //If none of the hovered gameobjects are item views, hide the tooltip
                if (!anyItemViewHovered)
                {
                    tooltipView.Hide();
                }
            }
        }

        public void Open()
        {
            // Pushing the region is what routes input to HandleInput through TiersViewController.
            PushRegion(InputRegion.TiersPopup);

            mainGameObject.SetActive(true);
            if (ItemsController.Settings.PauseTimeOnOpenView)
            {
                PauseGame();
            }

            // Clears any selection left from the previous session before refreshing.
            if (_selectedView != null)
            {
                _selectedView.SetSelected(false);
                _selectedView = null;
            }

            Refresh();

            tooltipView.Hide();

            // The graph is built only once, three frames after the first Open, with capacity for
            // one node per view and four edges per view. Its selection callback records the index
            // and highlights that view.
            if (_navigationGraph == null)
            {
                CoroutineUtility.InvokeAfterDelayInFrames(() =>
                {
                    var navigationGraphGenerator = new DynamicNavigationGraph(_allViews.Count, _allViews.Count * 4);

                    _navigationGraph = navigationGraphGenerator.GenerateGraph(_allViewRectTransforms, id =>
                    {
                        _latestSelectedTierItemViewIndex = id;
                        _allViews[id].SetSelected(true);
                    });

                    _navigationGraph.SelectDefaultNode();

                }, 3);

                // Returns here because the delayed build selects the default node itself; later
                // opens reuse the graph and only reselect the default.
                return;
            }

            _navigationGraph.SelectDefaultNode();
        }

        public void Close()
        {
            mainGameObject.SetActive(false);

            // Undoes Open: removes the input region and resumes time when the settings pause it.
            RemoveRegion(InputRegion.TiersPopup);
            if (ItemsController.Settings.PauseTimeOnOpenView)
            {
                ResumeGame();
            }

            tooltipView.Hide();
        }

        /// <summary>
        /// Input is handled in priority order. An open unlocked popup swallows everything except
        /// close. Close hides the tooltip first and closes the popup only on a second press.
        /// Primary press and release go to the last navigated view, and only after those does
        /// navigation run.
        /// </summary>
        public void HandleInput(DefaultActions actions)
        {
            if (recipeUnlockedPopup.IsOpen)
            {
                if (actions.Close.WasPerformedThisFrame())
                {
                    recipeUnlockedPopup.Close();
                }

                return;
            }

            if (actions.Close.WasPerformedThisFrame())
            {
                if (tooltipView.IsVisible)
                {
                    tooltipView.Hide();

                    return;
                }

                Close();

                return;
            }

            if (actions.UIActionPrimary.WasPressedThisFrame())
            {
                _allViews[_latestSelectedTierItemViewIndex].OnPointerDown();
                return;
            }

            if (actions.UIActionPrimary.WasReleasedThisFrame())
            {
                _allViews[_latestSelectedTierItemViewIndex].OnPointerUp();
                return;
            }

            if (_navigationGraph != null)
            {
                var (validInput, inputDirection) = _navigationGraph.HandleInput(actions);

                //if the graph returns a valid input
                if (validInput)
                {
                    var direction = inputDirection!.Value;

                    // Treats the node's world y as a screen pixel and rescales it. For example, a
                    // y of 1800 on a 2160-pixel screen gives 1800 / 2160 × 1080 = 900, which is
                    // above 830, so moving north scrolls up.
                    float nodeHeightPosition = 1 / (float)Screen.height * _navigationGraph.currentNode.targetRect.position.y * REFERENCE_SCREEN_HEIGHT;

                    if (direction == North && nodeHeightPosition > UPPER_SCROLL_VIEW_EDGE)
                    {
                        // Both scroll steps clamp to the range 0 to 1, so repeated moves stop at
                        // the top or the bottom.
                        tierPanelViewsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(tierPanelViewsScrollRect.verticalNormalizedPosition + SCROLL_RECT_NORMALIZED_INCREMENT);

                        return;
                    }

                    if (direction == South && nodeHeightPosition < LOWER_SCROLL_VIEW_EDGE)
                    {
                        tierPanelViewsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(tierPanelViewsScrollRect.verticalNormalizedPosition - SCROLL_RECT_NORMALIZED_INCREMENT);

                        return;
                    }

                    return;
                }

                // A south move that the graph rejects, because no node lies below, jumps to the
                // last view. The list scrolls down if that view sits below the lower edge.
                if (inputDirection.HasValue && inputDirection.Value == South)
                {
                    _navigationGraph.ForceSelectNode(_allViewRectTransforms.Count - 1);

                    if (1 / (float)Screen.height * _navigationGraph.currentNode.targetRect.position.y * REFERENCE_SCREEN_HEIGHT < LOWER_SCROLL_VIEW_EDGE)
                    {
                        tierPanelViewsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(tierPanelViewsScrollRect.verticalNormalizedPosition - SCROLL_RECT_NORMALIZED_INCREMENT);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the tooltip from the view's recipe and places it beside the view, clamped to
        /// tooltipBoundsRect.
        /// </summary>
        private void ShowTooltip(TierItemView itemView)
        {
            tooltipView.SetContent(itemView, itemView.Recipe);
            //We need to convert a Transform into a RectTransform
            var itemRectTransform = itemView.transform as RectTransform;

            tooltipView.Show(itemRectTransform, tooltipBoundsRect);
        }

        /// <summary>
        /// Called by item views. The previous view is deselected only when a different view is
        /// chosen.
        /// </summary>
        private void SelectItem(TierItemView itemView)
        {
            if (_selectedView != null && _selectedView != itemView)
            {
                _selectedView.SetSelected(false);
            }

            _selectedView = itemView;

            // A visible tooltip follows the selection only onto AvailableToUnlock views; any other
            // state hides it.
            if (tooltipView.IsVisible)
            {
                //If we live to a locked item, hide tooltip
                if (itemView.State == TierItemState.AvailableToUnlock)
                {
                    ShowTooltip(itemView);
                }
                else
                {
                    tooltipView.Hide();
                }
            }
        }

        /// <summary>
        /// Updates the experience text and every panel, then rebuilds a visible tooltip so its
        /// button state and cost reflect the new values.
        /// </summary>
        private void Refresh()
        {
            expAmountText.SetText(CurrencyController.GetCurrencyAmount(CurrencyType.Exp).ToString());

            foreach (var tierPanelView in _tierPanelViewsByTier.Values)
            {
                tierPanelView.Refresh();
            }

            if (tooltipView.IsVisible)
            {
                ShowTooltip(_selectedView);
            }
        }
    }
}
