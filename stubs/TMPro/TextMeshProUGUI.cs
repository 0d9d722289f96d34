// Stand-in for TextMesh Pro's UI text (TMPro): a UI graphic that holds a string.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }
}
