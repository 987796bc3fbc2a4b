// Stand-in for TextMeshPro (TMPro): a UI text graphic holding its text and font style.
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Strikethrough = 64 }

    public class TextMeshProUGUI : Graphic
    {
        public string text;
        public FontStyles fontStyle;
    }
}
