/*
 * Stand-in for the engine's UI module and for TextMesh Pro (not the real ones): graphics keep the
 * values a renderer would read, and nothing is drawn.
 */
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Center, BottomRight }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 16f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    }
}
