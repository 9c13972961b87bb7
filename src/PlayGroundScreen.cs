/*
 * Runs the puzzle-play screen. On load it picks level data by GameApp.Mode (normal, daily or
 * fetched puzzle), passes it to m_CoreController and subscribes to the controller's events. Those
 * handlers update the title text, the hint buttons, the prompts, the sounds and the reveal
 * particles. When the controller reports a level up, the screen blocks input, records the win
 * through player and opens a win dialog for that mode. The dialog's begin-close handler then
 * either reloads the next level in place or moves to another screen. Hint-count changes arrive
 * through HintMgr's static events, which are subscribed in OnInit and removed in OnUninit. Many
 * steps are deferred by a few frames or by the controller's character-intro time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG;
using DG.Tweening;
using SimpleJSON;
using RalbeVex.Public;
using AYUI.UIFrame;

public class PlayGroundScreen : AY_ScreenView
{
    [SerializeField]
    private CoreController m_CoreController;

    [SerializeField]
    private TitleDefault m_TitleDefault;
    /// <summary>
    /// Tag passed to levelMgr.GetSpecialMainLevelTitle, read only when m_TitleDefault is
    /// PackSpecTitle in normal mode.
    /// </summary>
    [SerializeField]
    private string m_SpecTitleTag;
    [SerializeField]
    private ITitleAnim m_TitleAnim;
    /// <summary>
    /// When false, the win-dialog close handlers run directly instead of through CloseView. For the
    /// normal win dialog this takes effect only on the screen-change path, because the reload path
    /// always animates its close.
    /// </summary>
    [SerializeField]
    private bool m_CloseWinviewOnExit = true;
    /// <summary>
    /// Decides whether InitCurrLevel fills the title with GetTitleDefault's text or clears it.
    /// </summary>
    [SerializeField]
    private bool m_ReleasedShowDfltTitle = true;
    [SerializeField]
    private GameObject m_RevealLetterParticle;
    /// <summary>
    /// Number of numbered clips in the OnClickCB sound group. It is used as a modulus in
    /// AudioOnCharClick, so it must be at least 1.
    /// </summary>
    [SerializeField]
    private int m_CharClickAudioCount = 1;
    /// <summary>
    /// Number of numbered clips in the OnCBToHP group. The last clip is kept for the final word,
    /// and the others cycle in AudioOnWordRight.
    /// </summary>
    [SerializeField]
    private int m_WordRightAudioCount = 1;

    [SerializeField]
    private GameObject m_TitleImage;
    [SerializeField]
    private Text m_TitleText;
    [SerializeField]
    private Text m_SolvedText;

    [SerializeField]
    private PromptBar m_StuckPrompt;
    [SerializeField]
    private PromptBar m_TutorialPrompt;
    [SerializeField]
    private Text m_TutorialBarText;

    [SerializeField]
    private GameObject m_ReloadButton;
    [SerializeField]
    private GameObject m_HintButton;
    [SerializeField]
    private GameObject m_HintOverButton;
    [SerializeField]
    private GameObject m_MoreHintButton;
    [SerializeField]
    private Text m_HintCountText;
    [SerializeField]
    private Text m_NoHintCountText;
    [SerializeField]
    private Text m_HintBtnText;
    /// <summary>
    /// When true, the more-hint button always opens ShopDialog and the share-record check is
    /// skipped.
    /// </summary>
    [SerializeField]
    private bool m_MoreHintBtnOpenShop;

    /// <summary>
    /// Result of the last win, set in HandleLevelUp. When the normal win dialog closes, it decides
    /// which screen follows.
    /// </summary>
    private Player.LevelWinInfo winInfo;
    /// <summary>
    /// Each of these three is non-null only while its win dialog is open. IsWinState and its two
    /// siblings test them to route the back button.
    /// </summary>
    private AY_DialogView winView;
    private AY_DialogView winDailyView;
    private AY_DialogView winFetchedView;

    private string btnClickAudio = "OnButtonClick";

    /// <summary>
    /// Level numbers parsed from the gameparams setting. On these levels the hint button does
    /// nothing, the count label is hidden and a simulated-play demo runs.
    /// </summary>
    private List<int> tutorialLevels = new List<int>();

    private Player player
    {
        get
        {
            return GameApp.player;
        }
    }

    private LevelMgr levelMgr
    {
        get
        {
            return GameApp.levelMgr;
        }
    }

    /// <summary>
    /// Parses the tutorial levels, subscribes to the hint events and the interstitial-hide message,
    /// then initializes the core controller.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();

        //初始化教学关
        string tutorialLevelsStr = AY_Data.GetString("gameparams", "tutorial_levels", ParamsUtils.GetDefault<string>("tutorial_levels"));
        // The setting is comma-separated and empty entries are dropped, so "3,,5," yields 3 and 5.
        string[] tutorialLevelsArr = tutorialLevelsStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var level in tutorialLevelsArr)
        {
            int l;
            // TryParse leaves 0 for a non-numeric entry, and that 0 is still added to the list.
            Int32.TryParse(level, out l);
            tutorialLevels.Add(l);
        }

        // OnHintCountChanged ignores the count it receives and rereads HintMgr.hintCount itself.
        HintMgr.onHintIncrease.AddListener(OnHintCountChanged);
        HintMgr.onHintDecrease.AddListener(OnHintCountChanged);

        // Paired with the RemoveListener in OnExitBegin.
        viewManager.AddListener("adinterstitial_hide", OnADMouseUp);
        m_CoreController.Init();
    }

    /// <summary>
    /// The level is initialized first, so FitAdBanner's ResetSetAnswerSort call works on the new
    /// level. StartPlay then wires the controller events.
    /// </summary>
    public override void OnLoad(System.Object args)
    {
        base.OnLoad(args);

        InitCurrLevel();

        FitAdBanner();

        StartPlay();
    }

    public override void OnUninit()
    {
        base.OnUninit();

        HintMgr.onHintIncrease.RemoveListener(OnHintCountChanged);
        HintMgr.onHintDecrease.RemoveListener(OnHintCountChanged);
    }

    /// <summary>
    /// Plays the character intro and blocks input for its whole length plus 0.1 s. With
    /// charInitTimeAll at 1.2, the tutorial demo and the condition events start after 1.3 s.
    /// </summary>
    public override void OnEnterEnd()
    {
        base.OnEnterEnd();

        m_CoreController.InitCharacters();

        float delay = m_CoreController.tweenParam.charInitTimeAll + 0.1f;
        SetDisable(delay);
        WaitForSecondsDo(delay, delegate
        {
            this.StartForTutorial();
            CheckConditionEvents();
        });
    }

    /// <summary>
    /// Closes the prompts without animation and stops the title fade and the tutorial simulation,
    /// so none of them keep running while the screen leaves.
    /// </summary>
    public override void OnExitBegin()
    {
        base.OnExitBegin();

        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.CloseNow();
        }
        if (m_TutorialPrompt != null)
        {
            m_TutorialPrompt.CloseNow();
        }
        if (pressedStrCoroutine != null)
        {
            StopStrFade();
        }

        m_CoreController.StopSimulatePlay();
        m_CoreController.PlayCharacterExitAnim();

        viewManager.RemoveListener("adinterstitial_hide", OnADMouseUp);
    }

    /// <summary>
    /// Registers handlers by button name before the base call. The on-screen back button and the
    /// Android back button both go to BtnBack.
    /// </summary>
    protected override void InitButton()
    {
        BtnActions.Add("btn_Help", OnHelpBtnClick);
        BtnActions.Add("btn_Reload", OnBtnReloadClick);
        BtnActions.Add("btn_Hint", OnBtnHintClick);
        BtnActions.Add("btn_MoreHint", OnMoreHintBtnClick);
        BtnActions.Add("btn_AddHint", OnAddHintBtnClick);
        BtnActions.Add("btn_Back", BtnBack);
        BtnActions.Add("btn_AndroidBack", BtnBack);

        base.InitButton();
    }

    #region component event handler

    /// <summary>
    /// Refreshes the hint buttons after each correct word, and dismisses the tutorial prompt if it
    /// is showing.
    /// </summary>
    private void OnWordRight()
    {
        UpdateHintButton();

        if (m_TutorialPrompt != null && m_TutorialPrompt.gameObject.activeSelf)
        {
            m_TutorialPrompt.Close();
        }
    }

    /// <summary>
    /// Spins the reload button as a cue, then lets player.ConditionEvent decide whether
    /// EventStuckMention runs under the StackMention key.
    /// </summary>
    private void OnCoreStuck()
    {
        RotationAnim reloadRotate = m_ReloadButton.GetComponent<RotationAnim>();
        if (reloadRotate != null)
        {
            reloadRotate.StartRotate();
        }
        player.ConditionEvent("StackMention", EventStuckMention);
    }

    private void OnCoreCharClickOver()
    {
        player.ConditionEvent("SwipeMention", EventSwipeMention);
    }

    /// <summary>
    /// Shows one of three hint buttons. The over button appears when the controller refuses hints,
    /// unless the level is already solved, in which case the buttons are left unchanged. The
    /// more-hint button appears when hints are allowed but the count is 0 or less. The normal
    /// button appears otherwise.
    /// </summary>
    private void UpdateHintButton()
    {
        if (!m_CoreController.CanUseHint())
        {
            if (m_CoreController.IsAllAnswerRight())
                return;
            m_HintButton.SetActive(false);
            m_HintOverButton.SetActive(true);

            string hintCountStr = AY_Localization.GetText("HintCount");
            // Falls back to a bare "{0}" format when the localization key has no text, so the
            // number still shows.
            hintCountStr = string.IsNullOrEmpty(hintCountStr) ? "{0}" : hintCountStr;
            m_NoHintCountText.text = string.Format(hintCountStr, HintMgr.hintCount.ToString());

            m_MoreHintButton.SetActive(false);
        }
        else
        {
            m_HintOverButton.SetActive(false);
            if (HintMgr.hintCount <= 0)
            {
                m_MoreHintButton.SetActive(true);
                m_HintButton.SetActive(false);
            }
            else
            {
                m_HintButton.SetActive(true);
                m_MoreHintButton.SetActive(false);
            }
        }

        // On tutorial levels the count label is hidden and the button text is centered. On other
        // levels the text moves 86 units left to make room for the count.
        if (tutorialLevels.IndexOf(m_CoreController.level) > -1)
        {
            m_HintBtnText.transform.localPosition = Vector3.zero;
            m_HintCountText.gameObject.SetActive(false);
        }
        else
        {
            m_HintBtnText.transform.localPosition = new Vector3(-86, 0, 0);
            m_HintCountText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Writes the current HintMgr count into the label using the localized HintCount format.
    /// </summary>
    private void HintCountUpdate()
    {
        string hintCountStr = AY_Localization.GetText("HintCount");
        hintCountStr = string.IsNullOrEmpty(hintCountStr) ? "{0}" : hintCountStr;
        m_HintCountText.text = string.Format(hintCountStr, HintMgr.hintCount.ToString());
    }

    private void OnHintCountChanged(int count)
    {
        HintCountUpdate();
        UpdateHintButton();
    }

    /// <summary>
    /// Adds a hint and refreshes the label. The button refresh also runs through OnHintCountChanged
    /// if HintMgr raises onHintIncrease.
    /// </summary>
    private void OnAddHintBtnClick()
    {
        HintMgr.IncreaseHint();
        HintCountUpdate();
    }

    /// <summary>
    /// Does nothing once the level is solved. Without the shop flag, MoreHintDialog is shown until
    /// both the FBShare and TwitterShare records are true, and ShopDialog from then on.
    /// </summary>
    private void OnMoreHintBtnClick()
    {
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);

        if (m_MoreHintBtnOpenShop)
        {
            viewManager.PopupDialogByDef("ShopDialog");
        }
        else
        {
            bool newSharePromote = (AY_Data.GetBool("apprecorder", "FBShare", false) && AY_Data.GetBool("apprecorder", "TwitterShare", false));
            if (!newSharePromote)
            {
                viewManager.PopupDialogByDef("MoreHintDialog");
            }
            else
            {
                viewManager.PopupDialogByDef("ShopDialog");
            }
        }
    }

    /// <summary>
    /// The click sound plays even when the hint is refused afterwards. A hint is deducted only when
    /// UseHint returns true, but both the label and the buttons are refreshed either way.
    /// </summary>
    private void OnBtnHintClick()
    {
        AY_AudioMgr.PlaySound(btnClickAudio);

        if (tutorialLevels.IndexOf(m_CoreController.level) > -1)
            return;

        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;
        if (m_CoreController.UseHint())
        {
            HintMgr.DecreaseHint(1);
        }
        HintCountUpdate();
        UpdateHintButton();
    }

    /// <summary>
    /// The prompts and the reload spin are cleared before the solved check, so they close even when
    /// the reload itself is skipped.
    /// </summary>
    private void OnBtnReloadClick()
    {
        #region stop every prompt
        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.Close();
        }
        if (m_TutorialPrompt != null && m_TutorialPrompt.gameObject.activeSelf)
        {
            m_TutorialPrompt.CloseNow();
        }
        RotationAnim reloadRotate = m_ReloadButton.GetComponent<RotationAnim>();
        if (reloadRotate != null)
        {
            reloadRotate.StopRotate(true);
        }
        #endregion
        
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;
        AY_AudioMgr.PlaySound(btnClickAudio);
        m_CoreController.Reset();

        UpdateHintButton();

        // The tutorial demo restarts only after the characters have re-entered, 0.05 s after their
        // full intro time.
        float delay = m_CoreController.tweenParam.charInitTimeAll + 0.05f;
        WaitForSecondsDo(delay, StartForTutorial);
    }

    private void OnHelpBtnClick()
    {
        if (m_CoreController.levelInfo != null && m_CoreController.IsAllAnswerRight())
            return;

        AY_AudioMgr.PlaySound(btnClickAudio);
        viewManager.PopupDialogByDef("HelpDialog");
    }

    /// <summary>
    /// Handler for the adinterstitial_hide message registered in OnInit. It passes false to the
    /// controller's OnFinishSelect.
    /// </summary>
    private void OnADMouseUp()
    {
        m_CoreController.OnFinishSelect(false);
    }
    #endregion

    #region help functions

    /// <summary>
    /// Condition events are checked in normal mode only. Each callback returns a bool to
    /// player.ConditionEvent, which decides whether it runs.
    /// </summary>
    private void CheckConditionEvents()
    {
        if (GameApp.Mode == GameMode.Normal)
        {//如果是普通关卡时会检测一些触发条件的事件
            player.ConditionEvent("NotificationRequestPop", EventNotificationRequestPop);
            player.ConditionEvent("FirstHTP", EventFirstHTP);
            player.ConditionEvent("SizeMention", EventSizeMention);
        }
    }

    /// <summary>
    /// Every listener added here has a matching RemoveListener in StopPlay. The two sound hooks are
    /// assigned directly as delegates rather than added as listeners.
    /// </summary>
    private void StartPlay()
    {
        m_CoreController.onLevelUp.AddListener(OnLevelUp);
		m_CoreController.onWordRight.AddListener(OnWordRight);
        m_CoreController.onStuck.AddListener(OnCoreStuck);
        m_CoreController.onCharClickOver.AddListener(OnCoreCharClickOver);
        m_CoreController.onLetterRevealed.AddListener(OnLetterRevealed);
        m_CoreController.onPressedStrChanged.AddListener(OnPressedStrChanged);

        m_CoreController.CharPressedSoundAction = AudioOnCharClick;
        m_CoreController.WordRightSoundAction = AudioOnWordRight;
    }

    private void StopPlay()
    {
        m_CoreController.onLevelUp.RemoveListener(OnLevelUp);
		m_CoreController.onWordRight.RemoveListener(OnWordRight);
        m_CoreController.onStuck.RemoveListener(OnCoreStuck);
        m_CoreController.onCharClickOver.RemoveListener(OnCoreCharClickOver);
        m_CoreController.onLetterRevealed.RemoveListener(OnLetterRevealed);
        m_CoreController.onPressedStrChanged.RemoveListener(OnPressedStrChanged);

        m_CoreController.UninitLevel();
    }

    /// <summary>
    /// Clears the previous level before loading a new one. In fetched mode levelId stays 1 and
    /// ifFirstGot stays true, because only the JSON comes from player.fetchedPuzzle.
    /// </summary>
    private void InitCurrLevel()
    {
        m_CoreController.UninitLevel();

        JSONNode levelJsonNode = new JSONNode();
        bool ifFirstGot = true;
        int levelId = 1;
        string solvedPercentStr = string.Empty;

        if (GameApp.Mode == GameMode.Normal)
        {
            levelJsonNode = levelMgr.GetLevelInfo("levels", player.SelectedLevel);
            levelId = player.SelectedLevel;
            ifFirstGot = player.IsNewLevel();

            float rate = levelMgr.SolvePercentGet(player.SelectedLevel);
            string percentStr = AY_Localization.GetText("PlayGround1");
            percentStr = string.IsNullOrEmpty(percentStr) ? "{0}" : percentStr;

            // The solve rate is shown with two decimals only when it is above zero, so 37.5
            // appears as "37.50" inside the localized text. A rate of zero or less leaves the
            // label empty.
            solvedPercentStr = (rate > 0) ? string.Format(percentStr, rate.ToString("f2")) : string.Empty;
        }
        else if (GameApp.Mode == GameMode.Daily)
        {
            levelJsonNode = levelMgr.GetLevelInfo("levels_daily", levelMgr.CurrentDailyLevel);
            levelId = levelMgr.CurrentDailyLevel;
            solvedPercentStr = string.Empty;
        }
        else if (GameApp.Mode == GameMode.Fetched)
        {
            levelJsonNode = player.fetchedPuzzle.ToJson();
            solvedPercentStr = string.Empty;
        }

        // 标题和解决标签
        if (m_ReleasedShowDfltTitle)
        {
            m_TitleText.text = GetTitleDefault();
        }
        else
        {
            m_TitleText.text = null;
        }
        // The image title is switched on here, and it is hidden again later once a pressed string
        // is shown.
        if (m_TitleDefault == TitleDefault.ImageTitle)
        {
            m_TitleImage.SetActive(true);
        }
        
        if (m_SolvedText != null)
        {
            m_SolvedText.text = solvedPercentStr;
        }

        m_CoreController.InitLevel(GameApp.Mode, levelJsonNode, levelId, ifFirstGot);

        LevelInfo levelInfo = m_CoreController.levelInfo;
        // The analytics index keeps the normal level number as it is, adds 990000 for daily levels
        // (daily 12 becomes 990012) and negates the fetched puzzle id.
        int levelIndex = 1;
        string levelWords = string.Empty;
        if (GameApp.Mode == GameMode.Normal)
        {
            levelIndex = levelId;
        }
        else if (GameApp.Mode == GameMode.Daily)
        {
            levelIndex = 990000 + levelId;
        }
        else if (GameApp.Mode == GameMode.Fetched)
        {
            levelIndex = player.fetchedPuzzleID_Base10 * -1;
        }
        // The words are joined with commas, so CAT and DOG become "CAT,DOG". A null or empty list
        // leaves an empty string.
        if (levelInfo.words != null && levelInfo.words.Length > 0)
        {
            levelWords = String.Join(",", levelInfo.words);
        }
        
        AY_GTA.TrackeventLevelBegin(levelIndex, levelInfo.mapSize, levelWords);

        // The answers and the hint UI are built two frames after InitLevel rather than in the same
        // frame.
        WaitForFramesDo(2, delegate
        {
            m_CoreController.InitAnswer();

            HintCountUpdate();
            UpdateHintButton();
        });
    }

    /// <summary>
    /// Acts only on normal-mode tutorial levels. It fills the tutorial bar with the original words,
    /// then opens the prompt and starts the simulated play.
    /// </summary>
    private void StartForTutorial()
    {
        //因为是在游戏外进行的模拟点字演示，所以必须等到此函数后才能进行模拟
        //初始化教学关
        if (GameApp.Mode == GameMode.Normal && tutorialLevels.IndexOf(m_CoreController.level) > -1)
        {
            if (m_TutorialBarText != null)
            {
                LevelInfo info = m_CoreController.levelInfo;
                string txt = string.Empty;
                for (int i = 0; i < info.wordsOrig.Length; i++)
                {
                    txt += info.wordsOrig[i] + " ";
                }
                // Drops the trailing space the loop adds after the last word, so "AB CD " becomes
                // "AB CD".
                txt = txt.Substring(0, txt.Length - 1);
                m_TutorialBarText.text = string.Format(AY_Localization.GetText("TutorialBar"), txt);
            }
            

            m_TutorialPrompt.Open();
            m_CoreController.StartSimulatePlay();
        }
    }

    /// <summary>
    /// In Trace mode the level JSON is parsed again into a fresh LevelInfo to read its trace. Pack
    /// titles end with " - " and the sub-level number. Fetched mode always uses the FindPuzzle1
    /// text, whatever m_TitleDefault is.
    /// </summary>
    private string GetTitleDefault()
    {
        string result = string.Empty;
        if (GameApp.Mode == GameMode.Normal)
        {
            if (m_TitleDefault == TitleDefault.Trace)
            {
                LevelInfo info = new LevelInfo();
                info.FromJson(levelMgr.GetLevelInfo("levels", player.SelectedLevel));
                result = info.trace;
            }
            else if (m_TitleDefault == TitleDefault.PackSpecTitle)
            {
                result = levelMgr.GetSpecialMainLevelTitle(m_SpecTitleTag, player.SelectedMainLevel) + " - " + player.SelectedSubLevel;
            }
            else if (m_TitleDefault == TitleDefault.ImageTitle)
            {
                result = string.Empty;
            }
            else
            {
                result = levelMgr.GetMainLevelTitle(player.SelectedMainLevel) + " - " + player.SelectedSubLevel;
            }
        }
        else if (GameApp.Mode == GameMode.Daily)
        {
            if (m_TitleDefault == TitleDefault.Trace)
            {
                LevelInfo info = new LevelInfo();
                info.FromJson(levelMgr.GetLevelInfo("levels_daily", levelMgr.CurrentDailyLevel));
                result = info.trace;
            }
            else if (m_TitleDefault == TitleDefault.ImageTitle)
            {
                result = string.Empty;
            }
            else
            {
                result = AY_Localization.GetText("DailyExercise");
            }
        }
        else if (GameApp.Mode == GameMode.Fetched)
        {
            result = AY_Localization.GetText("FindPuzzle1");
        }
        return result;
    }

    /// <summary>
    /// An empty pressed string starts the delayed fade that clears the title. A non-empty string
    /// cancels any fade, hides the title image and shows the string.
    /// </summary>
    private void OnPressedStrChanged()
    {
        string pressedString = m_CoreController.pressedString;
        if (string.IsNullOrEmpty(pressedString))
        {
            if (pressedStrCoroutine != null)
            {
                StopStrFade();
            }
            pressedStrCoroutine = StartCoroutine(PressedStrFade());
        }
        else
        {
            StopStrFade();
            if (m_TitleImage != null)
            {
                m_TitleImage.SetActive(false);
            }

            // Strings longer than 14 characters are cut to the first 6, then "...", then the last
            // 7. A 20-letter word therefore shows as 16 characters.
            if (pressedString.Length > 14)
            {
                m_TitleText.text = pressedString.Substring(0, 6) + "..." + pressedString.Substring(pressedString.Length - 7);
            }
            else
            {
                m_TitleText.text = pressedString;
            }
        }
        if (m_TitleAnim != null)
        {
            m_TitleAnim.AnimWithSize();
        }
    }

    /// <summary>
    /// Set only inside PressedStrFade, and killed in StopStrFade.
    /// </summary>
    private Tweener m_wordFadeTween;
    private Coroutine pressedStrCoroutine = null;
    /// <summary>
    /// Cancels both the tween and the coroutine, restores full alpha, clears the text and shows the
    /// image again. A caller that wants to display a string must set it after this call, as
    /// OnPressedStrChanged does.
    /// </summary>
    private void StopStrFade()
    {
        m_wordFadeTween.Kill();
        if (pressedStrCoroutine != null)
        {
            StopCoroutine(pressedStrCoroutine);
            pressedStrCoroutine = null;
        }

        Color color = m_TitleText.color;
        color.a = 1f;
        m_TitleText.text = string.Empty;
        if (m_TitleImage != null)
        {
            m_TitleImage.SetActive(true);
        }
        m_TitleText.color = color;
    }

    /// <summary>
    /// Holds the text for 1 s, fades it to transparent over 1 s, then clears it and shows the
    /// image. The alpha stays at 0 until StopStrFade restores it.
    /// </summary>
    private IEnumerator PressedStrFade()
    {
        yield return new WaitForSeconds(1f);

        m_wordFadeTween = m_TitleText.DOFade(0, 1f);

        yield return new WaitForSeconds(1f);

        m_TitleText.text = string.Empty;

        if (m_TitleImage != null)
        {
            m_TitleImage.SetActive(true);
        }
    }

    /// <summary>
    /// Cycles through clips 1 to count. With a count of 3, indices 0, 1, 2 and 3 play clips 1, 2, 3
    /// and 1.
    /// </summary>
    private void AudioOnCharClick(int index)
    {
        AY_AudioMgr.PlaySoundByUnity("OnClickCB/" + (index % m_CharClickAudioCount + 1).ToString());
    }

    /// <summary>
    /// The final word always plays the last clip. Other words cycle from index 1, so with a count
    /// of 4, index 1 plays 1, index 4 plays 4 and index 5 plays 1.
    /// </summary>
    private void AudioOnWordRight(int index, bool ifLast = false)
    {
        if (ifLast)
        {
            AY_AudioMgr.PlaySoundByUnity("OnCBToHP/" + m_WordRightAudioCount.ToString());
        }
        else
        {
            AY_AudioMgr.PlaySoundByUnity("OnCBToHP/" + ((index - 1) % m_WordRightAudioCount + 1).ToString());
        }
    }

    private bool IsFetchedWinState()
    {
        return (winFetchedView != null);
    }
    private bool IsDailyWinState()
    {
        return (winDailyView != null);
    }
    private bool IsWinState()
    {
        return (winView != null);
    }

    /// <summary>
    /// Runs after the normal win dialog has closed. If all levels are finished it goes to the
    /// finish screen. If a new level finished its main level it goes to the main-level win screen.
    /// Each test flag forces its screen and is then reset. Otherwise the next level, already loaded
    /// in OnWinViewBeginClose, replays the character intro and turns input back on afterwards.
    /// </summary>
    private void HandleWinViewClose()
    {
        if (winInfo.IsAllLevelFinished || player._win_all_panel_test)
        {//显示阿尔法版本游戏结束感谢界面
            viewManager.GotoScreen("FinishGameScreen", GetEffectParam("FinishGameScreen", viewName, 1, SCREEN_FORWARD), winInfo);
            player._win_all_panel_test = false;
        }
        else if ((winInfo.IsNewLevel && winInfo.IsMainLevelFinished) || player._win_main_panel_test)
        {//创意的主关通关面板
            viewManager.GotoScreen("WinMainLevelScreen", GetEffectParam("WinMainLevelScreen", viewName, 1, SCREEN_FORWARD), winInfo);
            player._win_main_panel_test = false;
        }
        else
        {
            m_CoreController.InitCharacters();

            float delay = m_CoreController.tweenParam.charInitTimeAll + 0.1f;
            WaitForSecondsDo(delay, delegate
            {
                m_CoreController.interactable = true;
                this.StartForTutorial();
                CheckConditionEvents();
            });
        }
    }

	/// <summary>
	/// Removes itself so it runs only once, calls CancelClose on the dialog, and then closes the
	/// dialog itself through CloseView with an effect it chooses.
	/// </summary>
	private void OnWinViewBeginClose(int detail)
	{
        winView.onBeginClose.RemoveListener(OnWinViewBeginClose);
        winView.CancelClose();

        // Declared as null first so the delegate can refer to itself and remove itself.
        UnityEngine.Events.UnityAction<int> onWinViewClose = null;
        onWinViewClose = delegate(int d)
        {
            winView.onClose.RemoveListener(onWinViewClose);
            winView = null;
            // winView is cleared before HandleWinViewClose runs eight frames later, so IsWinState
            // is already false by then.
            WaitForFramesDo(8, HandleWinViewClose);
        };

        Hashtable ht;
        bool closeAnim = true;
        // The same conditions as the screen change in HandleWinViewClose. In that case the dialog
        // closes without animation and the level is not reloaded here.
        if (winInfo.IsAllLevelFinished
            || player._win_all_panel_test
            || (winInfo.IsNewLevel && winInfo.IsMainLevelFinished)
            || player._win_main_panel_test)
        {
            ht = GetEffectParam(viewName, "WinSubLevelDialog", 1, SUB_VIEW_CLOSE);
            closeAnim = false;
        }
        else
        {
            // The next level loads while the dialog is still showing. Two frames later the banner
            // is hidden when its mode is hide or it is taller than GetAdBannerMaxHeight, shown
            // when its mode is show and it fits, and the layout is refit after that.
            InitCurrLevel();

            WaitForFramesDo(2, delegate
            {
                if (GetAdBannerMode() == ADBannerMode.hide || GetAdBannerMaxHeight() < AY_AdsUtils.GetADBannerHeight())
                {
                    AY_AdsUtils.HideADBanner();
                }
                else if (GetAdBannerMode() == ADBannerMode.show && GetAdBannerMaxHeight() >= AY_AdsUtils.GetADBannerHeight())
                {
                    AY_AdsUtils.ShowADBanner("default");
                }

                FitAdBanner();
            });

            ht = GetEffectParam(viewName, "WinSubLevelDialog", SUB_VIEW_CLOSE);
        }

        // closeAnim is always true on the reload path, so only the screen-change path can skip
        // CloseView when m_CloseWinviewOnExit is false.
        if (closeAnim || m_CloseWinviewOnExit)
        {
            winView.onClose.AddListener(onWinViewClose);
            CloseView(winView, closeAnim, ht);
        }
        else
        {
            HandleWinViewClose();
        }
	}

	/// <summary>
	/// Always records the level end and then returns to HomeScreen. When m_CloseWinviewOnExit is
	/// false, the handler is called directly with the dialog's closeDetail.
	/// </summary>
	private void OnDailyWinBeginClose(int detail)
	{
        winDailyView.onBeginClose.RemoveListener(OnDailyWinBeginClose);
        winDailyView.CancelClose();

        UnityEngine.Events.UnityAction<int> winDailyViewClose = null;
        winDailyViewClose = delegate(int d)
        {
            winDailyView.onClose.RemoveListener(winDailyViewClose);

            TrackLevelEnd();

            viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, 1, SCREEN_BACK));
            winDailyView = null;
        };
        if (m_CloseWinviewOnExit)
        {
            winDailyView.onClose.AddListener(winDailyViewClose);
            CloseView(winDailyView, true, GetEffectParam(viewName, "FinishDailyDialog", 1, SUB_VIEW_CLOSE));
        }
        else
        {
            winDailyViewClose(winDailyView.closeDetail);
        }
	}

	/// <summary>
	/// Unlike the other two handlers, this one does not call CancelClose. The detail given to
	/// begin-close, not the one the close handler receives, picks the destination: 1 goes to
	/// CreatePuzzleScreen and anything else goes home. BtnBack passes 0.
	/// </summary>
	private void OnFetchedWinBeginClose(int detail)
	{
        winFetchedView.onBeginClose.RemoveListener(OnFetchedWinBeginClose);

        UnityEngine.Events.UnityAction<int> winFetchedViewClose = null;
        winFetchedViewClose = delegate(int d)
        {
            winFetchedView.onClose.RemoveListener(winFetchedViewClose);

            TrackLevelEnd();

            if (detail == 1)
            {
                viewManager.GotoScreen("CreatePuzzleScreen", GetEffectParam("CreatePuzzleScreen", viewName, 1, SCREEN_FORWARD), null);
            }
            else
            {
                viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, 1, SCREEN_BACK));
            }
            winFetchedView = null;
        };
        if (m_CloseWinviewOnExit)
        {
            winFetchedView.onClose.AddListener(winFetchedViewClose);
            CloseView(winFetchedView, true, GetEffectParam(viewName, "FinishCreatePuzzleDialog", 1, SUB_VIEW_CLOSE));
        }
        else
        {
            winFetchedViewClose(winFetchedView.closeDetail);
        }
	}

    /// <summary>
    /// The first argument is 2 in every mode. Normal mode reports the main and selected level,
    /// while daily and fetched report the map size and 0.
    /// </summary>
    private void TrackLevelEnd()
    {
        if (m_CoreController.gameMode == GameMode.Normal)
        {
            AY_GTA.TrackeventLevelEnd(2, player.SelectedMainLevel, m_CoreController.TryPressCount, player.SelectedLevel);
        }
        else if (m_CoreController.gameMode == GameMode.Daily)
        {
            AY_GTA.TrackeventLevelEnd(2, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount, 0);
        }
        else if (m_CoreController.gameMode == GameMode.Fetched)
        {
            AY_GTA.TrackeventLevelEnd(2, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount, 0);
        }
    }

    /// <summary>
    /// Records the win with player for the current mode and opens the matching dialog. Each
    /// dialog's onBeginClose leads to one of the three handlers above.
    /// </summary>
    private void HandleLevelUp()
    {
        if (m_CoreController.gameMode == GameMode.Normal)
        {
            winInfo = player.HandleNormalLevelUp(m_CoreController.TryPressCount);

            winView = AddView(AY_ViewType.Dialog, "WinSubLevelDialog",
                                GetEffectParam("WinSubLevelDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winView.SetIgnoreParentInteractable(true);
            winView.onBeginClose.AddListener(OnWinViewBeginClose);
        }
        else if (m_CoreController.gameMode == GameMode.Daily)
        {
            winInfo = player.HandleDailyLevelWin(m_CoreController.level, m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount);

            winDailyView = AddView(AY_ViewType.Dialog, "FinishDailyDialog",
                                GetEffectParam("FinishDailyDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winDailyView.SetIgnoreParentInteractable(true);
            winDailyView.onBeginClose.AddListener(OnDailyWinBeginClose);
        }
        else if (m_CoreController.gameMode == GameMode.Fetched)
        {
            winInfo = player.HandleFetchedLevelWin(m_CoreController.levelInfo.mapSize, m_CoreController.TryPressCount);

            winFetchedView = AddView(AY_ViewType.Dialog, "FinishCreatePuzzleDialog",
                                GetEffectParam("FinishCreatePuzzleDialog", viewName, SUB_VIEW_OPEN), winInfo) as AY_DialogView;
            winFetchedView.SetIgnoreParentInteractable(true);
            winFetchedView.onBeginClose.AddListener(OnFetchedWinBeginClose);
        }
    }

    /// <summary>
    /// Blocks input at once and stops any title fade, then defers the win handling by two frames.
    /// </summary>
    private void OnLevelUp()
	{
        m_CoreController.interactable = false;

		if (pressedStrCoroutine != null)
		{
			StopStrFade();
		}

        WaitForFramesDo(2, HandleLevelUp);
	}

    /// <summary>
    /// Records the level end first, then leaves to the screen that fits the mode.
    /// </summary>
    private void HandleBack()
    {
        TrackLevelEnd();

        if (m_CoreController.gameMode == GameMode.Normal)
        {
            viewManager.GotoScreen("SubLevelScreen", GetEffectParam("SubLevelScreen", viewName, SCREEN_BACK));
        }
        else if (m_CoreController.gameMode == GameMode.Daily)
        {
            viewManager.GotoScreen("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_BACK));
        }
        else if (m_CoreController.gameMode == GameMode.Fetched)
        {
            viewManager.GotoScreenBack("HomeScreen", GetEffectParam("HomeScreen", viewName, SCREEN_BACK));
        }
    }

    /// <summary>
    /// Checks in order. An open normal win dialog that is not already closing gets detail 1 and is
    /// marked as closing, so repeated presses are ignored. An open daily or fetched dialog gets
    /// detail 0. Otherwise, an interactable unsolved level is left. The click sound plays only when
    /// one of these branches ran.
    /// </summary>
    private void BtnBack()
    {
        bool hasEffect = false;

        if (IsWinState() && winView.interactable && !winView.closing)
        {
            winView.closing = true;
            winView.onBeginClose.Invoke(1);
            hasEffect = true;
        }
        else if (IsDailyWinState() && winDailyView.interactable)
        {
            winDailyView.onBeginClose.Invoke(0);
            hasEffect = true;
        }
        else if (IsFetchedWinState() && winFetchedView.interactable)
        {
            winFetchedView.onBeginClose.Invoke(0);
            hasEffect = true;
        }
        else if (m_CoreController.interactable && !m_CoreController.IsAllAnswerRight())
        {
            hasEffect = true;
            HandleBack();
        }

        if (hasEffect)
        {
            AY_AudioMgr.PlaySound(btnClickAudio);
        }
        
    }
    #endregion

    #region Event Handler

    /// <summary>
    /// Returns false once local notifications are registered, which means a count above zero.
    /// </summary>
    private bool EventNotificationRequestPop()
    {
        if (AY_Notification.IsLocalRegistered() > 0)
        {//local notification has been registered skip this event
            return false;
        }

        return true;
    }

    /// <summary>
    /// On tutorial levels the demo restarts when the how-to-play dialog closes, and the close
    /// listener removes itself.
    /// </summary>
    public bool EventFirstHTP()
    {
        AY_GTA.TrackeventTutorialView("howtoplay", "autohowtoplay");
        viewManager.PopupDialogByDef("HowToPlayDialog");

        if (GameApp.Mode == GameMode.Normal && tutorialLevels.IndexOf(m_CoreController.level) > -1)
        {
            var htpView = viewManager.GetDialog("HowToPlayDialog");
            UnityEngine.Events.UnityAction<int> OnHTPDlgClose = null;
            OnHTPDlgClose = delegate(int detail)
            {
                htpView.onClose.RemoveListener(OnHTPDlgClose);
                this.StartForTutorial();
            };
            htpView.onClose.AddListener(OnHTPDlgClose);
        }


        return true;
    }

    private bool EventSwipeMention()
    {
        AY_GTA.TrackeventTutorialView("howtoswipe", "autoswipe");
        viewManager.PopupDialogByDef("SwipeDialog");
        return true;
    }

    /// <summary>
    /// The setting has the form "m-n" and gives the previous and current pack widths. The defaults
    /// 2 and 3 apply when it has fewer than two parts, and a part that fails to parse becomes 0.
    /// The dialog shows only on a new level that moves from a width-m pack to a width-n pack. The
    /// packs list is indexed by pack number minus 1.
    /// </summary>
    private bool EventSizeMention()
    {
        if (player.TopLevel > 1)
        {
            string promptSize = AY_Data.GetString("gameparams", "level_size_prompt", ParamsUtils.GetDefault<string>("level_size_prompt"));
            string[] sizeArr = promptSize.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            int m = 2;
            int n = 3;
            if (sizeArr.Length >= 2)
            {
                Int32.TryParse(sizeArr[0], out m);
                Int32.TryParse(sizeArr[1], out n);
            }

            int currPackIdx = levelMgr.ConvertToPack(player.SelectedLevel);
            int currLevelSize = (int)levelMgr.packs[currPackIdx - 1].size.x;

            int lastPackIdx = levelMgr.ConvertToPack(player.SelectedLevel - 1);
            int lastLevelSize = (int)levelMgr.packs[lastPackIdx - 1].size.x;

            if (m_CoreController.isNewLevel && 
                lastLevelSize == m && 
                currLevelSize == n)
            {
                viewManager.PopupDialogByDef("SizeMentionDialog");

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Prefers the in-screen prompt and falls back to a global message bar when no prompt is
    /// assigned.
    /// </summary>
    private bool EventStuckMention()
    {
        AY_GTA.TrackeventTutorialView("tipstoreset", "getstuck");
        if (m_StuckPrompt != null)
        {
            m_StuckPrompt.Open();
        }
        else
        {
            AY_ViewManager.ShowMessage("Stuck", AY_Localization.GetText("StuckBar"));
        }
        return true;
    }

    /// <summary>
    /// Waits for the system's main duration, then stops the system and destroys its object.
    /// </summary>
    private IEnumerator DestroyParticleOnComplete(ParticleSystem particle)
    {
        yield return new WaitForSeconds(particle.main.duration);
        particle.Stop();
        GameObject.DestroyObject(particle.gameObject);
    }

    /// <summary>
    /// Returns half the width and half the height of the rect's world-space bounds, not a position.
    /// Corners spanning x 10 to 30 and y 5 to 15 give (10, 5).
    /// </summary>
    private Vector2 GetLetterCenter(RectTransform trans)
    {
        Vector3[] corner = new Vector3[4];
        trans.GetWorldCorners(corner);
        float left = Mathf.Min(corner[0].x, corner[2].x);
        float right = Mathf.Max(corner[0].x, corner[2].x);
        float down = Mathf.Min(corner[0].y, corner[1].y);
        float up = Mathf.Max(corner[0].y, corner[1].y);

        return new Vector2((right - left) / 2f, (up - down) / 2f);
    }

    /// <summary>
    /// Waits two frames. It then spawns the particle at the revealed answer box with z set to -1,
    /// parented to this screen, and schedules its removal.
    /// </summary>
    private IEnumerator HandleLetterRevealed(int wordIdx, int letterIdx)
    {
        yield return null;
        yield return null;

        if (m_RevealLetterParticle != null)
        {
            var answerBoxes = m_CoreController.GetAnswerBoxes(wordIdx);
            var particle = GameObject.Instantiate(m_RevealLetterParticle);
            particle.transform.SetParent(transform);
            particle.transform.position = new Vector3(answerBoxes[letterIdx].transform.position.x, 
                answerBoxes[letterIdx].transform.position.y,
                -1);
            particle.transform.localScale = Vector3.one;
            var comp = particle.GetComponent<ParticleSystem>();
            StartCoroutine(DestroyParticleOnComplete(comp));
        }

        if (m_TutorialPrompt != null && m_TutorialPrompt.gameObject.activeSelf)
        {
            m_TutorialPrompt.CloseNow();
        }
    }

    /// <summary>
    /// Input is switched off before the reveal effect starts.
    /// </summary>
    private void OnLetterRevealed(int wordIdx, int letterIdx)
    {
        m_CoreController.interactable = false;
        StartCoroutine(HandleLetterRevealed(wordIdx, letterIdx));
    }
    #endregion

    /// <summary>
    /// Re-sorts the answer layout after the base class has adjusted the screen for the banner.
    /// </summary>
    public override void FitAdBanner(bool forAlreadyShow = false)
    {
        base.FitAdBanner(forAlreadyShow);

        m_CoreController.ResetSetAnswerSort();
    }

    protected override void OnAdBannerHide()
    {
        FitAdBanner(true);
    }

    /// <summary>
    /// Space left for the banner is the controller's answer-lines height minus the hint button
    /// height, so 300 minus 120 gives 180. OnWinViewBeginClose compares the banner height against
    /// this.
    /// </summary>
    public override float GetAdBannerMaxHeight()
    {
        float hightOfButtons = m_HintButton.GetComponent<RectTransform>().sizeDelta.y;
        return m_CoreController.LastAnswerLinesHight() - hightOfButtons;
    }

    /// <summary>
    /// Chooses the source for GetTitleDefault. ImageTitle leaves the text empty and switches the
    /// title image on in InitCurrLevel. PackTitle is the fallback branch.
    /// </summary>
    public enum TitleDefault
    {
        PackTitle,
        PackSpecTitle,
        Trace,
        ImageTitle
    }
}
