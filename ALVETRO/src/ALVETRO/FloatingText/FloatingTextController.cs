/*
 * Sends floating-text requests from anywhere in the game to one scene view through static methods
 * on the singleton instance, and uses a shared timestamp to rate-limit them. The cooldown-checked
 * overloads drop any request that arrives within the settings' cooldown of the last shown text.
 * The IgnoreCooldown variants always show their text, but they still restart that cooldown.
 */
namespace ALVETRO.FloatingText
{
    using UnityEngine;

    public class FloatingTextController : MonoSingleton<FloatingTextController>
    {
        [SerializeField] private FloatingTextSettings floatingTextSettings;

        [SerializeField] private FloatingTextView floatingTextView;

        public static void ShowText(string  text, float textSize = 85)
        {
            Vector3 pos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            // The comparison is strict. With a cooldown of 0.5 and the last text at 2.0, a call at
            // 2.3 is dropped and a call at 2.6 is shown. The timestamp starts at 0, so requests
            // made in the first cooldown seconds of play are dropped too.
            if (Time.time > instance._lastTextShowTime + instance.floatingTextSettings.cooldown)
            {
                instance.floatingTextView.ShowText(text, textSize, pos, 1);
                instance._lastTextShowTime = Time.time;
            }
        }

        public static void ShowText(string text, Vector3 position, float textSize = 85)
        {
            if (Time.time > instance._lastTextShowTime + instance.floatingTextSettings.cooldown)
            {
                instance.floatingTextView.ShowText(text, textSize, position, 1);
                instance._lastTextShowTime = Time.time;
            }
        }

        private float _lastTextShowTime = 0;

        public static void ShowTextIgnoreCooldown(string text, Vector3 position, float textSize = 85)
        {
            instance.floatingTextView.ShowText(text, textSize, position, 1);
            instance._lastTextShowTime = Time.time;
        }

        public static void ShowTextIgnoreCooldownWithoutDelay(string text, Vector3 position, float textSize = 85)
        {
            instance.floatingTextView.ShowText(text, textSize, position, 0);
            instance._lastTextShowTime = Time.time;
        }

        public static void SetPosition(Transform transform)
        {
            // The 30-unit upward offset is in world units on y and does not scale with screen
            // size.
            instance.floatingTextView.transform.position = transform.position + new Vector3(0, 30, 0);
        }

        public static void HideAllTexts()
        {
            instance.floatingTextView.HideAllTexts();
        }
    }
}
