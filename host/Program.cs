// The Unity player's part: builds the scene as Unity would load it, starts the game through GameApp,
// steps the frames, turns typed commands into touches, clicks and dialog closes, and prints the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using AYUI.UIFrame;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives a PlayGroundScreen with no player: the constructor fills its private fields and starts a
/// level, Run turns one text command into input, and Show prints the state as text.
/// </summary>
public class GameHost
{
    /// <summary>
    /// Printed by Run for an empty line or an unknown command.
    /// </summary>
    public const string Help = "commands: touch ROW COL [ROW COL ...] | release | click btn_NAME | close DETAIL | adhide | wait SECONDS | quit";
    public readonly AY_ViewManager viewManager = new AY_ViewManager();
    public readonly PlayGroundScreen screen;
    public readonly CoreController core;
    public readonly Text title, solved, hintCount, noHintCount, tutorialText;
    public readonly GameObject hint, hintOver, moreHint, reload;
    public readonly PromptBar stuckPrompt, tutorialPrompt;

    public GameHost(params string[] args)
    {
        // The clock is static and shared by the whole process, so it is reset before anything is
        // built.
        Time.Reset();
        // The object name is the screen's viewName; Register files the screen under it, and
        // GameApp.Start goes to "PlayGroundScreen" by that name.
        screen = new GameObject("PlayGroundScreen").AddComponent<PlayGroundScreen>();
        core = Add<CoreController>("m_CoreController", "Core");
        title = Add<Text>("m_TitleText", "Title");
        Set("m_TitleAnim", title.gameObject.AddComponent<TitleSizeAnim>());
        Obj("m_TitleImage", "TitleImage");
        solved = Add<Text>("m_SolvedText", "Solved");
        // The prompts start hidden; Show lists them only once the game activates them.
        stuckPrompt = Add<PromptBar>("m_StuckPrompt", "StuckPrompt", false);
        tutorialPrompt = Add<PromptBar>("m_TutorialPrompt", "TutorialPrompt", false);
        tutorialText = Add<Text>("m_TutorialBarText", "TutorialBarText");
        reload = Obj("m_ReloadButton", "btn_Reload");
        reload.AddComponent<RotationAnim>();
        hint = Obj("m_HintButton", "btn_Hint");
        ((RectTransform)hint.transform).sizeDelta = new Vector2(160, 80);
        hintOver = Obj("m_HintOverButton", "HintOver", false);
        moreHint = Obj("m_MoreHintButton", "btn_MoreHint", false);
        Add<Text>("m_HintBtnText", "HintLabel");
        hintCount = Add<Text>("m_HintCountText", "HintCount");
        noHintCount = Add<Text>("m_NoHintCountText", "NoHintCount");
        Set("m_RevealLetterParticle", new GameObject("RevealParticle").AddComponent<ParticleSystem>().gameObject);
        // Registering must come before GameApp.Start: GotoScreen only enters a screen it finds by
        // name, and otherwise it just changes currentScreenName.
        viewManager.Register(screen);

        // Arguments: "daily"; "fetched FILE ID" with a puzzle JSON file and its number; anything
        // else is normal mode, with the level taken from args[1] or 1. Example: "normal 5" starts
        // level 5.
        string mode = args.Length > 0 ? args[0] : "normal";
        if (mode == "daily")
        {
            GameApp.Start(viewManager, GameMode.Daily, 1);
        }
        else if (mode == "fetched")
        {
            var puzzle = new LevelInfo();
            // A missing or malformed argument throws here, outside Main's try.
            puzzle.FromJson(JSONNode.Parse(File.ReadAllText(args[1])));
            GameApp.Start(viewManager, GameMode.Fetched, 1, puzzle, int.Parse(args[2]));
        }
        else
        {
            GameApp.Start(viewManager, GameMode.Normal, args.Length > 1 ? int.Parse(args[1]) : 1);
        }
        Time.Run(1f);
    }

    // A new GameObject, or a component on one, set into the screen's [SerializeField] field.
    private GameObject Obj(string field, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        Set(field, go);
        return go;
    }

    private T Add<T>(string field, string name, bool active = true) where T : Component, new()
    {
        T c = new GameObject(name).AddComponent<T>();
        c.gameObject.SetActive(active);
        Set(field, c);
        return c;
    }

    private void Set(string field, object value)
    {
        // GetField with these flags finds only fields declared on PlayGroundScreen itself. A name
        // it lacks returns null, and SetValue then throws while the host is built.
        typeof(PlayGroundScreen).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, value);
    }

    public string Run(string line)
    {
        // Empty entries are dropped, so extra spaces between numbers do no harm.
        string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // touch, release and click reach the game only while the play screen is current and not
        // disabled; close, adhide and wait always act.
        bool playing = viewManager.currentScreen == screen && !screen.disabled;
        // With no level, n is 0 and every touch fails the bounds check.
        int n = core.levelInfo?.mapSize ?? 0;
        switch (p.FirstOrDefault())
        {
            case "touch":
                // Numbers are read in row/column pairs, and an odd one left at the end is ignored.
                // Example on a 4×4 board: "touch 1 2" presses cell 1*4 + 2 = 6.
                for (int i = 1; i + 1 < p.Length; i += 2)
                {
                    int row = int.Parse(p[i]), col = int.Parse(p[i + 1]);
                    if (playing && row < n && col < n)
                        core.OnCharPressed(row * n + col);
                    // A step is taken after every pair, even an ignored one, so each touch lands
                    // on its own frame.
                    Time.Step();
                }
                break;
            case "release":
                // Releasing with check true makes the game test the swiped word.
                if (playing)
                    core.OnFinishSelect(true);
                break;
            case "click":
                if (playing)
                    screen.Click(p[1]);
                break;
            case "close":
                // Closes the most recently opened dialog with the given detail; with no dialog
                // open, nothing happens.
                viewManager.dialogs.LastOrDefault()?.Close(int.Parse(p[1]));
                break;
            case "adhide":
                // Raises the event that the ad service would send when an interstitial hides.
                viewManager.DispatchEvent("adinterstitial_hide");
                break;
            case "wait":
                // Invariant culture, so "0.5" parses whatever the machine's locale is.
                Time.Run(float.Parse(p[1], CultureInfo.InvariantCulture));
                break;
            default:
                return Help;
        }
        // Each handled command then runs 0.3 s, so short animations and delayed actions finish
        // before the print.
        Time.Run(0.3f);
        return Show();
    }

    public string Show()
    {
        var sb = new StringBuilder();
        // The name is printed even when no registered screen carries it.
        sb.AppendLine("screen: " + viewManager.currentScreenName);
        if (viewManager.currentScreen == screen)
            ShowPlayGround(sb);
        foreach (var d in viewManager.dialogs)
            sb.AppendLine($"dialog: {d.gameObject.name} {(d.args == null ? "" : JsonSerializer.Serialize(d.args, new JsonSerializerOptions { IncludeFields = true }))}");
        foreach (var l in Debug.lines)
            sb.AppendLine("log: " + l);
        // Logs are drained on each print, so every output shows only what was logged since the
        // last one.
        Debug.lines.Clear();
        return sb.ToString();
    }

    private void ShowPlayGround(StringBuilder sb)
    {
        int n = core.levelInfo?.mapSize ?? 0;
        // Alpha is shown only while the title is partly transparent.
        sb.AppendLine($"title: {title.text}{(title.color.a < 1 ? $" (alpha {title.color.a:0.00})" : "")} | solved: {solved.text}");
        for (int r = 0; core.letters != null && r < n; r++)
        {
            sb.Append("  ");
            for (int c = 0; c < n; c++)
            {
                int i = r * n + c;
                // Cells at or past shownCells print as empty during the entrance and exit
                // animations. Example: n = 3 and shownCells = 4 show row 0 in full and only the
                // first cell of row 1.
                char ch = i < core.shownCells ? core.letters[i] : ' ';
                // A swiped cell prints in brackets and a tutorial demo cell in parentheses; the
                // swipe wins where both apply.
                sb.Append(ch == ' ' ? " . " : core.selected.Contains(i) ? $"[{ch}]" : core.simulated.Contains(i) ? $"({ch})" : $" {ch} ");
            }
            sb.AppendLine();
        }
        for (int w = 0; core.levelInfo != null && w < core.levelInfo.words.Length; w++)
            sb.AppendLine("  answer: " + string.Concat(core.GetAnswerBoxes(w).Select(b => b.text == "" ? "_" : b.text)));
        // RotationAnim.rotation is non-null only between StartRotate and StopRotate.
        sb.Append("buttons: btn_Reload" + (reload.GetComponent<RotationAnim>().rotation != null ? " (rotating)" : ""));
        sb.Append(hint.activeSelf ? " btn_Hint" + (hintCount.gameObject.activeSelf ? $" ({hintCount.text})" : "") : "");
        sb.Append(hintOver.activeSelf ? $" HintOver ({noHintCount.text})" : "");
        sb.AppendLine(moreHint.activeSelf ? " btn_MoreHint" : "");
        sb.Append("prompts:" + (stuckPrompt.gameObject.activeSelf ? " stuck" : ""));
        sb.AppendLine(tutorialPrompt.gameObject.activeSelf ? " tutorial: " + tutorialText.text : "");
        if (screen.transform.children.Any(t => t.GetComponent<ParticleSystem>()?.isPlaying == true))
            sb.AppendLine("effect: letter reveal particle");
    }

    public static void Main(string[] args)
    {
        var host = new GameHost(args);
        Console.WriteLine(host.Show());
        string line;
        // Ends at end of input or on "quit", with surrounding spaces allowed. A command that
        // throws is reported and the loop goes on.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Console.WriteLine(host.Run(line));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
