/*
 * End-to-end xunit tests that drive the game scene with the inherited Run, Until and Drive
 * helpers, then check scene objects, saved preferences and singleton state. Run takes text
 * commands such as clicks, keys, swipes, taps and waits. The static helpers build on each other.
 * Hack drives to a bank and clicks the lock that LockGame's private field marks as correct, then
 * waits for the Running stage. Escape and MeetThePolice continue from that state toward a win or a
 * capture. So most tests call Play, then Hack, then one of those two, in that order.
 */
using System;
using System.Linq;
using System.Reflection;
using DalriVex.Center;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests : GameTest
{
    /// <summary>
    /// Looks up the scene root named World on every read, so it stays null until the game scene has
    /// built it; G1 polls for that.
    /// </summary>
    static GameObject World
    {
        get { return GameObject.Find("World"); }
    }

    /// <summary>
    /// The spawned lock mini-game under GUI. Its path ends in (Clone), so it only resolves while a
    /// lock game is open.
    /// </summary>
    static LockGame Locks
    {
        get { return Find<LockGame>("GUI/locksMiniGame(Clone)"); }
    }

    static int Correct
    {
        // Reads LockGame's private instance field correct by reflection, so tests can click the
        // opening lock without trial and error.
        get { return (int) typeof(LockGame).GetField("correct", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Locks); }
    }

    static void ClickLock(int number)
    {
        // The panel name carries the lock count. With 8 locks, lock 3 becomes
        // GUI/locksMiniGame(Clone)/panel8/lock.3.
        Run("click GUI/locksMiniGame(Clone)/panel" + Locks.GetComponentsInChildren<Lock>().Length + "/lock." + number);
    }

    /// <summary>
    /// Drives to bank i and picks the right lock at once, until the escape starts.
    /// </summary>
    static void Hack(int bank)
    {
        DriveToBank(bank);
        // Space stops the car at the bank (see G3) before the correct lock is clicked.
        Run("key Space");
        ClickLock(Correct);
        // Gives the hacking stage up to 5 seconds to hand over to Running; G4 shows the handover
        // takes about two seconds.
        Until(() => GameBehaviour.instance.Stage == GameBehaviour.GameStage.Running, 5);
    }

    /// <summary>
    /// Drives invisible to the nearest highway end, until the win shows.
    /// </summary>
    static void Escape(Action react = null)
    {
        var player = Player.instance.Position2d;
        // Picks the exit closest in straight-line distance to the player's 2D position, which may
        // differ from the distance by road.
        var end = Exits.OrderBy(c => Vector2.Distance(c.position, player)).First();
        // Drive stops as soon as the stage is End, whether by win or loss. react is handed on to
        // Drive; G11 passes one that clicks Skill2 when the assistant asks.
        Drive(end.position, null, () => GameBehaviour.instance.Stage == GameBehaviour.GameStage.End, react);
    }

    [Fact]
    public void G1_WhileLoadingShowsTheCityIsRenderedWithStreetsExitsParksBuildingsAndBonuses_ThenTheGameStarts()
    {
        // Marks the tutorial assistant as done so the normal run loads instead of the tutorial
        // run.
        PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.Done);
        Start(Scenes.Menu);
        Run("click Menu/Play");
        // One frame after Play, the loading overlay must be up while the GameBehaviour singleton
        // does not exist yet.
        Commands.Frame();
        Assert.True(Shown("GUI/Loading"));
        Assert.True(GameBehaviour.instance == null);
        // Waits for both the World root and GameBehaviour to exist, then half a second for the
        // overlay to hide.
        Until(() => World != null && GameBehaviour.instance != null);
        Run("wait 0.5");
        Assert.False(Shown("GUI/Loading"));
        var world = GameBehaviour.instance.world;
        // Every street, lanes included, gets a StreetInfo, but only non-lane streets get a
        // StreetScript.
        Assert.Equal(world.Streets.Count, World.GetComponentsInChildren<StreetInfo>().Length);
        Assert.Equal(world.Streets.Count(s => s.size != Street.StreetSize.lane), World.GetComponentsInChildren<StreetScript>().Length);
        var street = World.GetComponentsInChildren<StreetScript>().First();
        // Records the first child's texture offset and checks one frame later that it changed, so
        // street textures scroll each frame.
        var offset = street.transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTextureOffset;
        Commands.Frame();
        Assert.NotEqual(offset, street.transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTextureOffset);

        var exits = GameObject.FindGameObjectsWithTag("endsign");
        // Each highway has two end signs, hidden until the escape starts; G6 checks they show
        // then.
        Assert.Equal(2 * world.Streets.Count(s => s.size == Street.StreetSize.Highway), exits.Length);
        Assert.All(exits, e => Assert.False(e.GetComponent<MeshRenderer>().enabled));
        var plots = world.Buildings.Where(b => b.IsVisible()).ToList();
        // Visible plots with GetSquare at or above 5000 become parks, and smaller plots become
        // buildings.
        Assert.Equal(plots.Count(b => b.GetSquare() >= 5000), World.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("park.")));
        var buildings = World.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("building.")).ToList();
        Assert.Equal(plots.Count(b => b.GetSquare() < 5000), buildings.Count);
        // Materials named bank_1 are left out of the height check below.
        foreach (var kind in buildings.Select(b => new { b.localScale.y, b.GetComponent<MeshRenderer>().sharedMaterial.name }).Where(k => k.name != "bank_1"))
        {
            // The material prefix follows the y scale: above 35 gives tall_, above 10 gives mid_,
            // otherwise short_. For example, y = 20 needs a mid_ material.
            Assert.StartsWith(kind.y > 35 ? "tall_" : kind.y > 10 ? "mid_" : "short_", kind.name);
        }
        // The generated world holds exactly 2 fuel pickups and 58 money pickups.
        Assert.Equal(2, World.GetComponentsInChildren<Transform>().Count(t => t.name == "fuel_bonus(Clone)"));
        Assert.Equal(58, World.GetComponentsInChildren<Transform>().Count(t => t.name == "money_bonus(Clone)"));
    }

    [Fact]
    public void G3_KeysAndSwipesTurnAtTheNextCrossroadThatHasIt_OppositeReverses_SpaceAndTapsStop_TheCameraFollows()
    {
        Play();
        var player = Player.instance;
        var start = player.startCrossroad;
        // Of the moves open from the start crossroad, takes the farthest one, so the car has room
        // to drive before it arrives.
        var first = BaseUnit.GetAvailableMoves(start).OrderBy(c => Vector2.Distance(c.position, start.position)).Last();
        var direction = (first.position - start.position).normalized;
        // Key turns a unit direction into a key command. Pressing it must set the target crossroad
        // at once and place a WayTip on it.
        Run(Key(direction));
        Assert.Equal(first.position, player.endCrossroad.position);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<WayTip>(), t => t.endCrossroad == player.endCrossroad);
        // Waits the distance divided by 20, then expects the camera x to match the player x to 3
        // decimal places.
        Run("wait " + Vector2.Distance(first.position, start.position) / 20);
        Assert.Equal(player.transform.localPosition.x, Camera.main.transform.position.x, 3);
        // The opposite key reverses toward the start crossroad, and Space then halts the car, so
        // its position holds over one second.
        Run(Key(-direction), "key Space");
        Assert.Equal(start.position, player.endCrossroad.position);
        var at = player.Position2d;
        Run("wait 1");
        Assert.Equal(at, player.Position2d);
        // Swipes against direction; for direction (1,0) that is from 400,300 to 200,300. A tap
        // follows, and the car must have moved. A tap at 640,600 then stops it.
        Run("swipe 400 300 " + (400 - 200 * direction.x) + " " + (300 - 200 * direction.y), "tap 640 50");
        Assert.NotEqual(at, player.Position2d);
        Run("tap 640 600");
        at = player.Position2d;
        Run("wait 0.5");
        Assert.Equal(at, player.Position2d);
        // A swipe along direction turns back toward the first crossroad.
        Run("swipe 400 300 " + (400 + 200 * direction.x) + " " + (300 + 200 * direction.y));
        Assert.Equal(first.position, player.endCrossroad.position);

        // Takes the 13th-nearest crossroad over all streets as a farther target.
        var far = GameBehaviour.instance.world.Streets.SelectMany(s => s.Crossroads).OrderBy(c => Vector2.Distance(c.position, player.Position2d)).ElementAt(12);
        // At each step the player must lie on some street. Driving ends within 0.01 of the target,
        // or when a bank is reached and hacking begins.
        Drive(far.position, null, () =>
        {
            Assert.Contains(GameBehaviour.instance.world.Streets, s => OnStreet(s, player.Position2d));
            return Vector2.Distance(player.Position2d, far.position) < 0.01f || GameBehaviour.instance.Stage == GameBehaviour.GameStage.Hacking;
        });
    }

    [Fact]
    public void G4_ABankOpensItsLockGame_AWrongLockCostsTwoSecondsDownToSkillZero_TheRightOneStartsTheEscape()
    {
        // Skill 0 at level 5 sets a floor of 5 seconds under the bonus time, as asserted further
        // down.
        Skills.SetSkillLevel(0, 5);
        Play();
        DriveToBank(0);
        // chosenReward indexes the bank tier. The tables give 12, 8 or 4 locks and 20, 15 or 10
        // seconds per tier.
        var bank = GameBehaviour.instance.chosenReward;
        Assert.Equal(new[] { 12, 8, 4 }[bank], Locks.GetComponentsInChildren<Lock>().Length);
        Assert.Equal(new[] { 20, 15, 10 }[bank], Locks.BonusTime);
        Assert.Equal("Bonus time: " + Locks.BonusTime + " s", Text("GUI/locksMiniGame(Clone)/hackFrame/Text"));
        // Take keeps the lowest wrong numbers. With 4 locks and correct lock 2, the wrong ones are
        // 1, 3 and 4.
        var wrong = Enumerable.Range(1, 12).Where(i => i != Correct).Take(new[] { 12, 8, 4 }[bank] - 1).ToList();
        ClickLock(wrong[0]);
        Assert.Equal(new[] { 18, 13, 8 }[bank], Locks.BonusTime);
        // Clicking the same wrong lock twice costs only once.
        ClickLock(wrong[0]);
        Assert.Equal(new[] { 18, 13, 8 }[bank], Locks.BonusTime);
        foreach (var i in wrong.Skip(1))
        {
            ClickLock(i);
        }
        // For tier 0, 11 wrong locks at 2 seconds each would give 20 − 22 = −2, but the time stops
        // at 5.
        Assert.Equal(5, Locks.BonusTime);
        // Printed returns the log of the click; the access sound confirms the correct lock.
        Assert.Contains("[audio] Sounds/Sounds/access_granted", Printed("click GUI/locksMiniGame(Clone)/panel" + new[] { 12, 8, 4 }[bank] + "/lock." + Correct));
        Assert.Equal(GameBehaviour.GameStage.Hacking, GameBehaviour.instance.Stage);
        // Hacking lasts about two seconds before Running starts, and StageValue then equals the 5
        // seconds left.
        Run("wait 2.1");
        Assert.Equal(GameBehaviour.GameStage.Running, GameBehaviour.instance.Stage);
        Assert.Equal(5, GameBehaviour.instance.StageValue);
        // Bank markers are cleared, and the police controller only appears once about the bonus
        // time has passed.
        Assert.Empty(GameBehaviour.instance.PoiGameObjects);
        Assert.Null(PoliceController.instance);
        Run("wait 4.1");
        Assert.NotNull(PoliceController.instance);
    }

    static Policeman[] Units
    {
        // Finds all live Policeman objects anew on every read.
        get { return UnityEngine.Object.FindObjectsOfType<Policeman>(); }
    }

    /// <summary>
    /// Once the police are out, drives toward where the nearest unit is heading and waits short of
    /// it, until done.
    /// </summary>
    static void MeetThePolice(Func<bool> done)
    {
        // Runs up to 30 rounds. Each round waits up to 30 s for a unit, then drives toward the
        // nearest unit's target crossroad, or the player's own when no unit exists. It stops
        // within 20 of that point and idles 8 seconds of frames so the police can close in.
        for (var attempt = 0; attempt < 30 && !done(); attempt++)
        {
            Until(() => Units.Length > 0 || done(), 30);
            var player = Player.instance;
            var unit = Units.OrderBy(u => Vector3.Distance(u.transform.localPosition, player.transform.localPosition)).FirstOrDefault();
            var to = unit == null ? player.endCrossroad.position : unit.endCrossroad.position;
            Drive(to, null, () => done() || Vector2.Distance(player.Position2d, to) < 20);
            Run("key Space");
            for (var i = 0; i < 8 * Engine.FramesPerSecond && !done(); i++)
            {
                Commands.Frame();
            }
        }
        // Fails the test if done never held after all rounds.
        Assert.True(done());
    }

    [Fact]
    public void G5_PoliceSpawnAroundThePlayer_OneThatSeesItRaisesTheAlarmAndChases_InvisibilityEndsIt()
    {
        Play();
        Hack(0);
        var bank = GameBehaviour.instance.chosenReward;
        Until(() => Units.Length > 0, 30);
        // The police cap is 10 plus 4, 2 or 0 by bank tier, so 14 for the first tier.
        Assert.Equal(10 + new[] { 4, 2, 0 }[bank], PoliceController.instance.maxUnits);
        // Units spawn between 60 and 121 away from the player.
        Assert.All(Units, u => Assert.InRange(Vector3.Distance(u.transform.localPosition, Player.instance.transform.localPosition), 60, 121));
        MeetThePolice(() => Units.Any(u => u.isAlarm));
        Assert.True(GameBehaviour.instance.alarmRaised);
        // The alarmed unit is within 15 of the player when the alarm goes up.
        Assert.InRange(Units.Where(u => u.isAlarm).Min(u => Vector3.Distance(u.transform.localPosition, Player.instance.transform.localPosition)), 0, 15);
        // The siren starts within half a second. F12 invisibility must then clear every alarm and
        // stop the siren.
        Until(() => PoliceController.instance.GetComponent<AudioSource>().isPlaying, 0.5f);
        Run("key F12", "wait 0.2");
        Assert.DoesNotContain(Units, u => u.isAlarm);
        Assert.False(PoliceController.instance.GetComponent<AudioSource>().isPlaying);
        // With skill 5 at level 5 the look radius is 11.25, and it stays the same on a second run,
        // so it does not compound across games.
        Skills.SetSkillLevel(5, 5);
        for (var run = 0; run < 2; run++)
        {
            Play();
            Hack(0);
            Until(() => Units.Length > 0, 30);
            Assert.Equal(11.25f, PoliceController.lookRadius, 4);
        }
    }

    [Fact]
    public void G6_AHighwayEndReachedWhileEscapingWins_TheRewardWithSkillTwoIsCountedUp_BuyingX2StaysUnpaid()
    {
        // Skill 2 at level 5 raises the reward, computed below.
        Skills.SetSkillLevel(2, 5);
        Play();
        Hack(0);
        var game = GameBehaviour.instance;
        // End signs become visible once the escape is running.
        Assert.All(GameObject.FindGameObjectsWithTag("endsign"), e => Assert.True(e.GetComponent<MeshRenderer>().enabled));
        // F12 makes the player invisible for the drive to the exit.
        Run("key F12");
        Escape();
        var gold = game.rewards[game.chosenReward] + game.bonusGold;
        // The reward plus bonus gold grows by 5 × 0.04, cast down to int. For example, 1030
        // becomes 1030 + 206 = 1236.
        gold += (int) (gold * 5 * 0.04f);
        Assert.Equal(gold, Wallet.Soft);
        Assert.Equal(1, Wallet.Wins);
        Assert.True(PlayerPrefs.GetInt("distance") > 0);
        Assert.True(Shown("WinCanvas/Win(Clone)"));
        Assert.False(Find<Canvas>("GUI").enabled);
        // After 2 s the counted-up label shows the full amount.
        Run("wait 2");
        Assert.Equal("₡" + gold, Text("WinCanvas/Win(Clone)/Reward"));

        Assert.False(Shown("WinCanvas/Win(Clone)/msgbox_buy_x2"));
        Run("click WinCanvas/Win(Clone)/Buttons/x2");
        Assert.True(Shown("WinCanvas/Win(Clone)/msgbox_buy_x2"));
        Assert.Equal("$2", Text("WinCanvas/Win(Clone)/msgbox_buy_x2/layout/YES/Text"));
        // Without payment, the x2 purchase logs unpaid, closes the box and leaves the balance
        // unchanged.
        Assert.Contains("[billing] buy credits: unpaid", Printed("click WinCanvas/Win(Clone)/msgbox_buy_x2/layout/YES"));
        Assert.Equal(gold, Wallet.Soft);
        Assert.False(Shown("WinCanvas/Win(Clone)/msgbox_buy_x2"));
        // With SGIAP.Paid set, the same purchase doubles the balance, sets CreditsX2 and hides the
        // x2 button.
        SGIAP.Paid = true;
        Run("click WinCanvas/Win(Clone)/Buttons/x2", "click WinCanvas/Win(Clone)/msgbox_buy_x2/layout/YES", "wait 2");
        Assert.Equal(2 * gold, Wallet.Soft);
        Assert.True(Wallet.CreditsX2);
        Assert.False(Shown("WinCanvas/Win(Clone)/Buttons/x2"));
        Assert.Equal("₡" + 2 * gold, Text("WinCanvas/Win(Clone)/Reward"));
    }

    [Fact]
    public void G7_TheBonusDrawCreditsAWeightedPrize_OneMoreAdDrawsAgain_NextGoesToTheMenu()
    {
        Play();
        // F10 wins at once, and Continue opens the bonus draw.
        Run("key F10", "click WinCanvas/Win(Clone)/Buttons/Continue");
        var fuel = Wallet.Fuel;
        // Puts all the weight on prize index 2, so the draw has a known result.
        GameGUI.instance.bonusesChances = new[] { 0, 0, 1, 0, 0 };
        Run("click WinCanvas/Bonus(Clone)/frame/Image");
        Assert.Equal(1, Wallet.GetBonusCount(2));
        Assert.Equal(0, Wallet.GetBonusCount(0));
        Assert.True(Shown("WinCanvas/Bonus(Clone)/frame/Image/PrizeContainer/bonus"));
        // The draw locks after one pick, and Next only appears after a short delay.
        Assert.False(Find<Button>("WinCanvas/Bonus(Clone)/frame/Image").interactable);
        Assert.False(Shown("WinCanvas/Bonus(Clone)/Buttons/Next"));
        Run("wait 0.6");
        Assert.True(Shown("WinCanvas/Bonus(Clone)/Buttons/Next"));

        // The second draw weights index 3, which adds 2 fuel. The container still holds one prize
        // image, and OneMore is then hidden.
        GameGUI.instance.bonusesChances = new[] { 0, 0, 0, 1, 0 };
        Run("click WinCanvas/Bonus(Clone)/Buttons/OneMore", "click WinCanvas/Bonus(Clone)/frame/Image", "wait 0.6");
        Assert.Equal(fuel + 2, Wallet.Fuel);
        Assert.Single(Commands.Find("WinCanvas/Bonus(Clone)/frame/Image/PrizeContainer").GetComponentsInChildren<Image>());
        Assert.False(Shown("WinCanvas/Bonus(Clone)/Buttons/OneMore"));
        // Next returns to the menu scene after a transition.
        Run("click WinCanvas/Bonus(Clone)/Buttons/Next", "wait 2.5");
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void G8_CaughtByThePolice_TheLoseScreenShowsAndCountsTheLoss_AClickGoesToTheMenu()
    {
        Play();
        Hack(0);
        // Stays visible until the police end the run.
        MeetThePolice(() => GameBehaviour.instance.Stage == GameBehaviour.GameStage.End);
        Assert.True(Shown("GUI/Lose(Clone)"));
        Assert.Equal(1, Wallet.Loses);
        Assert.False(Wallet.LastWin);
        // Police units are removed on a loss.
        Assert.Empty(Units);
        Run("click GUI/Lose(Clone)", "wait 2.5");
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void G9_PickupsAddFuelOrRunGoldWithFlyingTextAndSound_TheTopPanelShowsIt()
    {
        Play();
        var bonuses = World.GetComponentsInChildren<WorldBonus>();
        var player = Player.instance;
        // Distances are measured from each pickup's parent, whose local position is the pickup's
        // place in the world.
        var fuel = bonuses.Where(b => b.type == WorldBonus.BonusTypeEnum.Fuel).OrderBy(b => Vector3.Distance(b.transform.parent.localPosition, player.transform.localPosition)).First();
        var money = bonuses.Where(b => b.type == WorldBonus.BonusTypeEnum.Money).OrderBy(b => Vector3.Distance(b.transform.parent.localPosition, player.transform.localPosition)).First();
        // Copies the money position before driving, because the pickup is destroyed once taken.
        var moneyAt = new Vector2(money.transform.parent.localPosition.x, money.transform.parent.localPosition.z);
        // Ends once the pickup is destroyed; Unity's overloaded == makes a destroyed object
        // compare equal to null.
        var printed = Printed(() => Drive(new Vector2(fuel.transform.parent.localPosition.x, fuel.transform.parent.localPosition.z), null, () => fuel == null));
        Assert.Contains("[audio] Sounds/Sounds/bonus_pickup", printed);
        // Fuel lands in 4..5, the top panel mirrors it, and a +1 floating text appears.
        Assert.InRange(Wallet.Fuel, 4, 5);
        Assert.Equal(Wallet.Fuel.ToString(), Text("GUI/Top/Fuel"));
        Assert.Contains(World.GetComponentsInChildren<TextMesh>(), t => t.text == "+1");
        Drive(moneyAt, null, () => money == null);
        // The money pickup adds at least 30 gold to the run's bonus gold.
        Assert.InRange(GameBehaviour.instance.bonusGold, 30, 59 * bonuses.Length);
        Assert.Equal(GameBehaviour.instance.bonusGold.ToString(), Text("GUI/Top/Soft"));
    }

    [Fact]
    public void G10_PowerUpsSpendOneAndLastThreeSecondsPlusSkillLevels_SpeedSlowdownInvisibility()
    {
        // One speed charge and two each of the second and third power-ups. Skill 6 at level 5 is
        // set as well.
        Wallet.SetBonusCount(0, 1);
        Wallet.SetBonusCount(1, 2);
        Wallet.SetBonusCount(2, 2);
        Skills.SetSkillLevel(6, 5);
        Play();
        var player = Player.instance;
        var speed = player.desiredSpeed;
        Run("click GUI/BottomSkills/Skill0", "click GUI/BottomSkills/Skill1", "click GUI/BottomSkills/Skill2");
        Assert.Equal("0", Text("GUI/BottomSkills/Skill0/Text"));
        Assert.Equal("1", Text("GUI/BottomSkills/Skill2/Text"));
        Assert.False(Find<Button>("GUI/BottomSkills/Skill0").interactable);
        Assert.False(Find<Button>("GUI/BottomSkills/Skill2").interactable);
        // Skill0 doubles the desired speed. Skill1 drops police speed from 3 to 0.03 and street
        // speed from 0.6 to 0.1. Skill2 hides the player and its trail.
        Assert.Equal(2 * speed, player.desiredSpeed);
        Assert.Equal(0.03f, PoliceController.normalSpeed, 4);
        Assert.Equal(0.1f, StreetScript.speed, 4);
        Assert.True(player.Invisible);
        Assert.False(player.GetComponent<TrailRenderer>().enabled);
        // At 3.1 s the slowdown and invisibility are over, while the speed boost is still about
        // half left. By 6.1 s it has ended too.
        Run("wait 3.1");
        Assert.InRange(Find<Image>("GUI/BottomSkills/Skill0/Fill").fillAmount, 0.5f, 0.6f);
        Assert.Equal(3f, PoliceController.normalSpeed, 4);
        Assert.Equal(0.6f, StreetScript.speed, 4);
        Assert.False(player.Invisible);
        Assert.True(Find<Button>("GUI/BottomSkills/Skill2").interactable);
        Run("wait 3");
        Assert.Equal(speed, player.desiredSpeed);
        Assert.Equal(0, Find<Image>("GUI/BottomSkills/Skill0/Fill").fillAmount);
        // With no speed charges left, Skill0 changes nothing.
        Run("click GUI/BottomSkills/Skill0");
        Assert.Equal(speed, player.desiredSpeed);
        // F11 loses while a slowdown is active. The next game starts with normal police and street
        // speeds, so the effect does not carry over.
        Run("click GUI/BottomSkills/Skill1", "key F11");
        Play();
        Assert.Equal(3f, PoliceController.normalSpeed, 4);
        Assert.Equal(0.6f, StreetScript.speed, 4);
    }

    [Fact]
    public void G11_TheTutorialRunGuidesThroughItsSteps_CannotBeLost_ItsWinMovesOn_TheSecondRunOpensWithAssistant8()
    {
        PlayerPrefs.SetInt("bonus_1", 1);
        // Play(true) starts the tutorial run, with one bank marker showing 1000 and no world
        // pickups.
        var game = Play(true);
        Func<string, bool> says = key => Shown("GUI/Assistant") && Text("GUI/Assistant/assistant/bubble/Text") == L.GetText(key);
        Assert.True(says("assistant_1") && GameGUI.instance.blockMove);
        Assert.Single(game.PoiGameObjects);
        Assert.Equal("1000", game.PoiGameObjects[0].GetComponentInChildren<TextMesh>().text);
        Assert.Empty(World.GetComponentsInChildren<WorldBonus>());
        Run("click GUI/Assistant");
        DriveToBank(0);
        Assert.True(says("assistant_2"));
        Run("click GUI/Assistant");
        // Locks 1 to 5 are wrong here, and each takes 2 s off, 20 down to 10; lock 12 opens the
        // bank.
        for (var i = 1; i <= 5; i++)
        {
            ClickLock(i);
        }
        Assert.Equal(10, Locks.BonusTime);
        ClickLock(12);
        Run("wait 2.1");
        Assert.True(says("assistant_3") && GameGUI.instance.blockMove);
        Run("click GUI/Assistant", "click GUI/BottomSkills/Skill1", "wait 3.1");
        Assert.True(says("assistant_4") && GameGUI.instance.blockMove);
        Run("click GUI/Assistant");
        // The assistant_4 bubble stays until Skill0 is used and Space is pressed.
        Assert.True(says("assistant_4"));
        Run("click GUI/BottomSkills/Skill0", "key Space");
        Assert.False(Shown("GUI/Assistant"));
        Until(() => Units.Length > 0, 10);
        Run("wait 1");
        // The tutorial spawns two hunters per highway, matching the count of end signs.
        Assert.Equal(2 * game.world.Streets.Count(s => s.size == Street.StreetSize.Highway), Units.Count(u => u.playerHunter));
        // Waits up to 300 s for each later prompt and uses the power-up it asks for.
        Until(() => says("assistant_5"), 300);
        Run("click GUI/BottomSkills/Skill1");
        Until(() => says("assistant_6"), 300);
        Run("click GUI/BottomSkills/Skill2", "wait 10");
        // The tutorial run is still Running 10 s later, so it cannot be lost.
        Assert.Equal(GameBehaviour.GameStage.Running, GameBehaviour.instance.Stage);
        Escape(() =>
        {
            if (says("assistant_6")) Run("click GUI/BottomSkills/Skill2");
        });
        // Winning the tutorial moves the assistant to InspectingUpgrades.
        Assert.Equal(Assistant.AssistantStateEnum.InspectingUpgrades, Assistant.Instance.CurrentState);

        // In the SecondLauch state, the next tutorial run opens with assistant_8, and closing it
        // finishes the tutorial.
        PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.SecondLauch);
        Play(true);
        Assert.True(says("assistant_8"));
        Run("click GUI/Assistant");
        Assert.Equal(Assistant.AssistantStateEnum.Done, Assistant.Instance.CurrentState);
    }

    [Fact]
    public void G12_EscapeAsksToExitAndBlocksDriving_CloseResumes_ExitGoesToTheMenu()
    {
        Play();
        // Escape opens the exit dialog, blocks moves and disables the exit button.
        Run("key Escape");
        Assert.True(Shown("GUI/ExitWindow"));
        Assert.True(GameGUI.instance.blockMove);
        Assert.False(Find<Button>("GUI/ExitButton").interactable);
        var move = BaseUnit.GetAvailableMoves(Player.instance.startCrossroad).First();
        var at = Player.instance.Position2d;
        // A turn key while blocked leaves the player in place. After Close the car moves again.
        Run(Key((move.position - Player.instance.startCrossroad.position).normalized), "wait 0.5");
        Assert.Equal(at, Player.instance.Position2d);
        Run("click GUI/ExitWindow/Close", "wait 0.2");
        Assert.False(Shown("GUI/ExitWindow"));
        Assert.NotEqual(at, Player.instance.Position2d);
        Run("click GUI/ExitButton", "click GUI/ExitWindow/Exit", "wait 2.5");
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void G13_F10Wins_F11Loses_F12TogglesInvisibility()
    {
        Play();
        // F12 toggles invisibility, F10 wins and F11 loses, and each outcome is counted in Wallet.
        Run("key F12");
        Assert.True(Player.instance.Invisible);
        Run("key F12");
        Assert.False(Player.instance.Invisible);
        Run("key F10");
        Assert.True(Shown("WinCanvas/Win(Clone)"));
        Assert.Equal(1, Wallet.Wins);
        Play();
        Run("key F11");
        Assert.True(Shown("GUI/Lose(Clone)"));
        Assert.Equal(1, Wallet.Loses);
    }

    [Fact]
    public void E1_GenerateHAndVAddTheNextLowerStreetsOffAStreet_AndRenderTheWorldAgain()
    {
        Start(Scenes.Trailer);
        Start(Scenes.Menu);
        // A 400 by 400 world with vertical highways at x = −100 and 50 and horizontal highways at
        // y = −150 and 20.
        var world = new World(400, 400, 400, 400, 5);
        world.Streets.Add(new Street(1, -100, -100, -200, 200, Street.StreetSize.Highway));
        world.Streets.Add(new Street(2, 50, 50, -200, 200, Street.StreetSize.Highway));
        world.Streets.Add(new Street(3, -200, 200, -150, -150, Street.StreetSize.Highway));
        world.Streets.Add(new Street(4, -200, 200, 20, 20, Street.StreetSize.Highway));
        // Render returns the built root. Re-rendering destroys it, so first later compares equal
        // to null.
        var first = world.Render();
        // Generate H on street 1 adds horizontal magistrals running from x = −100 to the next
        // highway at x = 50.
        Run("menu World/street.1 Generate H", "wait 0.1");
        var magistrals = world.Streets.Where(s => s.size == Street.StreetSize.Magistral).ToList();
        Assert.NotEmpty(magistrals);
        Assert.All(magistrals, s => Assert.True(s.Horizontal && s.x0 == -100 && s.x1 == 50));
        Assert.True(first == null);
        Assert.Equal(world.Streets.Count, World.GetComponentsInChildren<StreetInfo>().Length);
        // Generate V on street 3 adds a vertical magistral from y = −150 to the next highway at y
        // = 20, and the world renders again.
        Run("menu World/street.3 Generate V", "wait 0.1");
        Assert.Contains(world.Streets, s => s.size == Street.StreetSize.Magistral && !s.Horizontal && s.y0 == -150 && s.y1 == 20);
        Assert.Equal(world.Streets.Count, World.GetComponentsInChildren<StreetInfo>().Length);
    }
}
