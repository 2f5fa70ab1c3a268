// Stand-in for Pixel Crushers Dialogue System's dialogue UI and events (AbstractDialogueUI, StandardDialogueUI, StandardUIMenuPanel, StandardUIResponseButton, StandardUIContinueButtonFastForward, UIButtonKeyTrigger, typewriter effects, DialogueSystemEvents).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class TransformEvent : UnityEvent<Transform> { }

    [Serializable]
    public class SubtitleEvent : UnityEvent<Subtitle> { }

    /// <summary>
    /// Turns the Dialogue Manager's conversation messages into UnityEvents; it hears the conversations
    /// of its own object (the Dialogue Manager or a participant).
    /// </summary>
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationStart = new TransformEvent();
            public SubtitleEvent onConversationLine = new SubtitleEvent();
            public SubtitleEvent onConversationLineEnd = new SubtitleEvent();
            public TransformEvent onConversationEnd = new TransformEvent();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();

        public void OnConversationStart(Transform actor) => conversationEvents.onConversationStart.Invoke(actor);

        public void OnConversationLine(Subtitle subtitle) => conversationEvents.onConversationLine.Invoke(subtitle);

        public void OnConversationLineEnd(Subtitle subtitle) => conversationEvents.onConversationLineEnd.Invoke(subtitle);

        public void OnConversationEnd(Transform actor) => conversationEvents.onConversationEnd.Invoke(actor);
    }

    /// <summary>
    /// A dialogue UI: the Dialogue Manager shows lines and responses on it; its continue and the
    /// OnClick message of a response button drive the conversation.
    /// </summary>
    public abstract class AbstractDialogueUI : MonoBehaviour
    {
        internal virtual void Open() { }

        internal virtual void Close() { }

        internal virtual void ShowSubtitle(Subtitle subtitle) { }

        internal virtual void HideSubtitle(Subtitle subtitle) { }

        internal virtual void ShowResponses(Subtitle subtitle, Response[] responses) { }

        internal virtual void HideResponses() { }

        public virtual void OnContinue()
        {
            OnContinueConversation();
            OnContinueAlert();
        }

        public virtual void OnContinueConversation()
        {
            if (DialogueManager.instance != null) DialogueManager.instance.OnContinue();
        }

        /// <summary>
        /// Alerts are not shown, so there is none to close.
        /// </summary>
        public virtual void OnContinueAlert() { }

        /// <summary>
        /// Message sent by a response button with its response: chooses it.
        /// </summary>
        public virtual void OnClick(object data)
        {
            if (data is Response response && DialogueManager.instance != null) DialogueManager.instance.OnResponseChosen(response);
        }
    }

    /// <summary>
    /// Shows the responses on its menu panel (a child, else the one in the scene), whose buttons
    /// send their clicks back to this object.
    /// </summary>
    public class StandardDialogueUI : AbstractDialogueUI
    {
        private StandardUIMenuPanel MenuPanel
        {
            get
            {
                var panel = GetComponentInChildren<StandardUIMenuPanel>(true);
                return panel != null ? panel : FindObjectOfType<StandardUIMenuPanel>(true);
            }
        }

        internal override void Close() => HideResponses();

        internal override void ShowResponses(Subtitle subtitle, Response[] responses)
        {
            var panel = MenuPanel;
            if (panel != null) panel.ShowResponses(responses, transform);
        }

        internal override void HideResponses()
        {
            var panel = MenuPanel;
            if (panel != null) panel.Close();
        }
    }

    /// <summary>
    /// The response menu: one assigned button a response, extra buttons hidden.
    /// </summary>
    public class StandardUIMenuPanel : MonoBehaviour
    {
        public StandardUIResponseButton[] buttons = new StandardUIResponseButton[0];
        public List<GameObject> instantiatedButtons = new List<GameObject>();

        public virtual void Open()
        {
            gameObject.SetActive(true);
        }

        internal void Close()
        {
            foreach (var button in buttons)
            {
                if (button != null) button.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        internal void ShowResponses(Response[] responses, Transform target)
        {
            Open();
            SetResponseButtons(responses, target);
        }

        protected virtual void SetResponseButtons(Response[] responses, Transform target)
        {
            if (responses.Length > buttons.Length)
            {
                Debug.LogWarning($"Dialogue System: {name} has {buttons.Length} response buttons for {responses.Length} responses.");
            }
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i];
                if (button == null) continue;
                bool used = i < responses.Length;
                button.gameObject.SetActive(used);
                button.response = used ? responses[i] : null;
                button.target = used ? target : null;
                if (used) button.isClickable = responses[i].enabled;
            }
        }
    }

    /// <summary>
    /// A response button: a click sends OnClick with its response to its target (the dialogue UI).
    /// </summary>
    public class StandardUIResponseButton : MonoBehaviour
    {
        private bool _isClickable = true;

        public Response response { get; set; }

        public Transform target { get; set; }

        public virtual bool isClickable
        {
            get => _isClickable;
            set => _isClickable = value;
        }

        public virtual void Awake() { }

        public virtual void Start() { }

        public virtual void Reset() { }

        public virtual void OnSelect(BaseEventData eventData) => SetCurrentResponse();

        public virtual void OnClick()
        {
            if (target != null)
            {
                SetCurrentResponse();
                target.SendMessage("OnClick", response, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Marks this button's response as the one selected in the menu.
        /// </summary>
        public void SetCurrentResponse()
        {
            if (DialogueManager.instance != null) DialogueManager.instance.currentResponse = response;
        }
    }

    /// <summary>
    /// The continue button: the first press finishes a typing line, a press on a shown line continues
    /// the conversation.
    /// </summary>
    public class StandardUIContinueButtonFastForward : MonoBehaviour
    {
        public UnityEngine.UI.Button continueButton;
        public AbstractTypewriterEffect typewriterEffect;
        public bool hideContinueButtonOnContinue;
        public bool continueSubtitlePanel = true;
        public bool continueAlertPanel = true;

        /// <summary>
        /// The dialogue UI above this button, else the one the Dialogue Manager uses.
        /// </summary>
        public AbstractDialogueUI runtimeDialogueUI
        {
            get
            {
                var ui = GetComponentInParent<AbstractDialogueUI>(true);
                if (ui != null) return ui;
                return DialogueManager.instance != null ? DialogueManager.instance.dialogueUI : null;
            }
        }

        public virtual void OnFastForward()
        {
            if (typewriterEffect != null && typewriterEffect.isPlaying)
            {
                typewriterEffect.Stop();
                return;
            }
            if (hideContinueButtonOnContinue && continueButton != null) continueButton.gameObject.SetActive(false);
            var ui = runtimeDialogueUI;
            if (ui == null) return;
            if (continueSubtitlePanel && continueAlertPanel) ui.OnContinue();
            else if (continueSubtitlePanel) ui.OnContinueConversation();
            else if (continueAlertPanel) ui.OnContinueAlert();
        }
    }

    /// <summary>
    /// Clicks the button on its object when the input button registered under buttonName with
    /// InputDeviceManager is pressed (the continue button's "Continue").
    /// </summary>
    public class UIButtonKeyTrigger : MonoBehaviour
    {
        public string buttonName = string.Empty;

        protected virtual void Update()
        {
            var button = GetComponent<UnityEngine.UI.Button>();
            if (button != null && button.IsInteractable() && InputDeviceManager.IsButtonDown(buttonName)) button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Typing text out letter by letter is presentation only: lines show whole at once.
    /// </summary>
    public abstract class AbstractTypewriterEffect : MonoBehaviour
    {
        public virtual bool isPlaying => false;

        public virtual void Stop() { }
    }

    public class TextMeshProTypewriterEffect : AbstractTypewriterEffect { }

    public class UnityUITypewriterEffect : AbstractTypewriterEffect { }
}
