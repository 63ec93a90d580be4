// Stand-in for TextMesh Pro (TMPro): the text fields the plug-in sets.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Top = 258,
        Center = 514,
        Bottom = 1026
    }

    public class TMP_Text : Graphic
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Top;
        public Vector4 margin;
    }
}
