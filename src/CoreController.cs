/*
 * Holds one level's board and the rules of play. InitLevel parses the level and sizes found and
 * revealed, InitCharacters and InitAnswer build the letter grid and the answer boxes, and
 * UninitLevel drops them all. Touches grow a path of adjacent cells through OnCharPressed.
 * OnFinishSelect matches the spelled string against the unsolved words, removes the path and lets
 * the letters above fall, then raises onLevelUp, or onStuck when a brute-force search finds no
 * order left in which to swipe the remaining words. Hints reveal letters of the first unsolved
 * word, and the tutorial demo replays a path taken from the same search; InitLevel must run before
 * any of these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The board: the letters, the player's swipes, the answer rows, hints and the tutorial demo.
public class CoreController : MonoBehaviour
{
    [Serializable]
    public class TweenParam
    {
        /// <summary>
        /// Total time of a whole cell animation, split into equal waits, one for each cell step.
        /// </summary>
        public float charInitTimeAll = 0.5f;
        /// <summary>
        /// Delay after a hint before interactable is set back to true.
        /// </summary>
        public float letterRevealTime = 0.3f;
        public float simulateStepTime = 0.4f;
    }

    public TweenParam tweenParam = new TweenParam();
    public float answerAreaTop = 300f;
    public float answerLineHeight = 60f;
    public float answerBoxWidth = 50f;

    public UnityEvent onLevelUp = new UnityEvent();
    public UnityEvent onWordRight = new UnityEvent();
    public UnityEvent onStuck = new UnityEvent();
    public UnityEvent onCharClickOver = new UnityEvent();
    public UnityEvent onPressedStrChanged = new UnityEvent();
    public UnityEvent<int, int> onLetterRevealed = new UnityEvent<int, int>();
    public UnityAction<int> CharPressedSoundAction;
    public UnityAction<int, bool> WordRightSoundAction;

    public GameMode gameMode;
    public int level;
    public bool isNewLevel;
    public LevelInfo levelInfo;
    /// <summary>
    /// Counts releases of two or more cells, right or wrong; InitLevel resets it to zero.
    /// </summary>
    public int TryPressCount;
    public string pressedString = string.Empty;
    public bool interactable = true;

    // The letters on the board row by row from the top, ' ' where a cell is empty; the first shownCells
    // of them are shown.
    public string letters;
    public int shownCells;
    /// <summary>
    /// One flag for each word, in the order of levelInfo.words.
    /// </summary>
    public bool[] found;
    /// <summary>
    /// For each word, how many of its leading letters hints have shown.
    /// </summary>
    public int[] revealed;
    /// <summary>
    /// Cell indices of the current swipe, in touch order; pressedString spells the same cells.
    /// </summary>
    public readonly List<int> selected = new List<int>();
    public readonly List<int> simulated = new List<int>();
    /// <summary>
    /// One array for each word, with one Text for each of its letters.
    /// </summary>
    private Text[][] answerBoxes = new Text[0][];
    private Coroutine simulateCoroutine;
    private Coroutine cellsCoroutine;

    public void Init()
    {
        UninitLevel();
    }

    public void InitLevel(GameMode mode, JSONNode json, int levelId, bool firstGot)
    {
        gameMode = mode;
        level = levelId;
        isNewLevel = firstGot;
        levelInfo = new LevelInfo();
        levelInfo.FromJson(json);
        // revealed is rebuilt too, so hints never carry over from one level to the next.
        found = new bool[levelInfo.words.Length];
        revealed = new int[levelInfo.words.Length];
        TryPressCount = 0;
    }

    public void UninitLevel()
    {
        StopSimulatePlay();
        // The cell animation must stop here, or it would keep setting shownCells for a board that
        // is gone.
        StopCoroutine(cellsCoroutine);
        levelInfo = null;
        found = null;
        // With letters null, OnCharPressed ignores every touch.
        letters = null;
        answerBoxes = new Text[0][];
        ClearSelection();
    }

    // The cells come in one by one over charInitTimeAll.
    public void InitCharacters()
    {
        letters = levelInfo.map;
        AnimateCells(0, letters.Length);
    }

    public void PlayCharacterExitAnim()
    {
        AnimateCells(shownCells, 0);
    }

    private void AnimateCells(int from, int to)
    {
        StopCoroutine(cellsCoroutine);
        cellsCoroutine = StartCoroutine(AnimateCellsStep(from, to));
    }

    private IEnumerator AnimateCellsStep(int from, int to)
    {
        // At least one step, so from == to still waits once and never divides by zero. Example:
        // from 0 to 16 gives 16 steps, and shownCells goes 0, 1, ..., 16 with a wait of 0.5/16 s
        // between values; from 16 to 0 gives 16 - i.
        int steps = Math.Max(1, Math.Abs(to - from));
        for (int i = 0; i <= steps; i++)
        {
            shownCells = from + (to - from) * i / steps;
            yield return new WaitForSeconds(tweenParam.charInitTimeAll / steps);
        }
    }

    public void InitAnswer()
    {
        answerBoxes = levelInfo.words.Select(w => w.Select(c => new GameObject("AnswerBox").AddComponent<Text>()).ToArray()).ToArray();
        for (int w = 0; w < answerBoxes.Length; w++)
            ShowAnswer(w);
        ResetSetAnswerSort();
    }

    public Text[] GetAnswerBoxes(int wordIdx)
    {
        return answerBoxes[wordIdx];
    }

    private void ShowAnswer(int w)
    {
        // Before InitAnswer or after UninitLevel the box array is empty, so a found word or a hint
        // changes no box.
        if (w >= answerBoxes.Length)
            return;
        for (int i = 0; i < answerBoxes[w].Length; i++)
            answerBoxes[w][i].text = found[w] || i < revealed[w] ? levelInfo.words[w][i].ToString() : string.Empty;
    }

    // One row a word, from the top of the answer area down.
    public void ResetSetAnswerSort()
    {
        for (int w = 0; w < answerBoxes.Length; w++)
        {
            for (int i = 0; i < answerBoxes[w].Length; i++)
                answerBoxes[w][i].transform.position = new Vector3(i * answerBoxWidth, answerAreaTop - (w + 1) * answerLineHeight, 0);
        }
    }

    // The room left under the last answer row.
    public float LastAnswerLinesHight()
    {
        // Example: 3 words leave 300 - 3*60 = 120.
        return answerAreaTop - answerBoxes.Length * answerLineHeight;
    }

    private bool IsNeighbour(int a, int b)
    {
        int n = levelInfo.mapSize;
        // Compares rows (a / n) and columns (a % n), so diagonals count. With n = 4, cells 5 and
        // 10 are neighbours, while cells 3 and 4 are not, even though their indices follow each
        // other.
        return Math.Abs(a / n - b / n) <= 1 && Math.Abs(a % n - b % n) <= 1;
    }

    // A touch on a cell adds it to the selection when it is the first, or a free neighbour of the last.
    public void OnCharPressed(int cell)
    {
        // Blank cells (gaps left after a fall) and cells already in the path are refused, and a
        // new cell must touch the last one.
        if (!interactable || letters == null || letters[cell] == ' ' || selected.Contains(cell)
            || (selected.Count > 0 && !IsNeighbour(selected[selected.Count - 1], cell)))
            return;
        selected.Add(cell);
        pressedString += letters[cell];
        CharPressedSoundAction?.Invoke(selected.Count - 1);
        onPressedStrChanged.Invoke();
    }

    private void ClearSelection()
    {
        selected.Clear();
        pressedString = string.Empty;
    }

    public void OnFinishSelect(bool check)
    {
        if (selected.Count == 0)
            return;
        // The path and word are copied before clearing, so onPressedStrChanged listeners already
        // see an empty selection.
        var path = selected.ToList();
        string word = pressedString;
        ClearSelection();
        onPressedStrChanged.Invoke();
        // With check false the swipe is dropped and counts as no try.
        if (!check)
            return;
        // A single cell is a click, not a try.
        if (path.Count == 1)
        {
            onCharClickOver.Invoke();
            return;
        }
        TryPressCount++;
        // Spelling follows touch order, so a reversed swipe does not match. When a word appears
        // twice, the earlier unsolved copy is taken first.
        int w = Enumerable.Range(0, found.Length).FirstOrDefault(i => !found[i] && levelInfo.words[i] == word, -1);
        if (w < 0)
            return;
        found[w] = true;
        // The board falls before the stuck check, which then searches the new board.
        letters = Fall(letters, path);
        ShowAnswer(w);
        int count = found.Count(f => f);
        WordRightSoundAction?.Invoke(count, count == found.Length);
        onWordRight.Invoke();
        if (count == found.Length)
            onLevelUp.Invoke();
        else if (!Solvable(letters, Unsolved()))
            onStuck.Invoke();
    }

    private List<string> Unsolved()
    {
        return levelInfo.words.Where((w, i) => !found[i]).ToList();
    }

    // The cells of the path go, and the letters above fall into the gaps.
    private string Fall(string board, List<int> path)
    {
        int n = levelInfo.mapSize;
        char[] cells = board.ToCharArray();
        foreach (int cell in path)
            cells[cell] = ' ';
        for (int col = 0; col < n; col++)
        {
            int to = n - 1;
            for (int row = n - 1; row >= 0; row--)
            {
                char c = cells[row * n + col];
                cells[row * n + col] = ' ';
                if (c != ' ')
                    cells[to-- * n + col] = c;
            }
        }
        return new string(cells);
    }

    // Every path of touching cells, each used once, that spells the word.
    private IEnumerable<List<int>> Paths(string board, string word, List<int> path)
    {
        if (path.Count == word.Length)
        {
            yield return path;
            yield break;
        }
        for (int cell = 0; cell < board.Length; cell++)
        {
            // Every cell is tried at each step, so the search grows quickly with board size and
            // repeated letters.
            if (board[cell] == word[path.Count] && !path.Contains(cell) && (path.Count == 0 || IsNeighbour(path[path.Count - 1], cell)))
            {
                // Each branch gets a new list, so a yielded path is not changed by later branches.
                foreach (var p in Paths(board, word, path.Append(cell).ToList()))
                    yield return p;
            }
        }
    }

    // The paths of words[i] after which some order of the other words can still be swiped.
    private IEnumerable<List<int>> SafePaths(string board, List<string> words, int i)
    {
        // Words are left out by index, so a duplicate word keeps its other copy.
        var rest = words.Where((w, k) => k != i).ToList();
        return Paths(board, words[i], new List<int>()).Where(p => Solvable(Fall(board, p), rest));
    }

    private bool Solvable(string board, List<string> words)
    {
        // Recursive with SafePaths through Fall: an empty list is solvable; otherwise some word
        // must have a path after which the rest is still solvable. Any stops at the first success.
        return words.Count == 0 || Enumerable.Range(0, words.Count).Any(i => SafePaths(board, words, i).Any());
    }

    public bool IsAllAnswerRight()
    {
        return found != null && found.All(f => f);
    }

    public bool CanUseHint()
    {
        // False when no level is loaded, every word is found, or every letter of the first
        // unsolved word is already shown.
        int w = found == null ? -1 : Array.IndexOf(found, false);
        return w >= 0 && revealed[w] < levelInfo.words[w].Length;
    }

    // Reveals the next hidden letter of the first unsolved word; input comes back when the reveal ends.
    public bool UseHint()
    {
        if (!CanUseHint())
            return false;
        int w = Array.IndexOf(found, false);
        // Post-increment: with revealed[w] at 0, letter 0 is reported and the count becomes 1.
        int letter = revealed[w]++;
        ShowAnswer(w);
        onLetterRevealed.Invoke(w, letter);
        StartCoroutine(EndReveal());
        return true;
    }

    private IEnumerator EndReveal()
    {
        yield return new WaitForSeconds(tweenParam.letterRevealTime);
        interactable = true;
    }

    // The board as it started: found words are hidden again, revealed letters stay.
    public void Reset()
    {
        ClearSelection();
        // found is cleared but revealed is kept, and InitCharacters restores the board from the
        // map and replays the entrance.
        found = new bool[found.Length];
        for (int w = 0; w < found.Length; w++)
            ShowAnswer(w);
        InitCharacters();
    }

    // The tutorial demo traces a right path of the first unsolved word, over and over.
    public void StartSimulatePlay()
    {
        StopSimulatePlay();
        simulateCoroutine = StartCoroutine(SimulatePlay());
    }

    public void StopSimulatePlay()
    {
        StopCoroutine(simulateCoroutine);
        simulated.Clear();
    }

    private IEnumerator SimulatePlay()
    {
        while (true)
        {
            var words = Unsolved();
            // Only the first unsolved word is tried; when it has no safe path, the demo ends even
            // if another word could go first.
            var path = words.Count == 0 ? null : SafePaths(letters, words, 0).FirstOrDefault();
            if (path == null)
                yield break;
            foreach (int cell in path)
            {
                simulated.Add(cell);
                yield return new WaitForSeconds(tweenParam.simulateStepTime);
            }
            simulated.Clear();
            yield return new WaitForSeconds(tweenParam.simulateStepTime);
        }
    }
}
