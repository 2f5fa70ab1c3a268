// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshProUGUI): the text is kept as written (rich-text and sprite tags included); nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Not abstract here, so that scene wiring can fill a TMP_Text field with a placeholder.</summary>
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        public float fontSize { get; set; } = 36f;

        private Material m_fontMaterial;

        /// <summary>The material the text is drawn with; fontMaterial and fontSharedMaterial set the same one here.</summary>
        public Material fontMaterial { get => m_fontMaterial; set => m_fontMaterial = value; }

        public Material fontSharedMaterial { get => m_fontMaterial; set => m_fontMaterial = value; }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
