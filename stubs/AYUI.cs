// Stand-in for the AYUI UI framework (AYUI.UIFrame): screens, dialogs, named events and the ad banner fit,
// written from the calls of the game.
using System.Collections;
using System.Collections.Generic;
using RalbeVex.Public;
using UnityEngine;
using UnityEngine.Events;

namespace AYUI.UIFrame;

public enum AY_ViewType
{
    Screen,
    Dialog
}

public class AY_ViewManager
{
    public string currentScreenName;
    public AY_ScreenView currentScreen;
    public readonly List<AY_DialogView> dialogs = new List<AY_DialogView>();
    private readonly Dictionary<string, AY_ScreenView> screens = new Dictionary<string, AY_ScreenView>();
    private readonly Dictionary<string, UnityEvent> events = new Dictionary<string, UnityEvent>();

    public void Register(AY_ScreenView screen)
    {
        screen.viewManager = this;
        screens[screen.viewName] = screen;
    }

    // The current screen exits, then the named one is shown; a name with no screen only changes the name.
    public void GotoScreen(string name, Hashtable effect, object args = null)
    {
        Debug.Log("screen " + name);
        currentScreen?.Exit();
        currentScreenName = name;
        screens.TryGetValue(name, out currentScreen);
        currentScreen?.Enter(args);
    }

    public void GotoScreenBack(string name, Hashtable effect) => GotoScreen(name, effect);

    public AY_DialogView PopupDialogByDef(string name, object args = null)
    {
        var dialog = new GameObject(name).AddComponent<AY_DialogView>();
        dialog.args = args;
        dialog.viewManager = this;
        dialogs.Add(dialog);
        return dialog;
    }

    public AY_DialogView GetDialog(string name) => dialogs.FindLast(d => d.gameObject.name == name);

    public void AddListener(string eventName, UnityAction action)
    {
        if (!events.ContainsKey(eventName))
            events[eventName] = new UnityEvent();
        events[eventName].AddListener(action);
    }

    public void RemoveListener(string eventName, UnityAction action) => events.GetValueOrDefault(eventName)?.RemoveListener(action);

    // How a service (the ads, say) raises a named event.
    public void DispatchEvent(string eventName) => events.GetValueOrDefault(eventName)?.Invoke();

    public static void ShowMessage(string title, string text) => Debug.Log("message " + title + ": " + text);
}

public class AY_DialogView : MonoBehaviour
{
    public UnityEvent<int> onBeginClose = new UnityEvent<int>();
    public UnityEvent<int> onClose = new UnityEvent<int>();
    public int closeDetail;
    public bool closing;
    public bool interactable = true;
    public bool ignoreParentInteractable;
    public object args;
    internal AY_ViewManager viewManager;
    private bool cancelled, closed;

    public void SetIgnoreParentInteractable(bool ignore) => ignoreParentInteractable = ignore;

    public void CancelClose() => cancelled = true;

    // The dialog's own close (its button or back): listeners of onBeginClose may cancel it.
    public void Close(int detail)
    {
        closing = true;
        closeDetail = detail;
        cancelled = false;
        onBeginClose.Invoke(detail);
        if (!cancelled)
            CloseNow();
    }

    internal void CloseNow()
    {
        if (closed)
            return;
        closed = true;
        viewManager.dialogs.Remove(this);
        gameObject.SetActive(false);
        onClose.Invoke(closeDetail);
    }
}

public class AY_ScreenView : MonoBehaviour
{
    public const string SUB_VIEW_OPEN = "sub_view_open";
    public const string SUB_VIEW_CLOSE = "sub_view_close";
    public const string SCREEN_FORWARD = "screen_forward";
    public const string SCREEN_BACK = "screen_back";

    public AY_ViewManager viewManager;
    public ADBannerMode adBannerMode = ADBannerMode.show;
    public readonly Dictionary<string, UnityAction> BtnActions = new Dictionary<string, UnityAction>();
    private float disabledUntil;

    public string viewName => gameObject.name;
    public bool disabled => Time.time < disabledUntil;

    public virtual void OnInit() => AY_AdsUtils.onBannerHide = OnAdBannerHide;
    public virtual void OnLoad(object args) { }
    public virtual void OnUninit() { }
    public virtual void OnEnterEnd() { }
    public virtual void OnExitBegin() { }
    protected virtual void InitButton() { }

    // Shown: each time, from OnInit to OnEnterEnd.
    internal void Enter(object args)
    {
        BtnActions.Clear();
        OnInit();
        InitButton();
        OnLoad(args);
        OnEnterEnd();
    }

    internal void Exit()
    {
        OnExitBegin();
        OnUninit();
    }

    // A click on button btn_X runs its action, unless the screen is disabled.
    public void Click(string button)
    {
        if (!disabled && BtnActions.TryGetValue(button, out var action))
            action();
    }

    public void SetDisable(float seconds) => disabledUntil = Time.time + seconds;

    public void WaitForSecondsDo(float seconds, UnityAction action) => StartCoroutine(Wait(new WaitForSeconds(seconds), 1, action));

    public void WaitForFramesDo(int frames, UnityAction action) => StartCoroutine(Wait(null, frames, action));

    private IEnumerator Wait(WaitForSeconds wait, int times, UnityAction action)
    {
        for (int i = 0; i < times; i++)
            yield return wait;
        action();
    }

    public AY_DialogView AddView(AY_ViewType type, string name, Hashtable effect, object args) => viewManager.PopupDialogByDef(name, args);

    public void CloseView(AY_DialogView view, bool animated, Hashtable effect) => view.CloseNow();

    public Hashtable GetEffectParam(string to, string from, string type) => GetEffectParam(to, from, 0, type);

    public Hashtable GetEffectParam(string to, string from, int index, string type) =>
        new Hashtable { ["to"] = to, ["from"] = from, ["index"] = index, ["type"] = type };

    public virtual void FitAdBanner(bool forAlreadyShow = false) { }
    protected virtual void OnAdBannerHide() { }
    public virtual float GetAdBannerMaxHeight() => 0f;
    public ADBannerMode GetAdBannerMode() => adBannerMode;
}
