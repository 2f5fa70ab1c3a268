/*
 * Keeps a TextMeshPro label's $GLYPH placeholder showing the sprite for one input action's
 * binding, rebuilding the text from its original form at Start and on every input-state change
 * raised by Input.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MIVEREX {
    public class GlyphText : MonoBehaviour {
        private static readonly string GLYPH_REPLACE_TEXT = "$GLYPH";

        [SerializeField] private TMP_Text                     text;
        [SerializeField] private InputActionReference         inputAction;
        
        private string _baseText;

        private void Start() {
            // The unmodified text is kept so each update replaces the placeholder afresh instead
            // of editing text that already holds a sprite tag.
            _baseText = text.text;
            Input.OnInputStateChanged.AddListener(OnInputStateChanged);

            OnInputStateChanged(new Input.InputStateChangedData() {
                CurrentInputState = Input.CurrentInputState,
                LastInputState = Input.CurrentInputState,
                CurrentGamepadType = Input.CurrentGamepadType
            });
        }

        private void OnDestroy() {
            Input.OnInputStateChanged.RemoveListener(OnInputStateChanged);
        }

        private void OnInputStateChanged(Input.InputStateChangedData inputStateChangedData) {
            // Touch, or an action with no binding for the state, leaves the text as it was.
            if (inputAction != null && inputAction.action != null && Input.FindInputBindingForState(out InputBinding binding, inputAction.action, inputStateChangedData.CurrentInputState)) {
                string glyphName = Input.FindBindingGlyphPrefix(inputStateChangedData.CurrentInputState, inputStateChangedData.CurrentGamepadType);
                // Appends the binding path after its first '/', with '/' turned into '_':
                // <Gamepad>/buttonSouth on an Xbox pad gives Xbox_buttonSouth, the sprite name
                // used in the tag.
                glyphName = glyphName.Insert(glyphName.Length, binding.effectivePath[(binding.effectivePath.IndexOf('/') + 1)..].Replace('/', '_').Trim()).Trim();
                
                string textToUpdate = _baseText;
                textToUpdate = textToUpdate.Replace(GLYPH_REPLACE_TEXT, " <sprite=\"" + glyphName + "\" index=0> ");
                
                text.SetText(textToUpdate);
            }
        }
    }
}
