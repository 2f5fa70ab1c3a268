// Stand-in for the Pixel Crushers components (Dialogue System and Common) that the game only subclasses as Add-Component wrappers; none of their members is used.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Every class in this file has an empty body, so adding one to an object gives it no behaviour
    /// in this stub, unlike the Dialogue System's components, which act on their own;
    /// AlwaysFaceCamera, for one, turns its object toward the camera every frame.
    /// </summary>
    public class DialogueSystemSceneEvents : MonoBehaviour { }
    public class BarkDialogueUI : MonoBehaviour { }
    public class SequencerShortcuts : MonoBehaviour { }
    public class TextlessBarkUI : MonoBehaviour { }
    public class CinemachineCameraPriorityOnDialogueEvent : MonoBehaviour { }
    public class IncrementOnDestroy : MonoBehaviour { }
    public class QuestLogWindowHotkey : MonoBehaviour { }
    public class QuestStateIndicator : MonoBehaviour { }
    public class QuestStateListener : MonoBehaviour { }
    public class ConversationStateSaver : MonoBehaviour { }
    public class DialogueSystemSaver : MonoBehaviour { }
    public class GameSaver : MonoBehaviour { }
    public class LevelManager : MonoBehaviour { }
    public class PersistentActiveData : MonoBehaviour { }
    public class PersistentActiveDataMultiple : MonoBehaviour { }
    public class PersistentDestructible : MonoBehaviour { }
    public class PersistentPositionData : MonoBehaviour { }
    public class ProximitySelector : MonoBehaviour { }
    public class Selector : MonoBehaviour { }
    public class SelectorFollowTarget : MonoBehaviour { }
    public class Usable : MonoBehaviour { }
    public class BarkOnIdle : MonoBehaviour { }
    public class ConditionObserver : MonoBehaviour { }
    public class DialogueSystemTrigger : MonoBehaviour { }
    public class RangeTrigger : MonoBehaviour { }
    public class StandardBarkUI : MonoBehaviour { }
    public class BringSubtitlePanelToFrontOnFocus : MonoBehaviour { }
    public class SMSDialogueUI : MonoBehaviour { }
    public class StandardUIInputField : MonoBehaviour { }
    public class StandardUISubtitlePanel : MonoBehaviour { }
    public class StandardUIColorText : MonoBehaviour { }
    public class StandardUIIgnorePauseCodes : MonoBehaviour { }
    public class StandardUIButtonTemplate : MonoBehaviour { }
    public class StandardUIFoldoutTemplate : MonoBehaviour { }
    public class StandardUITextTemplate : MonoBehaviour { }
    public class StandardUIToggleTemplate : MonoBehaviour { }
    public class StandardUIQuestLogWindow : MonoBehaviour { }
    public class StandardUIQuestTitleButtonTemplate : MonoBehaviour { }
    public class StandardUIQuestTracker : MonoBehaviour { }
    public class StandardUIQuestTrackTemplate : MonoBehaviour { }
    public class SelectorUseStandardUIElements : MonoBehaviour { }
    public class StandardUISelectorElements : MonoBehaviour { }
    public class StandardUsableUI : MonoBehaviour { }
    public class LocalizeTextMesh : MonoBehaviour { }
    public class UnityUIBarkUI : MonoBehaviour { }
    public class OverrideUnityUIDialogueControls : MonoBehaviour { }
    public class AnimatedPortrait : MonoBehaviour { }
    public class UseAnimatedPortraits : MonoBehaviour { }
    public class UnityUIBarkSubtitleDialogueUI : MonoBehaviour { }
    public class UnityUIDialogueUI : MonoBehaviour { }
    public class UnityUIResponseButton : MonoBehaviour { }
    public class UnityUITextFieldUI : MonoBehaviour { }
    public class UnityUITimer : MonoBehaviour { }
    public class UnityUIContinueButtonFastForward : MonoBehaviour { }
    public class UnityUIQuestGroupTemplate : MonoBehaviour { }
    public class UnityUIQuestLogWindow : MonoBehaviour { }
    public class UnityUIQuestTemplate : MonoBehaviour { }
    public class UnityUIQuestTitle : MonoBehaviour { }
    public class UnityUIQuestTracker : MonoBehaviour { }
    public class UnityUIQuestTrackTemplate : MonoBehaviour { }
    public class UnityUISelectorDisplay : MonoBehaviour { }
    public class UnityUISelectorElements : MonoBehaviour { }
    public class UsableUnityUI : MonoBehaviour { }
    public class ConversationControl : MonoBehaviour { }
    public class PreloadActorPortraits : MonoBehaviour { }
    public class UnityUIColorText : MonoBehaviour { }
    public class UnityUIIgnorePauseCodes : MonoBehaviour { }
    public class AlwaysFaceCamera : MonoBehaviour { }
    public class CommonLibraryLua : MonoBehaviour { }
    public class ConversationLogger : MonoBehaviour { }
    public class ConversationPositionStack : MonoBehaviour { }
    public class LuaConsole : MonoBehaviour { }
}

namespace PixelCrushers
{
    /// <summary>
    /// These are empty as well, whereas in Pixel Crushers' Common library TriggerEvent, for one,
    /// invokes its UnityEvents as colliders enter or leave its trigger.
    /// </summary>
    public class UITextColor : MonoBehaviour { }
    public class CollisionEvent : MonoBehaviour { }
    public class DisappearEvent : MonoBehaviour { }
    public class TimedEvent : MonoBehaviour { }
    public class TriggerEvent : MonoBehaviour { }
    public class UIScrollbarEnabler : MonoBehaviour { }

    /// <summary>
    /// The message that IMessageHandler.OnMessage receives.
    /// </summary>
    public struct MessageArgs { }
}
