/*
 * Gates the dialogue continue button so that it acts only after a line has ended and one more
 * frame has passed. Init closes the gate, disables the button and subscribes to conversation
 * start, end and line-end events on the first enabled DialogueSystemEvents it finds. OnDestroy
 * removes those same listeners. Start and end close the gate again, while line end opens it one
 * frame later through a coroutine. When the gate is open, OnFastForward either stops a running
 * typewriter or hides the button and advances the dialogue UI.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using System.Collections;
    using System.Linq;
    using PixelCrushers.DialogueSystem;
    using UnityEngine;
    using UnityEngine.UI;

    public class CustomUIContinueButtonFastForward : StandardUIContinueButtonFastForward
    {
        /// <summary>
        /// True only from one frame after a line-end event until the next conversation start or
        /// end; OnFastForward does nothing while it is false.
        /// </summary>
        private bool _dialogueInitialized;
        private DialogueSystemEvents _dialogueSystemEvents;
        
        public void Init()
        {
            _dialogueInitialized = false;
            
            if (continueButton != null)
            {
                continueButton.interactable = false;
            }
            
            // Only the first enabled instance is used; if none is found, no listeners are added,
            // the gate stays closed and OnFastForward never acts.
            _dialogueSystemEvents = FindObjectsOfType<DialogueSystemEvents>().FirstOrDefault(x => x.enabled);
            
            if (_dialogueSystemEvents != null)
            {
                _dialogueSystemEvents.conversationEvents.onConversationStart.AddListener(OnConversationStarted);
                _dialogueSystemEvents.conversationEvents.onConversationEnd.AddListener(OnConversationEnded);
                _dialogueSystemEvents.conversationEvents.onConversationLineEnd.AddListener(OnConversationLineEnd);
            }
        }
        
        private void OnConversationStarted(Transform actor)
        {
            _dialogueInitialized = false;
            if (continueButton != null)
            {
                continueButton.interactable = false;
            }
        }

        private void OnConversationLineEnd(Subtitle subtitle)
        {
            ALVETRO.CoroutineUtility.StartRoutine(EnableContinueButtonNextFrame());
        }
        
        private IEnumerator EnableContinueButtonNextFrame()
        {
            // The one-frame yield means input handled in the same frame as the line-end event
            // still finds the gate closed and the button non-interactable.
            yield return null;
            _dialogueInitialized = true;
            if (continueButton != null)
            {
                continueButton.interactable = true;
            }
        }
        
        private void OnConversationEnded(Transform actor)
        {
            _dialogueInitialized = false;
            if (continueButton != null)
            {
                continueButton.interactable = false;
            }
        }
        
        public override void OnFastForward()
        {
            if (!_dialogueInitialized)
            {
                return;
            }
            
            // While the typewriter is still revealing text, a press first completes the text; only
            // otherwise does it continue straight away.
            if (typewriterEffect != null && typewriterEffect.isPlaying)
            {
                HandleTypewriterEffectPlaying();
            }
            else
            {
                HandleContinue();
            }
        }

        private void HandleTypewriterEffectPlaying()
        {
            typewriterEffect.Stop();
            // After the text is completed, the conversation is advanced at once only when the
            // current state offers player responses; otherwise the next press continues.
            if (DialogueManager.currentConversationState.hasPCResponses)
            {
                HideContinueButton();
                ContinueDialogueUI();
            }
        }

        private void HandleContinue()
        {
            HideContinueButton();
            ContinueDialogueUI();
        }

        private void HideContinueButton()
        {
            if (hideContinueButtonOnContinue && continueButton != null)
            {
                continueButton.gameObject.SetActive(false);
            }
        }

        private void ContinueDialogueUI()
        {
            if (runtimeDialogueUI == null)
            {
                return;
            }
            
            // Both flags set calls the combined OnContinue, one flag calls the matching specific
            // continue, and neither flag leaves the dialogue where it is.
            if (continueSubtitlePanel && continueAlertPanel)
            {
                runtimeDialogueUI.OnContinue();
            }
            else if (continueSubtitlePanel)
            {
                runtimeDialogueUI.OnContinueConversation();
            }
            else if (continueAlertPanel)
            {
                runtimeDialogueUI.OnContinueAlert();
            }
        }

        private void OnDestroy()
        {
            // Null when Init found no enabled events component or was never called, in which case
            // there is nothing to unsubscribe.
            if (_dialogueSystemEvents != null)
            {
                _dialogueSystemEvents.conversationEvents.onConversationStart.RemoveListener(OnConversationStarted);
                _dialogueSystemEvents.conversationEvents.onConversationEnd.RemoveListener(OnConversationEnded);
                _dialogueSystemEvents.conversationEvents.onConversationLineEnd.RemoveListener(OnConversationLineEnd);
            }
        }
    }
}
