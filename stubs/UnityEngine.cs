// Stand-in for the Unity engine (UnityEngine): only the members the game calls, with a frame loop on
// simulated time that the host steps, so runs and tests repeat.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

public class Object
{
    public string name;

    /// <summary>
    /// Unity names the copy with (Clone) and copies its children and transform values; this stub
    /// keeps the name, gives a fresh transform with no children, and shares reference fields
    /// between copies.
    /// </summary>
    public static GameObject Instantiate(GameObject original)
    {
        var copy = new GameObject(original.name);
        foreach (var c in original.components)
        {
            if (c != original.transform)
                c.CloneTo(copy);
        }
        return copy;
    }

    /// <summary>
    /// Unity destroys the object, which then equals null; this stub only deactivates and unparents
    /// it, and accepts only GameObjects.
    /// </summary>
    public static void DestroyObject(Object obj)
    {
        var go = (GameObject)obj;
        go.SetActive(false);
        go.transform.SetParent(null);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<RectTransform>();
    }

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T();
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() where T : class
    {
        foreach (var c in components)
        {
            if (c is T t)
                return t;
        }
        return null;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    internal void CloneTo(GameObject go)
    {
        var c = (Component)MemberwiseClone();
        c.gameObject = go;
        go.components.Add(c);
    }
}

public class Transform : Component
{
    /// <summary>
    /// Unlike Unity, position and localPosition are separate fields that neither parents nor
    /// SetParent keep in step.
    /// </summary>
    public Vector3 position, localPosition, localEulerAngles;
    public Vector3 localScale = Vector3.one;
    public Transform parent { get; private set; }
    public readonly List<Transform> children = new List<Transform>();

    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta;

    // Corners from the bottom left, clockwise, around the position.
    public void GetWorldCorners(Vector3[] corners)
    {
        // Unlike Unity, pivot, rotation and scale are ignored.
        float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
        corners[0] = new Vector3(position.x - w, position.y - h, position.z);
        corners[1] = new Vector3(position.x - w, position.y + h, position.z);
        corners[2] = new Vector3(position.x + w, position.y + h, position.z);
        corners[3] = new Vector3(position.x + w, position.y - h, position.z);
    }
}

public class MonoBehaviour : Component
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine { routine = routine };
        Time.running.Add(c);
        c.Resume();
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
            routine.done = true;
    }
}

public class Coroutine
{
    internal IEnumerator routine;
    internal int wakeAt;
    internal bool done;

    // Runs to the next yield: null waits one frame, WaitForSeconds its time.
    internal void Resume()
    {
        if (done || !routine.MoveNext())
        {
            done = true;
            return;
        }
        // A yielded Coroutine waits one frame here, while Unity waits for it to finish.
        var wait = routine.Current as WaitForSeconds;
        wakeAt = Time.ms + (wait == null ? 1 : (int)Math.Round(wait.seconds * 1000));
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// The frame loop: each Step advances the simulated clock by one frame and resumes every coroutine
// whose wait is over.
public static class Time
{
    public const int frameMs = 20;
    internal static int ms;
    internal static List<Coroutine> running = new List<Coroutine>();
    public static float time => ms / 1000f;
    public static float deltaTime => frameMs / 1000f;

    public static void Step()
    {
        ms += frameMs;
        foreach (var c in running.ToArray())
        {
            if (!c.done && c.wakeAt <= ms)
                c.Resume();
        }
        running.RemoveAll(c => c.done);
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 1000 / frameMs); i++)
            Step();
    }

    // A new scene: the coroutines of the last one are gone.
    public static void Reset() => running.Clear();
}

public class ParticleSystem : MonoBehaviour
{
    public class MainModule
    {
        public float duration = 1f;
    }

    public MainModule main = new MainModule();
    public bool isPlaying = true;

    public void Stop() => isPlaying = false;
}

public static class Debug
{
    public static readonly List<string> lines = new List<string>();
    public static void Log(object message) => lines.Add(message.ToString());
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
}
