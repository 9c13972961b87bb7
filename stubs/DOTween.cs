// Stand-in for DOTween (DG.Tweening): the fade of a text, run by the frame loop.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

public class Tweener
{
    internal MonoBehaviour target;
    internal Coroutine coroutine;
}

public static class TweenExtensions
{
    public static Tweener DOFade(this Text text, float to, float duration)
    {
        var tween = new Tweener { target = text };
        tween.coroutine = text.StartCoroutine(Fade(text, text.color.a, to, duration));
        return tween;
    }

    // Like the real one, killing a tween that was never made does nothing.
    public static void Kill(this Tweener tween)
    {
        tween?.target.StopCoroutine(tween.coroutine);
    }

    private static IEnumerator Fade(Text text, float from, float to, float duration)
    {
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            var c = text.color;
            c.a = from + (to - from) * t / duration;
            text.color = c;
            yield return null;
        }
        var end = text.color;
        end.a = to;
        text.color = end;
    }
}
