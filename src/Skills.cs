/*
 * Runs the skill tree. Levels are stored in PlayerPrefs as "skill_<index>", and only one upgrade
 * runs at a time, held in "upgrade_skill" and "upgrade_endtime". Upgrade spends currency and sets
 * an end time; Update watches the clock and calls DoneUpgrade once that time passes, which raises
 * the level. Select redraws the info panel and sets the upgrade button from
 * GetUpgradeButtonStatus. A watched ad can halve the remaining time or finish it, once per upgrade
 * through the Accelerated flag.
 */
using GameAnalyticsSDK;
using DalriVex.Center;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class Skills : MonoBehaviour
{
    /// <summary>
    /// skillRanks and skillMaxLevel are indexed in the same order as the grid buttons. A skill's
    /// rank multiplies both its price and its time.
    /// </summary>
    public int[] skillRanks;
    public int[] skillMaxLevel;
    public Sprite buttonSelectedSprite;
    public Sprite buttonUnselectedSprite;
    public Sprite skillDoneImage;
    public Sprite skillDoneSelectedImage;

    Button[] buttons;

    Text skillName;
    Text skillLevel;
    Text skillDescription;
    Text skillPrice;
    Text skillTime;
    Text skillTimeButton;
    Text upgradeButtonText;

    Button upgradeButton;

    /// <summary>
    /// -1 means no upgrade is running or no skill is selected.
    /// </summary>
    int upgradingSkill = -1;
    int selectedSkill = -1;
    DateTime upgradeEndTime;

    enum UpgradeButtonStatusEnum
    {
        Upgrade,
        MaxLevel,
        Finish,
        SpeedUp,
        Accelerated,
        AnotherUpgradeInProgress,
        ThisUpgradeInProgress,
        NoMoney
    }

    /// <summary>
    /// The handler added here is removed in OnDestroy, so a destroyed panel gets no translate
    /// calls.
    /// </summary>
    void Start() {
        Localization.Instance.OnTranslate += Instance_OnTranslate;
    }

    void OnDestroy()
    {
        Localization.Instance.OnTranslate -= Instance_OnTranslate;
    }

    /// <summary>
    /// Redraws the info panel in the new language. Awake has already selected skill 0, so the index
    /// is valid.
    /// </summary>
    void Instance_OnTranslate(string newLanguage)
    {
        Select(selectedSkill);
    }

    public static int GetSkillLevel(int index)
    {
        return PlayerPrefs.GetInt("skill_" + index, 0);
    }

    public static void SetSkillLevel(int index, int value)
    {
        PlayerPrefs.SetInt("skill_" + index, value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The price is (next level) × 1000 × rank. At level 2 with rank 3 it is 3 × 1000 × 3 = 9000.
    /// Past the maximum level it returns 0.
    /// </summary>
    int GetSkillNextPrice(int index)
    {
        int level = GetSkillLevel(index)+1;

        if (level > skillMaxLevel[index])
            return 0;

        return level * 1000 * skillRanks[index];
    }

    public void UpgradeButtonClick()
    {
        if (selectedSkill < 0)
            return;

        // The status is worked out again at click time, not taken from what the button last
        // showed.
        var status = GetUpgradeButtonStatus();

        if (status == UpgradeButtonStatusEnum.Upgrade)
            Upgrade(selectedSkill);

        if (status == UpgradeButtonStatusEnum.Finish)
        {
            SGAds.ShowVideo(true, result => {
                if (result == ShowResult.Finished)
                {
                    SGAnalytics.NewDesignEvent("accelerated", (float)(upgradeEndTime - DateTime.Now).TotalSeconds);
                    // Setting the end time to now lets the next Update complete the upgrade. The
                    // time is saved with the invariant culture so Awake can parse it back.
                    upgradeEndTime = DateTime.Now;
                    PlayerPrefs.SetString("upgrade_endtime", upgradeEndTime.ToString(CultureInfo.InvariantCulture));
                    PlayerPrefs.Save();
                    Accelerated = true;
                    Select(selectedSkill);

                    Wallet.UpdateSkillNotification();
                }
            });
        }

        if (status == UpgradeButtonStatusEnum.SpeedUp)
        {
            SGAds.ShowVideo(true, result => {
                if (result == ShowResult.Finished)
                {
                    SGAnalytics.NewDesignEvent("accelerated", (float)(upgradeEndTime - DateTime.Now).TotalSeconds);
                    // Halves the remaining time: 40 minutes left becomes 20.
                    upgradeEndTime = DateTime.Now.AddMilliseconds((upgradeEndTime - DateTime.Now).TotalMilliseconds / 2f);
                    PlayerPrefs.SetString("upgrade_endtime", upgradeEndTime.ToString(CultureInfo.InvariantCulture));
                    PlayerPrefs.Save();
                    // After either ad, Accelerated blocks further ads for this upgrade until
                    // DoneUpgrade clears it.
                    Accelerated = true;
                    Select(selectedSkill);

                    Wallet.UpdateSkillNotification();
                }
            });
        }
    }

    /// <summary>
    /// Stored in PlayerPrefs, so the flag survives a restart along with the upgrade it belongs to.
    /// </summary>
    bool Accelerated
    {
        get {
            return PlayerPrefs.GetInt("accelerated", 0) == 1;
        }

        set {
            PlayerPrefs.SetInt("accelerated", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    void Upgrade(int index)
    {
        SGAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "skill_"+index);

        // Subtracts the price without checking the balance here. UpgradeButtonClick calls this
        // only when the status is Upgrade, which needs Soft to be at least the price.
        Wallet.Soft -= GetSkillNextPrice(index);

        // Refreshing the top panel makes MainMenu animate the currency drop.
        MainMenu.Instance.UpdateTopPanel();

        upgradingSkill = index;
        // The duration is read while the level is still the old one, so it is the time for the
        // next level.
        upgradeEndTime = DateTime.Now + GetSkillNextTime(index);

        PlayerPrefs.SetInt("upgrade_skill", index);
        PlayerPrefs.SetString("upgrade_endtime", upgradeEndTime.ToString(CultureInfo.InvariantCulture));
        PlayerPrefs.Save();

        Wallet.UpdateSkillNotification();

        UpdateButtons();
        Select(selectedSkill);
    }

    void DoneUpgrade()
    {
        // Raises the level before upgradingSkill is reset, then saves the -1 so no upgrade resumes
        // after a restart.
        SetSkillLevel(upgradingSkill, GetSkillLevel(upgradingSkill) + 1);
        Accelerated = false;
        upgradingSkill = -1;
        UpdateButtons();
        Select(selectedSkill);

        PlayerPrefs.SetInt("upgrade_skill", upgradingSkill);
        PlayerPrefs.Save();

        Wallet.UpdateSkillNotification();

        CheckForAchievment();
    }

    TimeSpan GetSkillNextTime(int index)
    {
        // The next level picks the base time: 5 minutes for level 1 up to 8 hours for level 5,
        // multiplied by the rank. Level 3 at rank 2 gives 3600 × 2 = 7200 seconds, or 2 hours.
        int[] timeBases = new int[] { 5 * 60, 10 * 60, 60 * 60, 3 * 60 * 60, 8 * 60 * 60 }; //SEC, 5 MIN -> 8 HOURS
        int level = GetSkillLevel(index)+1;

        if(level>skillMaxLevel[index])
            return new TimeSpan();

        return new TimeSpan(0, 0, timeBases[level-1]*skillRanks[index]);
    }

    void Awake()
    {
        upgradingSkill = PlayerPrefs.GetInt("upgrade_skill", -1);
        // With no saved end time, the default is now. With "upgrade_skill" at -1, nothing is
        // pending anyway.
        upgradeEndTime = DateTime.Parse(PlayerPrefs.GetString("upgrade_endtime", DateTime.Now.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

        // The button order under tree/skillsGrid gives each skill's index.
        buttons = transform.FindChild("tree/skillsGrid").GetComponentsInChildren<Button>();

        skillName = transform.FindChild("info/skillName").GetComponent<Text>();
        skillLevel = transform.FindChild("info/Level").GetComponent<Text>();
        skillDescription = transform.FindChild("info/Description").GetComponent<Text>();
        skillPrice = transform.FindChild("info/Price/Text").GetComponent<Text>();
        skillTime = transform.FindChild("info/Time/Text").GetComponent<Text>();
        upgradeButtonText = transform.FindChild("info/Button/Text").GetComponent<Text>();
        upgradeButton = transform.FindChild("info/Button").GetComponent<Button>();

        // Select(0) makes selectedSkill valid before any translate event or click arrives.
        UpdateButtons();
        Select(0);
    }

    void CheckForAchievment()
    {
        // Returns at the first skill below its maximum, so the achievement unlocks only when every
        // skill is maxed.
        for (int i = 0; i < buttons.Length; i++)
        {
            if (GetSkillLevel(i) < skillMaxLevel[i])
                return;
        }

        SGStoreGameServices.UnlockAchievement("ACHIEVEMENT_ID", true);
    }

    void UpdateButtons()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            int level = GetSkillLevel(i);

            // A maxed skill shows "completed" and no level or price. For the upgrading skill, the
            // Price text is kept as skillTimeButton and Update writes a countdown into it.
            if (level >= skillMaxLevel[i])
            {
                buttons[i].transform.FindChild("Level").GetComponent<Text>().text = string.Empty;
                buttons[i].transform.FindChild("Price").GetComponent<Text>().text = string.Empty;
                buttons[i].transform.FindChild("Completed").GetComponent<Text>().text = L.GetText("completed");
            }
            else
            {
                buttons[i].transform.FindChild("Completed").GetComponent<Text>().text = string.Empty;

                if (upgradingSkill == i)
                {
                    buttons[i].transform.FindChild("Level").GetComponent<Text>().text = level == 0 ? "-" : level.ToString();
                    skillTimeButton = buttons[i].transform.FindChild("Price").GetComponent<Text>();
                }
                else
                {
                    buttons[i].transform.FindChild("Level").GetComponent<Text>().text = level == 0 ? "-" : level.ToString();
                    buttons[i].transform.FindChild("Price").GetComponent<Text>().text = GetSkillNextPrice(i).ToString();
                }
                    
            }
        }
    }

    void UnselectAll()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            var level = GetSkillLevel(i);

            if (level >= skillMaxLevel[i])
            {
                buttons[i].GetComponent<Image>().sprite = skillDoneImage;
            }
            else
            {
                buttons[i].GetComponent<Image>().sprite = buttonUnselectedSprite;
            }
        }
    }

    /// <summary>
    /// Checks run in this order. For the upgrading skill: Accelerated first, then Finish when an ad
    /// is ready and 5 minutes or less remain, then SpeedUp when an ad is ready, else
    /// ThisUpgradeInProgress. After that come max level, another upgrade running, not enough money,
    /// and finally Upgrade.
    /// </summary>
    UpgradeButtonStatusEnum GetUpgradeButtonStatus()
    {
        var skillLevel = GetSkillLevel(selectedSkill);

        if(upgradingSkill == selectedSkill)
        {
            if (Accelerated)
                return UpgradeButtonStatusEnum.Accelerated;

            if(SGAds.IsVideoReady(true))
                if((upgradeEndTime - DateTime.Now).TotalMinutes <= 5f)
                    return UpgradeButtonStatusEnum.Finish;
            if (SGAds.IsVideoReady(true))
                return UpgradeButtonStatusEnum.SpeedUp;

            return UpgradeButtonStatusEnum.ThisUpgradeInProgress;
        }

        if (skillLevel >= skillMaxLevel[selectedSkill])
            return UpgradeButtonStatusEnum.MaxLevel;

        if (upgradingSkill >= 0)
            return UpgradeButtonStatusEnum.AnotherUpgradeInProgress;

        if (Wallet.Soft < GetSkillNextPrice(selectedSkill))
            return UpgradeButtonStatusEnum.NoMoney;

        return UpgradeButtonStatusEnum.Upgrade;
    }

    public void Select(int index)
    {
        // Resets every button to its plain or completed sprite before highlighting the chosen one.
        UnselectAll();

        selectedSkill = index;
        var level = GetSkillLevel(index);

        if (level >= skillMaxLevel[index])
        {
            buttons[index].GetComponent<Image>().sprite = skillDoneSelectedImage;
        }
        else
        {
            buttons[index].GetComponent<Image>().sprite = buttonSelectedSprite;
        }

        skillName.text = L.GetText("skill_" + index + "_name");

        if(level == 0)
            skillLevel.text = L.GetText("level_0");
        else
            skillLevel.text = L.GetText("skill_level", level);

        skillDescription.text = L.GetText("skill_" + index + "_desc");
        skillPrice.text = GetSkillNextPrice(index).ToString();

        // The selected upgrading skill shows the time left; any other skill shows the duration of
        // its next level.
        if(upgradingSkill == index)
        {
            var leftTime = upgradeEndTime - DateTime.Now;
            skillTime.text = string.Format("{0:00}:{1:00}:{2:00}", leftTime.Hours, leftTime.Minutes, leftTime.Seconds);
        }
        else
        {
            var time = GetSkillNextTime(index);
            skillTime.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds); 
        }

        var status = GetUpgradeButtonStatus();
        if (status == UpgradeButtonStatusEnum.Finish)
        {
            upgradeButton.interactable = true;
            upgradeButtonText.text = L.GetText("upgrade_button_text_progress_instant");
        }
        if (status == UpgradeButtonStatusEnum.SpeedUp)
        {
            upgradeButton.interactable = true;
            upgradeButtonText.text = L.GetText("upgrade_button_text_progress");
        }
        if (status == UpgradeButtonStatusEnum.Accelerated)
        {
            upgradeButton.interactable = false;
            upgradeButtonText.text = L.GetText("upgrade_button_text_progress_nofast");
        }
        if (status == UpgradeButtonStatusEnum.MaxLevel)
        {
            upgradeButton.interactable = false;
            upgradeButtonText.text = L.GetText("upgrade_button_text_max");
        }
        if (status == UpgradeButtonStatusEnum.AnotherUpgradeInProgress)
        {
            upgradeButton.interactable = false;
            upgradeButtonText.text = L.GetText("upgrade_button_text_progress_other");
        }
        if (status == UpgradeButtonStatusEnum.ThisUpgradeInProgress)
        {
            upgradeButton.interactable = false;
            upgradeButtonText.text = L.GetText("upgrade_button_text_progress_this");
        }
        if (status == UpgradeButtonStatusEnum.NoMoney)
        {
            upgradeButton.interactable = false;
            upgradeButtonText.text = L.GetText("upgrade_button_text_nomoney");
        }
        if (status == UpgradeButtonStatusEnum.Upgrade)
        {
            upgradeButton.interactable = true;
            upgradeButtonText.text = L.GetText("upgrade_button_text", GetSkillLevel(index) + 1);
        }
    }

    /// <summary>
    /// Escape closes the panel. Once the clock passes the end time the upgrade completes, and both
    /// countdowns refresh every frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            MainMenu.Instance.CloseSkills();
        }

        if(upgradingSkill >= 0)
        {
            if (DateTime.Now > upgradeEndTime)
            {
                DoneUpgrade();
            }

            // Checked again because DoneUpgrade may have just set upgradingSkill to -1.
            if (upgradingSkill >= 0 && skillTimeButton != null)
            {
                var leftTime = upgradeEndTime - DateTime.Now;

                skillTimeButton.text = string.Format("{0:00}:{1:00}:{2:00}", leftTime.Hours, leftTime.Minutes, leftTime.Seconds);
            }
        }

        // The panel timer counts down only while the selected skill is the one being upgraded.
        if(selectedSkill == upgradingSkill)
        {
            var leftTime = upgradeEndTime - DateTime.Now;
            skillTime.text = string.Format("{0:00}:{1:00}:{2:00}", leftTime.Hours, leftTime.Minutes, leftTime.Seconds);
        }
    }
}
