// Stand-in for Unity's events (UnityEngine.Events): UnityAction and UnityEvent with 0, 1 and 2 arguments.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

public class UnityEventBase<TAction> where TAction : Delegate
{
    protected readonly List<TAction> listeners = new List<TAction>();
    public void AddListener(TAction call) => listeners.Add(call);
    public void RemoveListener(TAction call) => listeners.Remove(call);
}

public class UnityEvent : UnityEventBase<UnityAction>
{
    public void Invoke()
    {
        foreach (var call in listeners.ToArray())
            call();
    }
}

public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
{
    public void Invoke(T0 arg0)
    {
        foreach (var call in listeners.ToArray())
            call(arg0);
    }
}

public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
{
    public void Invoke(T0 arg0, T1 arg1)
    {
        foreach (var call in listeners.ToArray())
            call(arg0, arg1);
    }
}
