// Stand-in for Unity's UI text (UnityEngine.UI.Text).
namespace UnityEngine.UI;

public class Text : MonoBehaviour
{
    public string text = string.Empty;
    public Color color = new Color(1, 1, 1, 1);
}
