/*
 * Spins its object clockwise by speed degrees each second. The rotation field is non-null only
 * between StartRotate and StopRotate, and the host reads that as rotating.
 */
using System.Collections;
using UnityEngine;

public class RotationAnim : MonoBehaviour
{
    public float speed = 180f;
    public Coroutine rotation;

    public void StartRotate()
    {
        StopCoroutine(rotation);
        rotation = StartCoroutine(Rotate());
    }

    public void StopRotate(bool reset)
    {
        StopCoroutine(rotation);
        rotation = null;
        if (reset)
            transform.localEulerAngles = Vector3.zero;
    }

    private IEnumerator Rotate()
    {
        while (true)
        {
            transform.localEulerAngles = new Vector3(0, 0, (transform.localEulerAngles.z - speed * Time.deltaTime) % 360);
            yield return null;
        }
    }
}
