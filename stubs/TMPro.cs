// Stand-in for TextMesh Pro: a text component that measures its preferred width from its visible
// characters and font size, rich-text tags not counted.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public float fontSize = 36f;

        public RectTransform rectTransform => (RectTransform)transform;
        public float preferredWidth => GetPreferredValues(text).x;

        public Vector2 GetPreferredValues(string value)
        {
            string visible = Regex.Replace(value ?? string.Empty, "<[^>]*>", string.Empty);
            return new Vector2(visible.Length * fontSize * 0.5f, fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
