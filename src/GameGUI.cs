/*
 * Drives the in-game HUD through the stages reported by GameBehaviour's static stage events. While
 * looking for a bank it shows one arrow per point of interest. While running it shows an arrow
 * toward the nearest highway end. During hacking it opens the lock mini game, whose completion
 * calls Hacked to move to Running. ShowWin and ShowLose close a round once and pay and log the
 * results; the win screen then chains into the double-credits purchase and the weighted bonus
 * draw. Continue and Exit both leave through the loading screen to scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using DalriVex.Center;

public class GameGUI: MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null once this object is gone; the delayed
    /// first-launch callback in StopHacking reaches this object through it.
    /// </summary>
    public static GameGUI instance;
    /// <summary>
    /// Raised while the exit dialog or a first-launch assistant message is open and lowered when
    /// they close; this class only writes it.
    /// </summary>
    public bool blockMove;
    public bool endGame;

    public GameObject topPanel;
    public GameObject winPrefab;
    public GameObject bonusPrefab;
    public GameObject losePrefab;

    public Animator exitWindow;
    public Button exitButton;
    
    public Canvas winCanvas;
    public Camera winCanvasCamera;
    public Text softCurrency;
    public Text fuel;

    public GameObject[] bonuses;
    public int[] bonusesChances;

    /// <summary>
    /// Entry i pairs with GameBehaviour.instance.PoiGameObjects[i]; UpdateArrows reads both lists
    /// by the same index.
    /// </summary>
    private List<Image> bankArrows;
    private GameObject exitArrow;
    private GameObject endLevelGo;

    /// <summary>
    /// A deferred LINQ query, so each enumeration in UpdateArrows filters the world's streets
    /// afresh instead of reading a stored list.
    /// </summary>
    private IEnumerable<Street> cachedHighways;

    void Awake()
    {
        // The subscriptions to the static events need the matching removals in OnDestroy, or the
        // static delegates would keep calling handlers on a destroyed object.
        instance = this;
        bankArrows = new List<Image>();
        GameBehaviour.OnStageEnter += GameBehaviour_OnStageEnter;
        GameBehaviour.OnStageExit += GameBehaviour_OnStageExit;
    }

    public void HideTopPanel()
    {
        topPanel.SetActive(false);
    }

    public void ShowTopPanel()
    {
        topPanel.SetActive(true);
    }

    public void UpdateTopPanel()
    {
        // Credits include the round's pending bonusGold so the panel shows the total the player
        // would bank; with no GameBehaviour only the wallet balance is shown.
        softCurrency.text = (Wallet.Soft + (GameBehaviour.instance != null ? GameBehaviour.instance.bonusGold : 0)).ToString();
        // Any fuel above 999999 is displayed as the infinity sign instead of its number.
        fuel.text = Wallet.Fuel > 999999 ? "∞" : Wallet.Fuel.ToString();
    }

    void OnDestroy()
    {
        instance = null;
        GameBehaviour.OnStageEnter -= GameBehaviour_OnStageEnter;
        GameBehaviour.OnStageExit -= GameBehaviour_OnStageExit;
    }

    void GameBehaviour_OnStageExit(GameBehaviour.GameStage oldStage)
    {
        // Bank arrows are removed on leaving either LookForBank or Running, so none outlive those
        // two stages.
        if (oldStage == GameBehaviour.GameStage.LookForBank)
        {
            DestroyBankArrows();
        }
        if (oldStage == GameBehaviour.GameStage.Running)
        {
            DestroyBankArrows();
        }
        if (oldStage == GameBehaviour.GameStage.Hacking)
        {
            StopHacking();
        }
    }

    /// <summary>
    /// Skill buttons are shown in the two moving stages and hidden in Hacking and End, where the
    /// mini game or the end screen take over.
    /// </summary>
    void GameBehaviour_OnStageEnter(GameBehaviour.GameStage oldStage, GameBehaviour.GameStage newStage)
    {
        // On enter to: 
        if (newStage == GameBehaviour.GameStage.LookForBank)
        {
            BottomSkills.Instance.Show();
            SpawnBankArrows();
        }
        if (newStage == GameBehaviour.GameStage.Running)
        {
            SpawnExitArrow();
            BottomSkills.Instance.Show();
        }
        if (newStage == GameBehaviour.GameStage.Hacking)
        {
            BottomSkills.Instance.Hide();
            StartHacking();
        }
        if (newStage == GameBehaviour.GameStage.End)
        {
            DestroyExitArrow();
            BottomSkills.Instance.Hide();
        }
    }

    void DestroyBankArrows()
    {
        foreach (var a in bankArrows)
        {
            Destroy(a.gameObject);
        }
        bankArrows.Clear();
    }

    void SpawnBankArrows()
    {
        // Clearing first keeps the list one-to-one with PoiGameObjects even if the stage is
        // entered twice. Prefabs are numbered from 1, so three points load bankArrow1 to
        // bankArrow3.
        DestroyBankArrows();
        for (var x = 0; x < GameBehaviour.instance.PoiGameObjects.Length; x++)
        {
            var go = Instantiate(Resources.Load("GUI/Prefabs/bankArrow" + (x + 1).ToString())) as GameObject;
            go.transform.SetParent(transform);
            go.transform.localScale = Vector3.one;
            bankArrows.Add(go.GetComponent<Image>());
        }
    }

    void DestroyExitArrow()
    {
        Destroy(exitArrow);
        exitArrow = null;
    }

    void SpawnExitArrow()
    {
        exitArrow = Instantiate(Resources.Load("GUI/Prefabs/exit")) as GameObject;
        exitArrow.transform.SetParent(transform);
        exitArrow.transform.localScale = Vector3.one;
        cachedHighways = GameBehaviour.instance.world.Streets.Where(s => s.size == Street.StreetSize.Highway);
    }

    LockGame miniGame;

    void StartHacking()
    {
        HideTopPanel();
        Fader.instance.SetAlpha(0.5f);
        var locksMiniGameGo = Instantiate(Resources.Load("GUI/Prefabs/locksMiniGame")) as GameObject;
        // Passing false keeps the prefab's local layout instead of preserving its world position
        // under the GUI canvas.
        locksMiniGameGo.transform.SetParent(transform, false);
        miniGame = locksMiniGameGo.GetComponent<LockGame>();
        // The difficulty is the enum value 3 minus StageValue, so a StageValue of 1 selects enum
        // value 2.
        miniGame.difficulty = (LockGame.DifficultyEnum) (3 - GameBehaviour.instance.StageValue);
        // The mini game calls Hacked when it ends, which hands its BonusTime to GameBehaviour and
        // moves to Running.
        miniGame.onEndGame = Hacked;

        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch)
        {
            Assistant.Instance.Show(L.GetText("assistant_2"), true, null);
        }
    }

    void StopHacking()
    {
        ShowTopPanel();
        Fader.instance.SetAlpha(0);

        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch)
        {
            // On a first launch, three seconds after hacking ends the player gets one of bonus 0,
            // and movement is blocked until the assistant message is dismissed.
            instance.DelayExecution(3f, () =>
            {
                Wallet.SetBonusCount(0, 1);
                BottomSkills.Instance.UpdateButtons();

                instance.blockMove = true;
                Assistant.Instance.Show(
                    L.GetText("assistant_4"),
                    false,
                    () =>
                    {
                        instance.blockMove = false;
                    }
                );

                BottomSkills.Instance.GoTop();
            });
        }
    }

    void Hacked()
    {
        // StageValue is overwritten with the mini game's BonusTime before the stage change.
        GameBehaviour.instance.StageValue = miniGame.BonusTime;
        GameBehaviour.instance.SetStage(GameBehaviour.GameStage.Running);
    }

    /// <summary>
    /// Each listener is removed before it is added, so reopening the dialog never stacks duplicate
    /// handlers on the same buttons.
    /// </summary>
    void BuyX2()
    {
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "buy_x2");
        endLevelGo.transform.FindChild("msgbox_buy_x2/Close").GetComponent<Button>().onClick.RemoveListener(BuyX2Nope);
        endLevelGo.transform.FindChild("msgbox_buy_x2/Close").GetComponent<Button>().onClick.AddListener(BuyX2Nope);
        endLevelGo.transform.FindChild("msgbox_buy_x2/layout/NO").GetComponent<Button>().onClick.RemoveListener(BuyX2Nope);
        endLevelGo.transform.FindChild("msgbox_buy_x2/layout/NO").GetComponent<Button>().onClick.AddListener(BuyX2Nope);
        endLevelGo.transform.FindChild("msgbox_buy_x2/layout/YES").GetComponent<Button>().onClick.RemoveListener(BuyX2Yes);
        endLevelGo.transform.FindChild("msgbox_buy_x2/layout/YES").GetComponent<Button>().onClick.AddListener(BuyX2Yes);
        endLevelGo.transform.FindChild("msgbox_buy_x2/layout/YES/Text").GetComponent<Text>().text =
            DalriVex.Center.SGIAP.GetPrice("credits", "$2");

        endLevelGo.transform.FindChild("msgbox_buy_x2").GetComponent<Animator>().SetTrigger("open");
    }

    void BuyX2Nope()
    {
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, "buy_x2");
        endLevelGo.transform.FindChild("msgbox_buy_x2").GetComponent<Animator>().SetTrigger("close");
    }

    void BuyX2Yes()
    {
        SGIAP.Buy("credits", false, (result, product, error) =>
        {
            SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "buy_x2");
            // A purchase that fails because the item is already owned counts as success, so an
            // owner still gets the doubled payout.
            if (!result && error.IndexOf("Item Already Owned")>=0)
                result = true;

            if (result)
            {
                endLevelGo.transform.FindChild("Buttons/x2").gameObject.SetActive(false);
                Wallet.CreditsX2 = true;
                // ShowWin already paid this amount once without doubling, and adding it again here
                // doubles it. With reward 100, bonusGold 20 and skill level 5, 120 +
                // (int)(120*5*0.04) = 144 is added, and the ticker runs from 144 to 288.
                int amount = GameBehaviour.instance.rewards[GameBehaviour.instance.chosenReward] + GameBehaviour.instance.bonusGold;
                amount += (int)(amount * Skills.GetSkillLevel(2) * 0.04f);
                Wallet.Soft += amount;
                endLevelGo.GetComponentInChildren<LabelTicker>().Animate(amount, amount*2, 0.1f, "₡{0}");
            }
            // The dialog closes whether or not the purchase went through.
            endLevelGo.transform.FindChild("msgbox_buy_x2").GetComponent<Animator>().SetTrigger("close");
        }, "default");
    }

    /// <summary>
    /// Shared by ShowWin and ShowLose. It adds this round's distance to the running total saved
    /// under the distance key and reports whole kilometres, truncated, so 2500 units gives 2.
    /// </summary>
    void EndGame()
    {
        int oldDistance = PlayerPrefs.GetInt("distance", 0);
        oldDistance += (int)Player.instance.distancePassed;
        PlayerPrefs.SetInt("distance", oldDistance);
        PlayerPrefs.Save();

        var km = (int)(Player.instance.distancePassed / 1000);
        SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_ID_MILES", km, 4000);
        Debug.LogFormat("Miles passed: " + km);
        SGAnalytics.NewDesignEvent("gained_miles", km);
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "miles", km);
    }

    public void ShowWin()
    {
        // Win and lose both end in the End stage, so whichever comes first in a round is the only
        // one processed.
        if (GameBehaviour.instance.Stage == GameBehaviour.GameStage.End)
            return;

        // The game canvas is hidden and the win camera enabled; Continue reverses both.
        GetComponent<Canvas>().enabled = false;
        winCanvasCamera.enabled = true;

        Wallet.ReportWin();

        Wallet.LastWin = true;

        EndGame();

        if (PoliceController.instance != null && PoliceController.instance.IsAtLeastOneinAlarm)
        {
            SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_POLICE_ALARM", true);
        }


        MusicController.Instance.StopMusic();
        MusicController.Instance.Play("win");

        if (!GameBehaviour.instance.bonusesUsed)
            SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_NO_BONUSES", true);

        if (!GameBehaviour.instance.alarmRaised)
            SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID_NO_ALARM", true);

        Fader.instance.SetMode(Fader.FaderModeEnum.Fader);
        Fader.instance.SetAlpha(0.75f);

        GameBehaviour.instance.SetStage(GameBehaviour.GameStage.End);

        endLevelGo = Instantiate(winPrefab);
        endLevelGo.transform.SetParent(winCanvas.transform, false);
        endLevelGo.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        endLevelGo.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        endLevelGo.transform.FindChild("Buttons/Continue").GetComponent<Button>().onClick.AddListener(ShowBonus);
        endLevelGo.transform.FindChild("Buttons/x2").GetComponent<Button>().onClick.AddListener(BuyX2);
        endLevelGo.transform.FindChild("frame/innerFrame/Text").GetComponent<Text>().text = string.Empty;
        if (Wallet.CreditsX2)
        {
            endLevelGo.transform.FindChild("Buttons/x2").gameObject.SetActive(false);
        }

        // The payout is the chosen bank reward plus bonusGold, plus 4 percent per level of skill
        // 2, doubled when CreditsX2 is owned. With 100, 20 and level 5 that is 144, or 288 with
        // CreditsX2.
        var gold = GameBehaviour.instance.rewards[GameBehaviour.instance.chosenReward] + GameBehaviour.instance.bonusGold;
        gold += (int)(gold * Skills.GetSkillLevel(2) * 0.04f);
        if (Wallet.CreditsX2)
            gold *= 2;
        Wallet.Soft += gold;
        endLevelGo.GetComponentInChildren<LabelTicker>().Animate(0, gold, 0.1f, "₡{0}");

        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "game", gold);
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "chosen_bank_progress_" + GameBehaviour.instance.chosenReward);

        HideTopPanel();
        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.FirstLaunch)
            Assistant.Instance.NextState();

        if (PoliceController.instance != null)
            PoliceController.instance.Clear();
    }

    public void ShowLose()
    {
        if (GameBehaviour.instance.Stage == GameBehaviour.GameStage.End)
            return;

        EndGame();

        Wallet.ReportLose();
        Wallet.LastWin = false;

        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, "game");
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, "chosen_bank_progress_" + GameBehaviour.instance.chosenReward);
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, "alarm");
        MusicController.Instance.StopMusic();
        MusicController.Instance.Play("lose");
        GameBehaviour.instance.SetStage(GameBehaviour.GameStage.End);

        Fader.instance.SetMode(Fader.FaderModeEnum.Fader);
        Fader.instance.SetAlpha(0.75f);

        var go = Instantiate(losePrefab);
        go.transform.SetParent(transform, false);
        go.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        go.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        // The whole lose overlay is a button, so any tap leaves through Continue.
        go.GetComponent<Button>().onClick.AddListener(Continue);
        HideTopPanel();

        if (PoliceController.instance != null)
            PoliceController.instance.Clear();
    }

    public void ShowBonus()
    {
        SGAnalytics.NewDesignEvent("show_bonus_game");
        // The win panel is replaced, so from here on endLevelGo refers to the bonus panel whose
        // children BonusClick and OneMoreClick look up.
        Destroy(endLevelGo);
      
        endLevelGo = Instantiate(bonusPrefab);
        endLevelGo.transform.SetParent(winCanvas.transform, false);
        endLevelGo.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        endLevelGo.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        endLevelGo.transform.FindChild("frame/Image").GetComponent<Button>().onClick.AddListener(BonusClick);
        endLevelGo.transform.FindChild("Buttons/OneMore").GetComponent<Button>().onClick.AddListener(OneMoreClick);
        endLevelGo.transform.FindChild("Buttons/Next").GetComponent<Button>().onClick.AddListener(Continue);
    }

    bool oneMoreClicked;

    public void OneMoreClick()
    {
        // Set before the video plays, so the delayed callback in BonusClick never brings the
        // OneMore button back, whatever the ad result.
        oneMoreClicked = true;
        SGAds.ShowVideo(true, result =>
        {
            // Only a finished video re-arms the prize image for a second draw and hides Next until
            // that draw completes; OneMore is removed in every case.
            if (result == UnityEngine.Advertisements.ShowResult.Finished)
            {
                endLevelGo.transform.FindChild("frame/Image").GetComponent<Button>().interactable = true;
                endLevelGo.GetComponent<Animator>().SetTrigger("goidle");
                endLevelGo.transform.FindChild("Buttons/Next").localScale = Vector3.zero;

                SGAnalytics.NewDesignEvent("show_bonus_game_second");
            }
            endLevelGo.transform.FindChild("Buttons/OneMore").gameObject.SetActive(false);
        });
    }

    public void BonusClick()
    {
        // Builds a weighted pool that holds each prefab as many times as its chance, read from
        // bonusesChances at the same index. Chances {3, 1} give a four-entry pool in which the
        // first bonus wins three times in four.
        var pool = new List<GameObject>();
        for (var i = 0 ; i < bonuses.Length ; i++)
        {
            pool.AddRange(Enumerable.Repeat(bonuses[i], bonusesChances[i]));
        }

        var r = new System.Random();
        var id = r.Next(0, pool.Count);
        var prize = pool[id];

        SGAnalytics.NewDesignEvent("bonus_win:" + prize.name);

        // Rewards are chosen by prefab name; a name not listed here still shows its prefab but
        // grants nothing.
        switch (prize.name)
        {
            case "bonus1":
                 Wallet.SetBonusCount(0, Wallet.GetBonusCount(0)+1);
                break;

            case "bonus2":
                Wallet.SetBonusCount(1, Wallet.GetBonusCount(1)+1);
                break;

            case "bonus3":
                 Wallet.SetBonusCount(2, Wallet.GetBonusCount(2)+1);
                break;

            case "fuel":
                Wallet.Fuel += 2;
                break;

            case "x2":
                Wallet.Soft += 200;
                break;
        }

        var container = endLevelGo.transform.FindChild("frame/Image/PrizeContainer");
        // Each shown prize is renamed bonus, which lets a second draw find and replace the
        // previous one.
        var old = container.FindChild("bonus");
        if (old != null)
        {
            Destroy(old.gameObject);
        }
        var go = Instantiate(prize);
        go.name = "bonus";
        go.transform.SetParent(container, false);
        go.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        go.GetComponent<RectTransform>().offsetMax = Vector2.zero;

        endLevelGo.GetComponent<Animator>().SetTrigger("open");
        // The image stays non-interactive until OneMoreClick re-enables it after a finished video.
        endLevelGo.transform.FindChild("frame/Image").GetComponent<Button>().interactable = false;

        // Half a second after the reveal Next appears, and OneMore appears too if no extra draw
        // was used yet and a video is ready.
        DelayExecution(0.5f, () =>
        {
            if (!oneMoreClicked && SGAds.IsVideoReady(true))
                endLevelGo.transform.FindChild("Buttons/OneMore").localScale = Vector3.one;

            endLevelGo.transform.FindChild("Buttons/Next").localScale = Vector3.one;
        });
    }

    public void DelayExecution(float delay, Action action)
    {
        // The coroutine runs on this component, so pending actions stop if its GameObject is
        // deactivated or destroyed.
        StartCoroutine(Coroutine(delay, action));
    }

    private static IEnumerator Coroutine(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    public void Continue()
    {
        GetComponent<Canvas>().enabled = true;
        winCanvasCamera.enabled = false;
        // The load of scene 0 is handed to Loading as its callback and starts once the loading
        // label has finished rendering.
        Loading.Instance.Show(true, () => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0));
    }

    public void ShowExitConfirm()
    {
        blockMove = true;
        exitButton.interactable = false;
        exitWindow.SetTrigger("open");
        // SetAsLastSibling draws the dialog above the other GUI children.
        exitWindow.transform.SetAsLastSibling();
    }

    public void CloseExitConfirm()
    {
        blockMove = false;
        exitButton.interactable = true;
        exitWindow.SetTrigger("close");
    }

    public void Exit()
    {
        BottomSkills.Instance.Hide();
        Loading.Instance.Show(true, () => UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0));
    }

    void Start()
    {
        Wallet.WasInGame = true;
        UpdateTopPanel();
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            ShowExitConfirm();
        }
        UpdateArrows();
    }

    void UpdateArrows()
    {
        // No arrow is updated until a Player exists.
        if (Player.instance == null)
            return;

        // Arrows sit on a circle of radius 600 * 0.25 = 150 around this object's origin.
        float radius = 600;

        var playerPos = Player.instance.transform.localPosition;
        for (var i = 0; i < bankArrows.Count; i++)
        {
            var poiPos = GameBehaviour.instance.PoiGameObjects[i].transform.localPosition;
            var vector = poiPos - playerPos;

            // Within 30 units of its point the arrow is hidden.
            if (vector.magnitude < 30)
            {
                bankArrows[i].enabled = false;
            }
            else
            {
                bankArrows[i].enabled = true;
                RectTransform t = bankArrows[i].GetComponent<RectTransform>();

                vector = vector.normalized;
                // Vector3.Angle is unsigned, so the angle from forward (z) is negated when the
                // target lies to the right, which gives a clockwise rotation. A target straight to
                // the right gives 90, negated to -90, which places the arrow at (cos 0, sin 0) *
                // 150 = (150, 0).
                float angle1 = Vector3.Angle(vector.normalized, Vector3.forward);
                float angle2 = Vector3.Angle(vector.normalized, Vector3.right);
                if (angle2 < 90)
                    angle1 *= -1;

                t.localRotation = Quaternion.Euler(0, 0, angle1);
                t.localPosition = new Vector3(Mathf.Cos((angle1 + 90) * Mathf.Deg2Rad) * radius*0.25f, Mathf.Sin((angle1 + 90) * Mathf.Deg2Rad) * radius * 0.25f, 0);
            }
        }

        // Exit
        if (exitArrow != null)
        {
            // Picks the highway whose nearer endpoint is closest to the player, and the following
            // lines target that endpoint.
            var street = cachedHighways.OrderBy(s=>
                Mathf.Min(Vector2.Distance(Player.instance.Position2d, new Vector2(s.x0, s.y0)),
                Vector2.Distance(Player.instance.Position2d, new Vector2(s.x1, s.y1)))).FirstOrDefault();
            Vector2 pos;
            if(Vector2.Distance(Player.instance.Position2d, new Vector2(street.x0, street.y0)) <
                Vector2.Distance(Player.instance.Position2d, new Vector2(street.x1, street.y1)))
                pos = new Vector2(street.x0, street.y0);
            else
                pos = new Vector2(street.x1, street.y1);

            var vector = pos - Player.instance.Position2d;
            
            if (vector.magnitude < 30)
            {
                exitArrow.SetActive(false);
            }
            else
            {
                exitArrow.SetActive(true);
                RectTransform t = exitArrow.GetComponent<RectTransform>();

                vector = vector.normalized * Mathf.Min(Screen.width, Screen.height);
                float angle1 = Vector2.Angle(vector.normalized, Vector2.up);
                float angle2 = Vector2.Angle(vector.normalized, Vector2.right);
                if (angle2 < 90)
                    angle1 *= -1;

                t.localRotation = Quaternion.Euler(0, 0, angle1);
                t.localPosition = new Vector3(Mathf.Cos((angle1 + 90) * Mathf.Deg2Rad) * radius * 0.25f, Mathf.Sin((angle1 + 90) * Mathf.Deg2Rad) * radius * 0.25f, 0);
            }
        }
    }
}
