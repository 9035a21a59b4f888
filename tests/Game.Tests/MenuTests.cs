/*
 * xunit tests of the menu scene and the saved player state behind it. They cover fuel refill, the
 * play button's fuel and ad paths, the offer and rate prompts, skill upgrades, options, music and
 * the tutorial assistant. Time rules are tested by writing past timestamps into PlayerPrefs
 * through Ago, then restarting or reloading the menu so elapsed time is measured from those
 * values. Ad results and payment state are set through static fields. Side effects such as
 * notifications, billing and audio are checked in the text returned by Printed.
 */
using System;
using System.Globalization;
using System.Linq;
using DalriVex.Center;
using DalriVex.Center.Client.Response;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static int Scene
    {
        get { return SceneManager.GetActiveScene().buildIndex; }
    }

    static void Ago(string key, double seconds)
    {
        // Saves now minus seconds as invariant-culture text under key. For example, Ago(k, 600)
        // makes a reload see ten minutes as already passed.
        PlayerPrefs.SetString(key, DateTime.Now.AddSeconds(-seconds).ToString(CultureInfo.InvariantCulture));
    }

    [Fact]
    public void Fuel_RefillsWholeCooldownsUpToTheCap_SkillsRaiseTheCapAndShortenTheCooldown()
    {
        Wallet.Fuel = 0;
        // Empty tank, last used three 600 s cooldowns plus 100 s ago.
        Ago("fuelConsumeTime", 3 * 600 + 100);
        Restart();
        // ConsumeFuel settles the elapsed time first: 1900 s holds three whole cooldowns, so fuel
        // reads 3 and the next one is a full 600 s away.
        Wallet.ConsumeFuel();
        Assert.Equal(3, Wallet.Fuel);
        Assert.Equal(600, Wallet.GetNextFuelDeltaTime().TotalSeconds, 0);
        // 599 s is one second short of a cooldown, so fuel stays at 3.
        Ago("fuelConsumeTime", 599);
        Restart();
        Wallet.ConsumeFuel();
        Assert.Equal(3, Wallet.Fuel);
        // A very long gap fills only up to the cap of 4.
        Ago("fuelConsumeTime", 100 * 600);
        Restart();
        Wallet.ConsumeFuel();
        Assert.Equal(4, Wallet.Fuel);

        // With skill 4 at level 2 and skill 3 at level 5, two whole 480 s cooldowns raise the fuel
        // from 4 to 6.
        Skills.SetSkillLevel(4, 2);
        Skills.SetSkillLevel(3, 5);
        Ago("fuelConsumeTime", 2 * 480 + 10);
        Restart();
        Wallet.ConsumeFuel();
        Assert.Equal(6, Wallet.Fuel);
        Wallet.Fuel = 0;
        // RemoveFuel on an empty tank leaves it at 0.
        Wallet.RemoveFuel();
        Assert.Equal(0, Wallet.Fuel);
    }

    [Fact]
    public void M2_PlaySpendsFuelAndLoadsTheGame_WithoutFuelOpensTheAdOrNoGameWindow()
    {
        Start(Scenes.Menu);
        // Play loads the game scene and spends one fuel, leaving 3.
        Run("click Menu/Play");
        Assert.Equal(Scenes.Game, Scene);
        Assert.Equal(3, Wallet.Fuel);

        // With an empty tank, Play opens NoFuel and hides Play. With no video ready, it opens
        // NoGame instead.
        Wallet.Fuel = 0;
        Start(Scenes.Menu);
        Run("click Menu/Play");
        Assert.True(Shown("Menu/NoFuel"));
        Assert.False(Shown("Menu/Play"));
        Run("click Menu/NoFuel/Close");
        Assert.False(Shown("Menu/NoFuel"));
        SGAds.VideoReady = false;
        Run("click Menu/Play");
        Assert.True(Shown("Menu/NoGame"));
        Run("click Menu/NoGame/Close");
        Assert.False(Shown("Menu/NoGame"));
        Assert.True(Shown("Menu/Play"));
        Assert.Equal(Scenes.Menu, Scene);
    }

    [Fact]
    public void M3_AFinishedAdGivesTheFuelForARun_AnUnfinishedOneClosesTheWindow()
    {
        Wallet.Fuel = 0;
        Start(Scenes.Menu);
        // A skipped ad closes the window and does not count toward SeeAdsForFuel.
        SGAds.Result = ShowResult.Skipped;
        Run("click Menu/Play", "click Menu/NoFuel/Watch");
        Assert.False(Shown("Menu/NoFuel"));
        Assert.Equal(0, Wallet.SeeAdsForFuel);

        // A finished ad starts the game while fuel stays at 0, and is counted once.
        SGAds.Result = ShowResult.Finished;
        Run("click Menu/Play", "click Menu/NoFuel/Watch");
        Assert.Equal(Scenes.Game, Scene);
        Assert.Equal(0, Wallet.Fuel);
        Assert.Equal(1, Wallet.SeeAdsForFuel);
    }

    [Fact]
    public void M4_AnEmptyTankCountsDownToTheNextFuel_WhichTheMenuAddsAtZero_WithANotification()
    {
        Wallet.Fuel = 1;
        Start(Scenes.Menu);
        // Spending the last fuel schedules notification #1 for the 10-minute refill.
        Assert.Contains("[notification] #1 in 00:10:00: Fuel is back", Printed("click Menu/Play"));

        // 598 s ago leaves 2 s on the timer, shown as 00:02 next to zero fuel.
        Ago("fuelConsumeTime", 598);
        Restart();
        Start(Scenes.Menu);
        Assert.Equal("00:02", Text("Menu/Top/FuelTimer"));
        Assert.Equal("0", Text("Menu/Top/Fuel"));
        // Sleeps in real time, since the timestamps come from DateTime.Now. The next frames add
        // the fuel, cancel the notification and clear the timer.
        System.Threading.Thread.Sleep(2100);
        Assert.Contains("[notification] cancel #1", Printed("wait 0.2"));
        Assert.Equal("1", Text("Menu/Top/Fuel"));
        Assert.Equal("", Text("Menu/Top/FuelTimer"));
    }

    [Fact]
    public void M5_BackFromAnAdRunWithAnEmptyTank_TheOfferOpensAtMostEveryThreeDays_BuyingStaysUnpaid()
    {
        Wallet.Fuel = 0;
        Start(Scenes.Menu);
        // Plays through an ad with no fuel, leaves the run through the exit dialog and lands back
        // in the menu, where the offer opens.
        Run("click Menu/Play", "click Menu/NoFuel/Watch", "wait 2", "key Escape", "click GUI/ExitWindow/Exit", "wait 3");
        Assert.Equal(Scenes.Menu, Scene);
        Assert.True(Shown("Menu/Offer"));
        Assert.Equal("$2.00", Text("Menu/Offer/Buy/Text"));
        Run("wait 1");
        // The offer counts down from 24 hours, so it reads 23:59:5x after one second.
        Assert.StartsWith("23:59:5", Text("Menu/Offer/Time"));
        Assert.Contains("[billing] buy fuel: unpaid", Printed("click Menu/Offer/Buy"));
        Assert.False(Shown("Menu/Offer"));
        Assert.Equal(0, Wallet.Fuel);

        // Reloading at once shows no offer. Once lastoffer is more than three days old, it shows
        // again, and Decline closes it.
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Offer"));
        Ago("lastoffer", 3 * 24 * 3600 + 1);
        Start(Scenes.Menu);
        Assert.True(Shown("Menu/Offer"));
        Run("click Menu/Offer/Decline");
        Assert.False(Shown("Menu/Offer"));
    }

    [Fact]
    public void M6_AfterAFifthWinTheRatePromptAsks_YesOpensTheStore_LaterWaitsADay_NeverStops()
    {
        // Four saved wins plus the F10 win make the fifth, which brings up the rate prompt in the
        // menu.
        PlayerPrefs.SetInt("wins", 4);
        Play();
        Run("key F10", "click WinCanvas/Win(Clone)/Buttons/Continue", "click WinCanvas/Bonus(Clone)/frame/Image", "wait 1",
            "click WinCanvas/Bonus(Clone)/Buttons/Next", "wait 3");
        Assert.Equal(Scenes.Menu, Scene);
        Assert.True(Shown("Menu/Rate"));
        // Yes logs a store link, and later menu loads no longer show the prompt.
        Assert.Contains("[application] open market://details?id=com.example.game", Printed("click Menu/Rate/Yes"));
        Assert.False(Shown("Menu/Rate"));
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Rate"));

        // With rated reset, the prompt waits until last_rate_ask is over a day old: 23 h keeps it
        // hidden, 25 h shows it.
        PlayerPrefs.SetInt("rated", 0);
        Ago("last_rate_ask", 23 * 3600);
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Rate"));
        Ago("last_rate_ask", 25 * 3600);
        Start(Scenes.Menu);
        // Later leaves Rated false and starts the wait again; Never sets Rated.
        Run("click Menu/Rate/Later");
        Assert.False(Wallet.Rated);
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Rate"));
        Ago("last_rate_ask", 25 * 3600);
        Start(Scenes.Menu);
        Run("click Menu/Rate/Never");
        Assert.True(Wallet.Rated);
        // With LastWin false, the prompt stays hidden even after a day.
        Wallet.LastWin = false;
        PlayerPrefs.SetInt("rated", 0);
        Ago("last_rate_ask", 25 * 3600);
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Rate"));
    }

    [Fact]
    public void M7_AfterARunWithNoOtherPopupThePromoAnswers_ItsRewardIsAddedToTheBalance()
    {
        Start(Scenes.Menu);
        // A first menu load makes no promo query. After a run (WasInGame), the reload queries it
        // and the menu stays clickable.
        Assert.DoesNotContain("[promo]", Printed("wait 0.1"));
        Wallet.WasInGame = true;
        Engine.LoadScene(Scenes.Menu);
        Assert.Contains("[promo] no promo", Printed("wait 0.1"));
        Assert.True(Find<GraphicRaycaster>("Menu").enabled);

        // Delivered rewards are summed into Soft, 150 + 50 = 200, and the label catches up within
        // 3 s.
        SGPromo.DeliverRewards(new Reward { rewardAmount = 150 }, new Reward { rewardAmount = 50 });
        Assert.Equal(200, Wallet.Soft);
        Run("wait 3");
        Assert.Equal("200", Text("Menu/Top/Soft"));
    }

    [Fact]
    public void M8_SignInIsRefusedAndItsButtonStays_ServicesAndShareAnswer()
    {
        Start(Scenes.Menu);
        // Sign-in is refused, so its button stays and the leaderboard and achievement buttons stay
        // hidden. Opening them directly leaves the menu as it was.
        Assert.Contains("[sign-in] refused", Printed("click Menu/SignIn"));
        Assert.True(Shown("Menu/SignIn"));
        Assert.False(Shown("Menu/Leaderboard"));
        Assert.False(Shown("Menu/Achievements"));
        Assert.Contains("[share] Bank Run - Crack the bank and escape the police!", Printed("click Menu/Share"));
        MainMenu.Instance.OpenLeaderboard();
        MainMenu.Instance.OpenAchievments();
        Assert.True(Shown("Menu/Play"));
    }

    [Fact]
    public void M9_SkillsShowTheirTexts_UpgradeSpendsAndTimes_AdsSpeedUpOrFinish_LevelComesWhenTimeHasPassed()
    {
        // With the assistant done no bubble covers the window, and 3000 gold pays for one upgrade.
        PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.Done);
        Wallet.Soft = 3000;
        Start(Scenes.Menu);
        Run("click Menu/Skills");
        Assert.True(Shown("Menu/SkillsWindow"));
        const string info = "Menu/SkillsWindow/info/";
        var skills = Find<Skills>("Menu/SkillsWindow");
        // Each of the 9 skills shows its localized texts and costs 1000 gold and 5 minutes per
        // rank.
        for (var i = 0; i < 9; i++)
        {
            Run("click Menu/SkillsWindow/tree/skillsGrid/Skill" + i);
            Assert.Equal(L.GetText("skill_" + i + "_name"), Text(info + "skillName"));
            Assert.Equal(L.GetText("skill_" + i + "_desc"), Text(info + "Description"));
            Assert.Equal("Not learned", Text(info + "Level"));
            Assert.Equal((1000 * skills.skillRanks[i]).ToString(), Text(info + "Price/Text"));
            Assert.Equal(TimeSpan.FromMinutes(5 * skills.skillRanks[i]).ToString(), Text(info + "Time/Text"));
        }

        Run("click Menu/SkillsWindow/tree/skillsGrid/Skill1");
        Assert.Equal("Upgrade to level 1", Text(info + "Button/Text"));
        // Skill 1 costs 2000 here (3000 down to 1000), so its rank is 2 and it takes 10 minutes,
        // which shows as 00:09:5x. It also schedules a notification.
        Assert.Contains("[notification] #1073741824 in 00:09:59", Printed("click " + info + "Button"));
        Assert.Equal(1000, Wallet.Soft);
        Assert.StartsWith("00:09:5", Text(info + "Time/Text"));
        Assert.StartsWith("00:09:5", Text("Menu/SkillsWindow/tree/skillsGrid/Skill1/Price"));
        Assert.Equal("Speed up (ad)", Text(info + "Button/Text"));
        // The ad speed-up halves the rest, from about 9:59 to 4:5x, and then disables the button.
        Run("click " + info + "Button");
        Assert.StartsWith("00:04:5", Text(info + "Time/Text"));
        Assert.Equal("Accelerated", Text(info + "Button/Text"));
        Assert.False(Find<Button>(info + "Button").interactable);
        // Only one upgrade can run at a time.
        Run("click Menu/SkillsWindow/tree/skillsGrid/Skill2");
        Assert.Equal("Another upgrade is running", Text(info + "Button/Text"));

        // An end time one second in the past makes the next load finish the upgrade.
        Ago("upgrade_endtime", 1);
        Start(Scenes.Menu);
        Assert.Equal(1, Skills.GetSkillLevel(1));
        Assert.Equal("1", Text("Menu/SkillsWindow/tree/skillsGrid/Skill1/Level"));
        // With 1000 gold left, skill 2 cannot be bought.
        Run("click Menu/Skills", "click Menu/SkillsWindow/tree/skillsGrid/Skill2");
        Assert.Equal("Not enough money", Text(info + "Button/Text"));
        Assert.False(Find<Button>(info + "Button").interactable);

        Run("click Menu/SkillsWindow/tree/skillsGrid/Skill3", "click " + info + "Button");
        Assert.Equal("Finish now (ad)", Text(info + "Button/Text"));
        // Skill 3 is affordable. Its Finish now ad completes it at once, to level 1.
        Run("click " + info + "Button", "wait 0.1");
        Assert.Equal(1, Skills.GetSkillLevel(3));
        Assert.Equal("Level 1", Text(info + "Level"));

        for (var i = 0; i < 9; i++)
        {
            // Sets every skill to its max, except skill 4, which is one short. An upgrade of skill
            // 4 ending in the past then completes the tree and logs the achievement.
            Skills.SetSkillLevel(i, skills.skillMaxLevel[i] - (i == 4 ? 1 : 0));
        }
        PlayerPrefs.SetInt("upgrade_skill", 4);
        Ago("upgrade_endtime", 1);
        Assert.Contains("[services] achievement ACHIEVEMENT_ID", Printed(() => Start(Scenes.Menu)));
        Run("click Menu/Skills", "click Menu/SkillsWindow/tree/skillsGrid/Skill4");
        Assert.Equal("Max level", Text(info + "Button/Text"));
        Assert.Equal("Completed", Text("Menu/SkillsWindow/tree/skillsGrid/Skill4/Completed"));
        // Escape closes the skills window.
        Run("key Escape");
        Assert.False(Shown("Menu/SkillsWindow"));
        Assert.True(Shown("Menu/Skills"));
    }

    [Fact]
    public void M10_OptionsSaveAndApplyMusicAndSounds_ArrowsCycleTheLanguageOfLabelsAndSkills()
    {
        Start(Scenes.Menu);
        // Sounds are switched off first, so the language change below plays no audio.
        Run("click Menu/Options", "click Menu/OptionsWindow/Sounds");
        Assert.DoesNotContain("[audio]", Printed("click Menu/OptionsWindow/Right"));
        Assert.Equal("RUSSIAN", Text("Menu/OptionsWindow/Language"));
        Assert.Equal("Играть", Text("Menu/Play/Text"));
        Assert.Equal("Медвежатник", Text("Menu/SkillsWindow/info/skillName"));
        Run("click Menu/OptionsWindow/Right");
        Assert.Equal("ENGLISH", Text("Menu/OptionsWindow/Language"));
        // Right turned the label to ENGLISH, and two Lefts bring it back, so the arrows cycle
        // through two languages.
        Run("click Menu/OptionsWindow/Left", "click Menu/OptionsWindow/Left");
        Assert.Equal("ENGLISH", Text("Menu/OptionsWindow/Language"));
        Assert.Equal("Lock master", Text("Menu/SkillsWindow/info/skillName"));

        // Turning Music off stops the camera source and no track starts. Turning it back on plays
        // a track.
        Run("click Menu/OptionsWindow/Music");
        Assert.False(Find<AudioSource>("Main Camera").isPlaying);
        Assert.DoesNotContain("[audio] track", Printed("wait 1"));
        Run("key Escape");
        Assert.False(Shown("Menu/OptionsWindow"));
        Run("click Menu/Options");
        Assert.Contains("[audio] track", Printed("click Menu/OptionsWindow/Music"));

        // The toggles survive a reload through PlayerPrefs.
        Start(Scenes.Menu);
        Assert.Equal(0, PlayerPrefs.GetInt("sounds"));
        Assert.False(Find<Toggle>("Menu/OptionsWindow/Sounds").isOn);
        Assert.True(Find<Toggle>("Menu/OptionsWindow/Music").isOn);
        // A missing key returns the key itself.
        Assert.Equal("no_such_key", L.GetText("no_such_key"));
    }

    [Fact]
    public void M11_MusicPlaysClips1ThenTheSameTracksClips2_ClicksAndNamedSoundsPlayUnlessSoundsAreOff()
    {
        Start(Scenes.Menu);
        var music = Find<AudioSource>("Main Camera");
        Assert.StartsWith("track", music.clip.name);
        // The Play click logs the button sound, then the start sound. Carriage returns are
        // stripped so the line break matches.
        Assert.Contains("[audio] Sounds/Sounds/button\n[audio] Sounds/Sounds/start", Printed("click Menu/Play").Replace("\r", ""));
        Run("wait 1");
        var track = Find<AudioSource>("Main Camera").clip.name;
        // ChangePhase 2 switches to the same track's _police clip and keeps playing.
        Camera.main.SendMessage("ChangePhase", 2);
        Assert.Equal(track + "_police", Find<AudioSource>("Main Camera").clip.name);
        Assert.True(Find<AudioSource>("Main Camera").isPlaying);

        // With sounds set to 0, the named sounds are silent.
        PlayerPrefs.SetInt("sounds", 0);
        Start(Scenes.Menu);
        Assert.DoesNotContain("[audio] Sounds", Printed("click Menu/Play"));
    }

    [Fact]
    public void M12_AfterTheFirstWonRunAssistant7Shows_ClosingItMovesTheTutorialOn()
    {
        // InspectingUpgrades shows assistant_7 over the menu. Closing it stores SecondLauch, so
        // the next load shows no bubble.
        PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.InspectingUpgrades);
        Start(Scenes.Menu);
        Assert.Equal(L.GetText("assistant_7"), Text("Menu/Assistant/assistant/bubble/Text"));
        Assert.True(Shown("Menu/Assistant"));
        Assert.True(Shown("Menu/Skills"));
        Run("click Menu/Assistant");
        Assert.False(Shown("Menu/Assistant"));
        Assert.Equal((int) Assistant.AssistantStateEnum.SecondLauch, PlayerPrefs.GetInt("assistant"));
        Start(Scenes.Menu);
        Assert.False(Shown("Menu/Assistant"));
    }

    [Fact]
    public void M13_GlitchPulsesAndFades_CameraCircles_ButtonsTintedByInteractable_GridCellsSquare_SplashRemoved()
    {
        Start(Scenes.Menu);
        // The glitch starts at intensity 5 while the splash shows. After 3.1 s the glitch is off
        // and the splash is destroyed.
        Assert.Equal(5, GlitchEffect.Instance.intensity);
        Assert.True(Shown("Menu/Splash"));
        Run("wait 3.1");
        Assert.False(GlitchEffect.Instance.enabled);
        Assert.Null(Commands.Find("Menu/Splash"));
        // The camera circles at radius 100 while the logo is rotated.
        Assert.Equal(100, Camera.main.transform.localPosition.magnitude, 1);
        Assert.NotEqual(0, Find<Transform>("Menu/Logo").localEulerAngles.z);
        var pulsed = false;
        // Gives the glitch up to 20 seconds of frames to pulse back above 4.
        for (var i = 0; i < 20 * Engine.FramesPerSecond && !pulsed; i++)
        {
            Commands.Frame();
            pulsed = GlitchEffect.Instance.intensity > 4;
        }
        Assert.True(pulsed);

        Run("click Menu/Options");
        // With the options window open, buttons under it are gray and its own Close is white.
        Assert.Equal(Color.gray, Find<Image>("Menu/Share").color);
        Assert.Equal(Color.white, Find<Image>("Menu/OptionsWindow/Close").color);
        var images = Commands.Find("Menu").GetComponentsInChildren<Button>().Select(b => b.GetComponent<Image>().material).ToArray();
        // Each button's image has its own material.
        Assert.Equal(images.Length, images.Distinct().Count());
        var cell = Find<GridLayoutGroup>("Menu/SkillsWindow/tree/skillsGrid").cellSize;
        // Grid cells are square, each 400/3 wide.
        Assert.Equal(400f / 3, cell.x, 2);
        Assert.Equal(cell.x, cell.y);

        // Coming back from a run skips the splash.
        Wallet.WasInGame = true;
        Start(Scenes.Menu);
        Assert.Null(Commands.Find("Menu/Splash"));
    }
}
