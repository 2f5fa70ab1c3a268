using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.Wrappers
{
    /// <summary>
    /// An empty menu path hides this wrapper from the Add Component menu.
    /// </summary>
    [AddComponentMenu("")]
    public class DialogueSystemSceneEvents : PixelCrushers.DialogueSystem.DialogueSystemSceneEvents { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Misc/Bark Dialogue UI")]
    public class BarkDialogueUI : PixelCrushers.DialogueSystem.BarkDialogueUI { }

    /// <summary>
    /// This Sequencer command sends a message to the Dialogue Manager to
    /// enable or disable a SequencerShortcuts component. If the SequencerShortcuts
    /// component is on a different GameObject, use the ScriptFunction() command
    /// to set the component's enabled property instead.
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/sequencer_shortcuts.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Misc/Sequencer Shortcuts")]
    public class SequencerShortcuts : PixelCrushers.DialogueSystem.SequencerShortcuts { }

    /// <summary>
    /// A subclass of UnityUIBarkUI that doesn't show subtitle text.
    /// Assign an animator to the actor name UI element, and the
    /// Dialogue System parameters InConversation, Speaking, and 
    /// Listening.
    /// 
    /// For example, set the actor name UI GameObject's animator controller's 
    /// default state to Shown, with transitions to Hidden states triggered 
    /// by the Boolean parameters:
    /// 
    ///   Shown -> Hidden1 when "Speaking == false"
    ///   Shown -> Hidden2 when "InConversation == false && Speaking == false"
    ///   Shown -> Hidden3 when "InConversation == false"
    /// 
    /// For a bark, it simply sets Speaking to true.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Misc/Textless Bark UI")]
    public class TextlessBarkUI : PixelCrushers.DialogueSystem.TextlessBarkUI { }

    /// <summary>
    /// An empty menu path hides this wrapper from the Add Component menu.
    /// </summary>
    [AddComponentMenu("")] // Use wrapper.
    public class CinemachineCameraPriorityOnDialogueEvent : PixelCrushers.DialogueSystem.CinemachineCameraPriorityOnDialogueEvent
    {
        /// <summary>
        /// Reset runs when the component is added or reset in the editor, and it only logs this
        /// reminder.
        /// </summary>
        private void Reset()
        {
            Debug.LogWarning("Support for " + GetType().Name + " must be enabled using Tools > Pixel Crushers > Dialogue System > Welcome Window.", this);
        }
    }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/increment_on_destroy.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Actor/Increment On Destroy")]
    public class IncrementOnDestroy : PixelCrushers.DialogueSystem.IncrementOnDestroy { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Quest System/Quest Log Window Hotkey")]
    public class QuestLogWindowHotkey : PixelCrushers.DialogueSystem.QuestLogWindowHotkey { }

    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/quests.html#questIndicators")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Quest System/Quest Indicators/Quest State Indicator")]
    public class QuestStateIndicator : PixelCrushers.DialogueSystem.QuestStateIndicator { }

    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/quests.html#questIndicators")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Quest System/Quest Indicators/Quest State Listener")]
    public class QuestStateListener : PixelCrushers.DialogueSystem.QuestStateListener { }

    [AddComponentMenu("Pixel Crushers/Save System/Savers/Dialogue System/Conversation State Saver")]
    public class ConversationStateSaver : PixelCrushers.DialogueSystem.ConversationStateSaver { }

    [AddComponentMenu("Pixel Crushers/Save System/Savers/Dialogue System/Dialogue System Saver")]
    public class DialogueSystemSaver : PixelCrushers.DialogueSystem.DialogueSystemSaver { }

    /// <summary>
    /// With no AddComponentMenu attribute, Unity lists this under its default script menu entry.
    /// </summary>
    public class GameSaver : PixelCrushers.DialogueSystem.GameSaver { }

    public class LevelManager : PixelCrushers.DialogueSystem.LevelManager { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Save System/Persistent Active Data")]
    public class PersistentActiveData : PixelCrushers.DialogueSystem.PersistentActiveData { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Save System/Persistent Active Data Multiple")]
    public class PersistentActiveDataMultiple : PixelCrushers.DialogueSystem.PersistentActiveDataMultiple { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Save System/Persistent Destructible")]
    public class PersistentDestructible : PixelCrushers.DialogueSystem.PersistentDestructible { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Save System/Persistent Position Data")]
    public class PersistentPositionData : PixelCrushers.DialogueSystem.PersistentPositionData { }

    /// <summary>
    /// This component indicates that an object can initiate a conversation via
    /// clicking (if a PlayerController is configured to respond to clicks) or
    /// pressing the Use button (if a Selector is configured to respond to Use presses).
    /// 
    /// If an applicable ICursorSwitcher is in the scene and
    /// showCursorOnSelectables is true, the cursor will be set to the cursor set
    /// on the Usable component.
    /// 
    /// (Playmaker: Sends the Dialogue System events OnUse and On Unuse.)
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/proximity_selector.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Actor/Player/Proximity Selector")]
    public class ProximitySelector : PixelCrushers.DialogueSystem.ProximitySelector { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/selector.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Actor/Player/Selector")]
    public class Selector : PixelCrushers.DialogueSystem.Selector { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Actor/Player/Selector Follow Target")]
    public class SelectorFollowTarget : PixelCrushers.DialogueSystem.SelectorFollowTarget { }

    /// <summary>
    /// This component indicates that a GameObject can be used. When resting
    /// atop a Common/Selector, the Common/Selector will display the useMessage
    /// in the standard UI. When the player presses the use button, the
    /// Dialogue Manager starts the conversation.
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/usable.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Actor/Usable")]
    public class Usable : PixelCrushers.DialogueSystem.Usable { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/bark_on_idle.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Trigger/Bark On Idle")]
    public class BarkOnIdle : PixelCrushers.DialogueSystem.BarkOnIdle { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/condition_observer.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Trigger/Condition Observer")]
    public class ConditionObserver : PixelCrushers.DialogueSystem.ConditionObserver { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/dialogue_system_trigger.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Trigger/Dialogue System Trigger")]
    public class DialogueSystemTrigger : PixelCrushers.DialogueSystem.DialogueSystemTrigger { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/range_trigger.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Trigger/Range Trigger")]
    public class RangeTrigger : PixelCrushers.DialogueSystem.RangeTrigger { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_bark_u_i.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Bark/Standard Bark UI")]
    public class StandardBarkUI : PixelCrushers.DialogueSystem.StandardBarkUI
    {
    }

    /// <summary>
    /// Add this component to the Standard UI Dialogue Panel if there are
    /// input fields that should get focus after the panel is faded in.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Bring Subtitle Panel To Front On Focus")]
    public class BringSubtitlePanelToFrontOnFocus : PixelCrushers.DialogueSystem.BringSubtitlePanelToFrontOnFocus { }


    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/SMS/SMS Dialogue UI")]
    public class SMSDialogueUI : PixelCrushers.DialogueSystem.SMSDialogueUI { }

    /// <summary>
    /// Standard in-game UI for conversations when using Standard UI elements.
    /// This component puts together the various pieces of the dialogue system UI:
    /// - Subtitle panels.
    /// - Response menu panel.
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_dialogue_u_i.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Standard Dialogue UI")]
    public class StandardDialogueUI : PixelCrushers.DialogueSystem.StandardDialogueUI { }

    /// <summary>
    /// This class extends the Standard UI to provide an input field. It shows the field as
    /// soon as this UI appears, and allows the player to type in his or her response.
    /// 
    /// Attach this script to the dialogue UI in the scene and drag the input field UI
    /// GameObject onto the inputFieldUI slot. Assign the demoInputField value to the
    /// Demo Input Field conversation variable in the Dialogue Database.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Standard UI Input Field")]
    public class StandardUIInputField : PixelCrushers.DialogueSystem.StandardUIInputField { }

    /// <summary>
    /// Standard UI panel for displaying a menu of responses during a conversation
    /// when using the Standard UI elements for dialogue.
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_u_i_menu_panel.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Standard UI Menu Panel")]
    public class StandardUIMenuPanel : PixelCrushers.DialogueSystem.StandardUIMenuPanel
    {
        // Used when creating dynamic lists:
        private Dictionary<RectTransform, StandardUIResponseButton> buttonRectTransformMap = null;

        // Total number of response menu buttons expected (set in SetResponseButtons):
        private int expectedButtonCount = 0;

        /// <summary>
        /// Gets a dictionary mapping specific button GameObject RectTransforms to StandardUIResponseButton instances.
        /// If the list of response buttons is dynamic, an internal cache is updated as necessary.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<RectTransform, StandardUIResponseButton> ButtonRectTransformMap
        {
            get
            {
                // Initialize cached map:
                if (buttonRectTransformMap == null)
                {
                    buttonRectTransformMap = new System.Collections.Generic.Dictionary<RectTransform, StandardUIResponseButton>();
                    if (buttons != null)
                    {
                        foreach (var button in buttons)
                        {
                            if (button != null)
                            {
                                var rectTransform = button.GetComponent<RectTransform>();
                                if (rectTransform != null)
                                {
                                    // Assigning by indexer means a RectTransform seen twice keeps
                                    // its last mapping instead of throwing. The value can be null
                                    // if the GameObject has no StandardUIResponseButton.
                                    buttonRectTransformMap[rectTransform] = button.GetComponent<StandardUIResponseButton>();
                                }
                            }
                        }
                    }
                }
                return buttonRectTransformMap;
            }
        }

        /// <summary>
        /// Raised from InvokeWhenButtonsAreVisible after the response buttons are counted as
        /// visible.
        /// </summary>
        public ALVETRO.Event onFullyVisible = new ALVETRO.Event(false);

        public override void Open()
        {
            base.Open();
            // Started after base.Open so the panel is open before the coroutine begins counting
            // buttons. Each call to Open starts another coroutine, and each one invokes
            // onFullyVisible once when it finishes.
            StartCoroutine(InvokeWhenButtonsAreVisible());
        }

        protected override void SetResponseButtons(Response[] responses, Transform target)
        {
            // Store the count before the base call lays out the buttons, so the visibility
            // coroutine started in Open compares against this menu's responses. responses must not
            // be null, since Length is read first.
            expectedButtonCount = responses.Length;
            base.SetResponseButtons(responses, target);
        }

        /// <summary>
        /// Raised once per Open: the coroutine runs until the visible button count reaches
        /// expectedButtonCount, then waits one more frame and invokes onFullyVisible. If
        /// expectedButtonCount is zero, or never reached, the loop yields every frame and the event
        /// never fires.
        /// </summary>
        private System.Collections.IEnumerator InvokeWhenButtonsAreVisible()
        {
            // Wait thru several frames to allow for optional display delays and layout delays.
            yield return null;

            bool buttonsVisible = false;
            while (!buttonsVisible)
            {
                // Count buttons:
                int activeButtonCount = 0;
                // Both the assigned buttons and the instantiated buttons are counted, so a menu
                // can use either kind or both. A button counts only when it is active itself and
                // in the hierarchy.
                foreach (var button in buttons)
                {
                    if (button != null && button.gameObject.activeInHierarchy && button.gameObject.activeSelf)
                    {
                        activeButtonCount++;
                    }
                }
                // instantiatedButtons holds GameObjects, not response buttons, so it is checked
                // with GameObject activity directly.
                if (instantiatedButtons != null && instantiatedButtons.Count > 0)
                {
                    foreach (var button in instantiatedButtons)
                    {
                        if (button != null && button.activeInHierarchy && button.activeSelf)
                        {
                            activeButtonCount++;
                        }
                    }
                }

                // If we have enough, we're done. Otherwise wait a frame and try again.
                if ((activeButtonCount >= expectedButtonCount) && (expectedButtonCount > 0))
                {
                    buttonsVisible = true;
                }
                else
                {
                    buttonsVisible = false;
                    yield return null;
                }
            }
            // One extra frame after the buttons become active, before listeners are told.
            yield return null;
            onFullyVisible.Invoke();
        }
    }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Standard UI Response Button")]
    public class StandardUIResponseButton : PixelCrushers.DialogueSystem.StandardUIResponseButton
    {
        [SerializeField]
        private ALVETRO.AlvetroButton alvetroButton;

        /// <summary>
        /// The ALVETRO button on the response button.
        /// </summary>
        public ALVETRO.AlvetroButton AlvetroButton => alvetroButton;

        /// <summary>
        /// Replaces the base Awake. The AlvetroButton set in the inspector wins; otherwise one on the
        /// same GameObject is used. If neither exists, only a warning is logged, and the button is
        /// then never clickable and never receives clicks.
        /// </summary>
        public override void Awake() // override the Awake method
        {
            if (alvetroButton == null)
            {
                alvetroButton = GetComponent<ALVETRO.AlvetroButton>();
            }
            if (alvetroButton == null)
            {
                Debug.LogWarning("Dialogue System: Response button '" + name + "' is missing a MenuButton component!", this);
            }
        }

        /// <summary>
        /// Clickability is stored on the AlvetroButton as IsBlocked, the inverse of isClickable.
        /// Without a AlvetroButton the getter always returns false and the setter does nothing.
        /// </summary>
        public override bool isClickable // override the isClickable property
        {
            get { return (alvetroButton != null) && !alvetroButton.IsBlocked; }
            set { if (alvetroButton != null) alvetroButton.IsBlocked = !value; }
        }

        /// <summary>
        /// Replaces the base Start, so clicks come only through the AlvetroButton's OnClick event.
        /// Each Start adds one listener.
        /// </summary>
        public override void Start() // override the Start method
        {
            if (alvetroButton != null)
            {
                alvetroButton.OnClick.AddVoidListener(OnClick);
            }
        }

        /// <summary>
        /// The current response is set before OnClick is sent to target, so a receiver of the
        /// message sees it already set. With no target, a click does nothing. DontRequireReceiver
        /// avoids an error when target has no OnClick handler.
        /// </summary>
        public override void OnClick() // override the OnClick method
        {
            if (target != null)
            {
                SetCurrentResponse();
                target.SendMessage("OnClick", response, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Selecting the button only marks its response as current; it does not send OnClick.
        /// </summary>
        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) // override the OnSelect method
        {
            SetCurrentResponse();
        }

        public override void Reset() // override the Reset method
        {
            base.Reset();
        }
    }

    /// <summary>
    /// Standard UI panel for showing subtitle text and (optionally) a portrait image of who's speaking.
    /// What appears in the panel depends on whether there is a full conversation in progress or the
    /// system is simply barking a random line of dialogue.
    /// </summary>
    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_u_i_subtitle_panel.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Dialogue/Standard UI Subtitle Panel")]
    public class StandardUISubtitlePanel : PixelCrushers.DialogueSystem.StandardUISubtitlePanel { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/UI Effects/Standard UI Color Text")]
    public class StandardUIColorText : PixelCrushers.DialogueSystem.StandardUIColorText { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/UI Effects/Standard UI Continue Button Fast Forward")]
    public class StandardUIContinueButtonFastForward : PixelCrushers.DialogueSystem.StandardUIContinueButtonFastForward { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/UI Effects/Standard UI Ignore Pause Codes")]
    public class StandardUIIgnorePauseCodes : PixelCrushers.DialogueSystem.StandardUIIgnorePauseCodes { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Button Template")]
    public class StandardUIButtonTemplate : PixelCrushers.DialogueSystem.StandardUIButtonTemplate { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Foldout Template")]
    public class StandardUIFoldoutTemplate : PixelCrushers.DialogueSystem.StandardUIFoldoutTemplate { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Text Template")]
    public class StandardUITextTemplate : PixelCrushers.DialogueSystem.StandardUITextTemplate { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Toggle Template")]
    public class StandardUIToggleTemplate : PixelCrushers.DialogueSystem.StandardUIToggleTemplate { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_u_i_quest_log_window.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Quest Log Window")]
    public class StandardUIQuestLogWindow : PixelCrushers.DialogueSystem.StandardUIQuestLogWindow { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Quest Title Button Template")]
    public class StandardUIQuestTitleButtonTemplate : PixelCrushers.DialogueSystem.StandardUIQuestTitleButtonTemplate { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/standard_u_i_quest_tracker.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Quest Tracker")]
    public class StandardUIQuestTracker : PixelCrushers.DialogueSystem.StandardUIQuestTracker { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Quest Track Template")]
    public class StandardUIQuestTrackTemplate : PixelCrushers.DialogueSystem.StandardUIQuestTrackTemplate { }

    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/selector_use_standard_u_i_elements.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Selector Use Standard UI Elements")]
    public class SelectorUseStandardUIElements : PixelCrushers.DialogueSystem.SelectorUseStandardUIElements { }

    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/selector_use_standard_u_i_elements.html#standardUISelectorElements")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard UI Selector Elements")]
    public class StandardUISelectorElements : PixelCrushers.DialogueSystem.StandardUISelectorElements { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Standard UI/Selection/Standard Usable UI")]
    public class StandardUsableUI : PixelCrushers.DialogueSystem.StandardUsableUI { }

    /// <summary>
    /// Adding this component also adds a TextMesh if the GameObject lacks one.
    /// </summary>
    [RequireComponent(typeof(TextMesh))]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Misc/Localize Text Mesh")]
    public class LocalizeTextMesh : PixelCrushers.DialogueSystem.LocalizeTextMesh { }

    /// <summary>
    /// The standard UI for displaying barks on Unity UI elements.
    /// This component puts together the various pieces of the dialogue system barks UI.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Bark/Unity UI Bark UI")]
    public class UnityUIBarkUI : PixelCrushers.DialogueSystem.UnityUIBarkUI { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Override/Override Unity UI Dialogue Controls")]
    public class OverrideUnityUIDialogueControls : PixelCrushers.DialogueSystem.OverrideUnityUIDialogueControls { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Animated Portrait")]
    public class AnimatedPortrait : PixelCrushers.DialogueSystem.AnimatedPortrait { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Use Animated Portraits")]
    public class UseAnimatedPortraits : PixelCrushers.DialogueSystem.UseAnimatedPortraits { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Bark Subtitle Dialogue UI")]
    public class UnityUIBarkSubtitleDialogueUI : PixelCrushers.DialogueSystem.UnityUIBarkSubtitleDialogueUI { }

    /// <summary>
    /// Standard in-game UI for conversations when using Unity UI elements.
    /// This component puts together the various pieces of the dialogue system UI:
    /// - Main panel group.
    /// - Subtitle panel.
    /// - Response menu panel.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Unity UI Dialogue UI")]
    public class UnityUIDialogueUI : PixelCrushers.DialogueSystem.UnityUIDialogueUI { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Unity UI Response Button")]
    public class UnityUIResponseButton : PixelCrushers.DialogueSystem.UnityUIResponseButton { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Unity UI Text Field UI")]
    public class UnityUITextFieldUI : PixelCrushers.DialogueSystem.UnityUITextFieldUI { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Dialogue/Unity UI Timer")]
    public class UnityUITimer : PixelCrushers.DialogueSystem.UnityUITimer { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Effects/Unity UI Continue Button Fast Forward")]
    public class UnityUIContinueButtonFastForward : PixelCrushers.DialogueSystem.UnityUIContinueButtonFastForward { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Quest/Unity UI Quest Group Template")]
    public class UnityUIQuestGroupTemplate : PixelCrushers.DialogueSystem.UnityUIQuestGroupTemplate { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Quest/Unity UI Quest Log Window")]
    public class UnityUIQuestLogWindow : PixelCrushers.DialogueSystem.UnityUIQuestLogWindow { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Quest/Unity UI Quest Template")]
    public class UnityUIQuestTemplate : PixelCrushers.DialogueSystem.UnityUIQuestTemplate { }

    /// <summary>
    /// With no AddComponentMenu attribute, Unity lists this under its default script menu entry.
    /// </summary>
    public class UnityUIQuestTitle : PixelCrushers.DialogueSystem.UnityUIQuestTitle { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Quest/Unity UI Quest Tracker HUD (on Dialogue Manager or child)")]
    public class UnityUIQuestTracker : PixelCrushers.DialogueSystem.UnityUIQuestTracker { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Quest/Quest Track Template")]
    public class UnityUIQuestTrackTemplate : PixelCrushers.DialogueSystem.UnityUIQuestTrackTemplate { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Selection/Unity UI Selector Display")]
    public class UnityUISelectorDisplay : PixelCrushers.DialogueSystem.UnityUISelectorDisplay { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Selection/Unity UI Selector Elements")]
    public class UnityUISelectorElements : PixelCrushers.DialogueSystem.UnityUISelectorElements { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Selection/Usable Unity UI")]
    public class UsableUnityUI : PixelCrushers.DialogueSystem.UsableUnityUI { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Misc/Conversation Control")]
    public class ConversationControl : PixelCrushers.DialogueSystem.ConversationControl { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Misc/Preload Actor Portraits")]
    public class PreloadActorPortraits : PixelCrushers.DialogueSystem.PreloadActorPortraits { }

    /// <summary>
    /// Only one of these components is allowed per GameObject.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/TextMesh Pro/Effects/TextMesh Pro Typewriter Effect")]
    [DisallowMultipleComponent]
    public class TextMeshProTypewriterEffect : PixelCrushers.DialogueSystem.TextMeshProTypewriterEffect { }

    /// <summary>
    /// Hidden from the Add Component menu; the base component is added instead.
    /// </summary>
    [AddComponentMenu("")] // Use regular component.
    public class UIButtonKeyTrigger : PixelCrushers.DialogueSystem.UIButtonKeyTrigger { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Effects/Unity UI Color Text")]
    public class UnityUIColorText : PixelCrushers.DialogueSystem.UnityUIColorText { }

    /// <summary>
    /// Only one of these components is allowed per GameObject.
    /// </summary>
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Effects/Unity UI Ignore Pause Codes")]
    [DisallowMultipleComponent]
    public class UnityUIIgnorePauseCodes : PixelCrushers.DialogueSystem.UnityUIIgnorePauseCodes { }

    /// <summary>
    /// Hidden from the Add Component menu; this wraps UIScrollbarEnabler, not a type in
    /// PixelCrushers.DialogueSystem.
    /// </summary>
    [AddComponentMenu("")] // Use regular component.
    public class UnityUIScrollbarEnabler : UIScrollbarEnabler { }

    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/dialogue_u_is.html#dialogueUITypewriterEffect")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/UI/Unity UI/Effects/Unity UI Typewriter Effect")]
    [DisallowMultipleComponent]
    public class UnityUITypewriterEffect : PixelCrushers.DialogueSystem.UnityUITypewriterEffect { }

    /// <summary>
    /// Hidden from the Add Component menu; the base component is added instead.
    /// </summary>
    [HelpURL("https://pixelcrushers.com/dialogue_system/manual2x/html/always_face_camera.html")]
    [AddComponentMenu("")] // Use regular component.
    public class AlwaysFaceCamera : PixelCrushers.DialogueSystem.AlwaysFaceCamera { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Misc/Common Library Lua")]
    public class CommonLibraryLua : PixelCrushers.DialogueSystem.CommonLibraryLua { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/conversation_logger.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Misc/Conversation Logger")]
    public class ConversationLogger : PixelCrushers.DialogueSystem.ConversationLogger { }

    [AddComponentMenu("Pixel Crushers/Dialogue System/Misc/Conversation Position Stack")]
    public class ConversationPositionStack : PixelCrushers.DialogueSystem.ConversationPositionStack { }

    [HelpURL("http://www.pixelcrushers.com/dialogue_system/manual2x/html/lua_console.html")]
    [AddComponentMenu("Pixel Crushers/Dialogue System/Misc/Lua Console")]
    public class LuaConsole : PixelCrushers.DialogueSystem.LuaConsole { }

}
