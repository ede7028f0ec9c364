// Stand-in for TextMeshPro (TMPro): text components that keep what the plug-in sets, and a plain size estimate
// from the text, the width and the font size in place of real font metrics.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, MidlineLeft, Midline, MidlineRight }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public bool richText { get; set; } = true;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }

        /// <summary>Estimates each character at half the font size wide and each line at 1.2 times its height.</summary>
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            float character = fontSize * .5f;
            string[] lines = (value ?? "").Split('\n');
            float widest = lines.Max(line => line.Length) * character;
            int count = lines.Sum(line => width > 0 ? Math.Max(1, (int)Math.Ceiling(line.Length * character / width)) : 1);
            return new Vector2(width > 0 ? Math.Min(widest, width) : widest, count * fontSize * 1.2f);
        }
    }

    public class TMP_InputField : Selectable
    {
        public bool isFocused => isActiveAndEnabled && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
    }
}
