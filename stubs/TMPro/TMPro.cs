// Stand-in for TextMesh Pro: text components that keep their text and settings (no rendering).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public TextAlignmentOptions alignment;
        public float fontSizeMin = 18, fontSizeMax = 72;
        public bool enableAutoSizing, enableWordWrapping = true;
        // Fills "{0}" (or "{0:N}", N decimals) with the number.
        public void SetText(string format, float arg0) =>
            text = System.Text.RegularExpressions.Regex.Replace(format, @"\{0(?::(\d))?\}", m => arg0.ToString("F" + (m.Groups[1].Success ? m.Groups[1].Value : "0"), System.Globalization.CultureInfo.InvariantCulture));
    }

    public class TextMeshProUGUI : TMP_Text { }
}
