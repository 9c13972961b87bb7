using UnityEngine;
using UnityEngine.UI;

// Scales the title down so that a long word still fits its width.
public class TitleSizeAnim : MonoBehaviour, ITitleAnim
{
    public int maxLetters = 10;

    public void AnimWithSize()
    {
        int length = GetComponent<Text>().text.Length;
        float scale = length > maxLetters ? (float)maxLetters / length : 1f;
        transform.localScale = new Vector3(scale, scale, 1);
    }
}
