// Stand-ins for the RalbeVex services (RalbeVex.Public): saved data kept in memory, localized texts read
// from Resources/texts.json, and plain stand-ins for sound, analytics, notifications and ads that log
// each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace RalbeVex.Public;

public enum ADBannerMode
{
    show,
    hide
}

public static class AY_Data
{
    public static readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public static void Set(string section, string key, object value) => values[section + "/" + key] = value.ToString();

    public static string GetString(string section, string key, string dflt) => values.GetValueOrDefault(section + "/" + key, dflt);

    public static bool GetBool(string section, string key, bool dflt) => bool.Parse(GetString(section, key, dflt.ToString()));
}

public static class AY_Localization
{
    private static Dictionary<string, string> texts;

    public static string GetText(string key)
    {
        texts ??= JsonSerializer.Deserialize<Dictionary<string, string>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "texts.json")));
        return texts.GetValueOrDefault(key);
    }
}

public static class AY_AudioMgr
{
    public static void PlaySound(string name) => Debug.Log("sound " + name);
    public static void PlaySoundByUnity(string name) => Debug.Log("sound " + name);
}

public static class AY_GTA
{
    public static void TrackeventLevelBegin(int level, int mapSize, string words) => Debug.Log($"analytics level begin {level} size {mapSize} words {words}");
    public static void TrackeventLevelEnd(int state, int pack, int tries, int level) => Debug.Log($"analytics level end {state} {pack} tries {tries} level {level}");
    public static void TrackeventTutorialView(string name, string from) => Debug.Log($"analytics tutorial {name} {from}");
}

public static class AY_Notification
{
    public static int registered;
    public static int IsLocalRegistered() => registered;
}

public static class AY_AdsUtils
{
    public static float bannerHeight = 100f;
    public static bool bannerShown;
    public static Action onBannerHide;

    public static float GetADBannerHeight() => bannerHeight;

    public static void ShowADBanner(string place)
    {
        bannerShown = true;
        Debug.Log("ad banner show " + place);
    }

    public static void HideADBanner()
    {
        bannerShown = false;
        Debug.Log("ad banner hide");
        onBannerHide?.Invoke();
    }
}
