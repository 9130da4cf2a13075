// Stand-in for TextMesh Pro (TMPro.TMP_Text, TextMeshProUGUI), written from this game's callers: it holds the text.
namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
