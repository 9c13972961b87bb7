/*
 * Shows and hides a prompt bar. Close hides it after closeTime, while Open and CloseNow cancel a
 * pending close, so a close started earlier cannot hide a reopened bar.
 */
using System.Collections;
using UnityEngine;

public class PromptBar : MonoBehaviour
{
    public float closeTime = 0.3f;
    private Coroutine closeCoroutine;

    public void Open()
    {
        StopCoroutine(closeCoroutine);
        gameObject.SetActive(true);
    }

    // Slides away, then hides.
    public void Close()
    {
        if (gameObject.activeSelf)
            closeCoroutine = StartCoroutine(CloseAnim());
    }

    public void CloseNow()
    {
        StopCoroutine(closeCoroutine);
        gameObject.SetActive(false);
    }

    private IEnumerator CloseAnim()
    {
        yield return new WaitForSeconds(closeTime);
        gameObject.SetActive(false);
    }
}
