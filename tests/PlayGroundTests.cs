/*
 * Plays the game through GameHost as a user would. The arguments pick the mode: normal with a
 * level number, daily, or fetched with a puzzle file and an id. Each Run command (touch cells,
 * release, click a button, close a dialog with a detail, wait seconds, adhide) returns the text
 * screen, and the asserts search it for the title, grid rows, answer slots, buttons, prompts,
 * dialogs, screens and log lines. The hint count, saved data and log are static and shared by
 * every test, so Start clears them first and the assembly attribute keeps tests from running side
 * by side.
 */
using System.IO;
using RalbeVex.Public;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job played through the host, as a user types it.
public class PlayGroundTests
{
    /// <summary>
    /// Each solution lists its words split by |, each word as row and column pairs: Level1 is two
    /// words of two cells within rows and columns 0 to 1, Level3 three of three within 0 to 2, and
    /// Level5 four of four within 0 to 3.
    /// </summary>
    private const string Level1 = "0 0 0 1|1 0 1 1";
    private const string Level3 = "1 0 0 1 1 2|1 0 2 0 1 1|1 2 2 2 2 1";
    private const string Level5 = "3 0 2 0 3 1 2 2|0 3 1 2 2 3 3 3|3 1 3 2 3 3 2 2|2 0 2 1 3 0 3 1";
    /// <summary>
    /// One solution for each daily level, picked by CurrentDailyLevel - 1, so DailyLevel only
    /// covers daily levels 1 and 2.
    /// </summary>
    private static readonly string[] Daily = { "2 0 1 0 0 0|1 1 0 1 0 2|2 1 2 2 1 2", "1 0 0 0 0 1|2 0 2 1 1 1|0 2 1 2 2 2" };

    private static GameHost Start(params string[] args)
    {
        // 3 is the count the hint asserts start from, as in btn_Hint (3) and the 4 that AddHint
        // expects.
        HintMgr.hintCount = 3;
        AY_Data.values.Clear();
        Debug.lines.Clear();
        return new GameHost(args);
    }

    private static string Puzzle()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "{ \"words\": [\"hi\", \"ok\"], \"map\": \"HIOK\" }");
        return file;
    }

    // Swipes each word (cells as row and column pairs, words split by |) and releases; returns the last screen.
    private static string Play(GameHost host, string words)
    {
        string shown = null;
        foreach (string cells in words.Split('|'))
        {
            host.Run("touch " + cells);
            // Only the screen after the last release is kept; each release counts as a try, as
            // Tries 2 after Level1 shows.
            shown = host.Run("release");
        }
        return shown;
    }

    [Fact]
    public void OpenNormalLevel()
    {
        // Level 3 is expected as Classic - 1 with TOP, WIN and SIT on a 3 by 3 grid and three
        // hints; level 1 as Starter - 1 with nothing after solved:.
        string shown = Start("normal", "3").Show();
        Assert.Contains("title: Classic - 1 | solved: 61.25% solved", shown);
        Assert.Contains("   T  I  S \n   W  P  N \n   O  T  I \n  answer: ___\n", shown);
        Assert.Contains("btn_Hint (3)", shown);
        Assert.Contains("analytics level begin 3 size 3 words TOP,WIN,SIT", shown);
        Assert.Contains("title: Starter - 1 | solved: \n", Start("normal", "1").Show());
    }

    [Fact]
    public void SwipeWord()
    {
        var host = Start("normal", "3");
        // 1 0 is W and 2 2 is not next to it, so with 0 1 (I) the title is expected to read WI,
        // leaving 2 2 out.
        host.Run("touch 1 0 2 2");
        string shown = host.Run("touch 0 1");
        Assert.Contains("title: WI |", shown);
        Assert.Contains("log: sound OnClickCB/1", shown);
        // Adding N at 1 2 and releasing finds WIN: its cells empty and the letters above drop, so
        // column 0 becomes . T O and the top row is left empty.
        shown = Play(host, "1 2");
        Assert.Contains("   .  .  . \n   T  P  S \n   O  T  I \n  answer: ___\n  answer: WIN\n", shown);
        Assert.Contains("log: sound OnCBToHP/1", shown);
        // TP is not an answer, so the grid stays and the title keeps TP, then fades to alpha 0 and
        // empties within 1.5 seconds.
        shown = Play(host, "1 0 1 1");
        Assert.Contains("   .  .  . \n   T  P  S \n   O  T  I \n  answer: ___\n  answer: WIN\n", shown);
        Assert.Contains("title: TP |", shown);
        Assert.Contains("title:  (alpha 0.00)", host.Run("wait 1.5"));

        var big = Start("normal", "5");
        // A 15-cell swipe on level 5 is expected to show shortened, with ... between its ends.
        Assert.Contains("title: LANSON...AMNOWOI |", big.Run("touch 0 0 0 1 0 2 0 3 1 3 1 2 1 1 1 0 2 0 2 1 2 2 2 3 3 3 3 2 3 1"));
    }

    [Fact]
    public void WinNormalLevel()
    {
        var host = Start("normal", "1");
        // Solving level 1 in two swipes opens the win dialog with Tries 2; closing it and waiting
        // one second should load Starter - 2, a 2 by 2 grid, without the dialog.
        Assert.Contains("dialog: WinSubLevelDialog {\"Level\":1,\"MapSize\":0,\"Tries\":2,\"IsNewLevel\":true,\"IsMainLevelFinished\":false", Play(host, Level1));
        host.Run("close 0");
        Assert.Contains("title: Starter - 2 |", host.Run("wait 1"));
        Assert.Contains("   C  A \n   E  K \n", host.Show());
        Assert.DoesNotContain("WinSubLevelDialog", host.Show());

        // Starter - 2 is one four-cell word, and closing its dialog is expected to lead to
        // WinMainLevelScreen, not to another level.
        Play(host, "0 0 0 1 1 1 1 0");
        host.Run("close 0");
        Assert.Contains("screen: WinMainLevelScreen", host.Show());

        host = Start("normal", "5");
        // Level 5 counts as the last level: its dialog carries IsAllLevelFinished and closing it
        // shows FinishGameScreen.
        Assert.Contains("\"IsAllLevelFinished\":true", Play(host, Level5));
        host.Run("close 0");
        Assert.Contains("screen: FinishGameScreen", host.Show());
    }

    [Fact]
    public void DailyLevel()
    {
        var host = Start("daily");
        Assert.Contains("title: Daily Puzzle |", host.Show());
        Assert.Contains("dialog: FinishDailyDialog", Play(host, Daily[GameApp.levelMgr.CurrentDailyLevel - 1]));
        Assert.Contains("screen: HomeScreen", host.Run("close 0"));
    }

    [Fact]
    public void SharedPuzzle()
    {
        // Close detail 1 goes on to CreatePuzzleScreen and 0 goes home; the win dialog carries the
        // id 42 from the arguments as Level.
        foreach (var (detail, screen) in new[] { ("1", "CreatePuzzleScreen"), ("0", "HomeScreen") })
        {
            var host = Start("fetched", Puzzle(), "42");
            Assert.Contains("title: Shared Puzzle |", host.Show());
            Assert.Contains("dialog: FinishCreatePuzzleDialog {\"Level\":42", Play(host, Level1));
            Assert.Contains("screen: " + screen, host.Run("close " + detail));
        }
    }

    [Fact]
    public void Hint()
    {
        var host = Start("normal", "3");
        // A hint on level 3 fills the first letter of one answer (the T of TOP), drops the count
        // from 3 to 2, shows the reveal effect and leaves the board usable.
        string shown = host.Run("click btn_Hint");
        Assert.Contains("answer: T__\n", shown);
        Assert.Contains("btn_Hint (2)", shown);
        Assert.Contains("effect: letter reveal particle", shown);
        Assert.True(host.core.interactable);

        var tutorial = Start("normal", "1");
        // On tutorial level 1 a hint fills no letter and uses none.
        Assert.Contains("answer: __\n  answer: __\n", tutorial.Run("click btn_Hint"));
        Assert.Equal(3, HintMgr.hintCount);
    }

    [Fact]
    public void HintButtonsFollowTheCount()
    {
        var host = Start("normal", "4");
        // Three hints on level 4 complete EAT and use up the count, so the button shows as
        // HintOver (0).
        host.Run("click btn_Hint");
        host.Run("click btn_Hint");
        string shown = host.Run("click btn_Hint");
        Assert.Contains("answer: EAT\n", shown);
        Assert.Contains("HintOver (0)", shown);
        Assert.Equal(0, HintMgr.hintCount);
        // After a swipe the empty hint button is expected as btn_MoreHint; it opens MoreHintDialog
        // until both share flags are saved as set, then ShopDialog.
        shown = Play(host, "0 0 1 1 1 0");
        Assert.Contains("btn_MoreHint", shown);
        Assert.Contains("dialog: MoreHintDialog", host.Run("click btn_MoreHint"));
        AY_Data.Set("apprecorder", "FBShare", true);
        AY_Data.Set("apprecorder", "TwitterShare", true);
        Assert.Contains("dialog: ShopDialog", host.Run("click btn_MoreHint"));
    }

    [Fact]
    public void AddHint()
    {
        // One added hint raises the count from 3 to 4.
        Assert.Contains("btn_Hint (4)", Start("normal", "3").Run("click btn_AddHint"));
    }

    [Fact]
    public void ReloadAndStuck()
    {
        var host = Start("normal", "3");
        // Finding SIT first (0 2, 0 1, 0 0) is expected to leave the level unsolvable: the reload
        // button spins and a stuck prompt shows.
        string shown = Play(host, "0 2 0 1 0 0");
        Assert.Contains("btn_Reload (rotating)", shown);
        Assert.Contains("prompts: stuck", shown);
        host.Run("click btn_Reload");
        // One second after reload the full grid and three empty answers are back, with the prompt
        // cleared.
        shown = host.Run("wait 1");
        Assert.Contains("   T  I  S \n   W  P  N \n   O  T  I \n  answer: ___\n  answer: ___\n  answer: ___\n", shown);
        Assert.Contains("buttons: btn_Reload btn_Hint", shown);
        Assert.Contains("prompts:\n", shown);
        // The same dead end again spins reload but no longer prompts; after another reload Level3
        // still wins.
        shown = Play(host, "0 2 0 1 0 0");
        Assert.Contains("btn_Reload (rotating)", shown);
        Assert.Contains("prompts:\n", shown);
        host.Run("click btn_Reload");
        Assert.Contains("dialog: WinSubLevelDialog", Play(host, Level3));
    }

    [Fact]
    public void Help()
    {
        var host = Start("normal", "3");
        // Help opens on level 3 but not on level 4 after these three swipes.
        Assert.Contains("dialog: HelpDialog", host.Run("click btn_Help"));
        host = Start("normal", "4");
        Play(host, "0 0 1 1 1 0|2 0 2 1 2 2|2 2 1 2 2 1");
        Assert.DoesNotContain("HelpDialog", host.Run("click btn_Help"));
    }

    [Fact]
    public void Back()
    {
        // Back leads to SubLevelScreen from a normal level and home from daily and shared puzzles;
        // after a win it stays and moves to Starter - 2 without the dialog.
        Assert.Contains("screen: SubLevelScreen", Start("normal", "3").Run("click btn_Back"));
        Assert.Contains("screen: HomeScreen", Start("daily").Run("click btn_AndroidBack"));
        Assert.Contains("screen: HomeScreen", Start("fetched", Puzzle(), "7").Run("click btn_Back"));
        var host = Start("normal", "1");
        Play(host, Level1);
        string shown = host.Run("click btn_Back");
        Assert.Contains("screen: PlayGroundScreen", shown);
        Assert.DoesNotContain("WinSubLevelDialog", shown);
        Assert.Contains("title: Starter - 2 |", shown);
    }

    [Fact]
    public void TutorialLevel()
    {
        var host = Start("normal", "1");
        string shown = host.Show();
        // The tutorial prompt marks a cell as (G) and the hint button shows no count; a partial
        // swipe clears the prompt, and a reload brings it back within half a second.
        Assert.Contains("prompts: tutorial: Find the words: go up", shown);
        Assert.Contains("(G)", shown);
        Assert.Contains("btn_Hint\n", shown);
        Assert.Contains("prompts:\n", Play(host, "0 0 0 1"));
        host.Run("click btn_Reload");
        shown = host.Run("wait 0.5");
        Assert.Contains("prompts: tutorial", shown);
        Assert.Contains("(G)", shown);
    }

    [Fact]
    public void TapInsteadOfSwipe()
    {
        var host = Start("normal", "3");
        // A tap with no swipe opens SwipeDialog only the first time and is never counted as a try.
        Assert.Contains("dialog: SwipeDialog", Play(host, "0 0"));
        host.Run("close 0");
        Assert.DoesNotContain("SwipeDialog", Play(host, "0 0"));
        Assert.Equal(0, host.core.TryPressCount);
    }

    [Fact]
    public void ConditionEvents()
    {
        var host = Start("normal", "1");
        // Level 1 opens HowToPlayDialog first, and the tutorial prompt shows after a swipe and a
        // close; SizeMentionDialog is expected on level 3 but not on level 4.
        Assert.Contains("dialog: HowToPlayDialog", host.Show());
        Play(host, "0 0 0 1");
        Assert.Contains("prompts: tutorial", host.Run("close 0"));
        Assert.Contains("dialog: SizeMentionDialog", Start("normal", "3").Show());
        Assert.DoesNotContain("SizeMentionDialog", Start("normal", "4").Show());
    }

    [Fact]
    public void AdBanner()
    {
        var host = Start("normal", "1");
        Play(host, Level1);
        // Closing the level 1 win dialog shows the banner and the level 3 one hides it; a banner
        // hide in the middle of a swipe on the next grid drops the swipe, leaving the grid
        // unchanged and counting no try.
        Assert.Contains("log: ad banner show default", host.Run("close 0"));
        host = Start("normal", "3");
        Play(host, Level3);
        Assert.Contains("log: ad banner hide", host.Run("close 0"));
        host.Run("wait 1");
        host.Run("touch 0 0 1 1 2 2");
        string shown = host.Run("adhide");
        Assert.Contains("   E  N  U \n   T  A  S \n   T  O  P \n", shown);
        Assert.Equal(0, host.core.TryPressCount);
    }

    [Fact]
    public void LeaveTheScreen()
    {
        var host = Start("normal", "1");
        // Leaving in the middle of a swipe resets the title to empty at full alpha, hides the
        // tutorial prompt and clears the swipe, and one second later no cells have been shown.
        Play(host, "0 0 1 1");
        host.Run("click btn_Back");
        Assert.Equal("", host.title.text);
        Assert.Equal(1f, host.title.color.a);
        Assert.False(host.tutorialPrompt.gameObject.activeSelf);
        Assert.Empty(host.core.simulated);
        host.Run("wait 1");
        Assert.Equal(0, host.core.shownCells);
    }
}
