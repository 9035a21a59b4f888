/*
 * Runs the game through its test harness and checks what the menu, game and trailer scenes show.
 * In the menu it covers the wallet balance and fuel refill, in a new game the bank placement and
 * direction arrows, and in the trailer its timing. Each test starts a scene, advances frames or
 * waited seconds, and inspects objects by their path.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void M1_MenuShowsBalanceAndRefilledFuel_CountsTheBalance_HidesSkillsAndOffer_ShowsSignIn()
    {
        // On a fresh start the balance is zero and fuel is full at four, while the skills, the oil
        // offer and the leaderboard stay hidden.
        Start(Scenes.Menu);
        var shown = Printed("show");
        Assert.Contains("Menu/Top/Soft: 0", shown);
        Assert.Contains("Menu/Top/Fuel: 4", shown);
        Assert.DoesNotContain("Menu/Skills", shown);
        Assert.DoesNotContain("Menu/Top/Oil", shown);
        Assert.Contains("Menu/SignIn [button]", shown);
        Assert.DoesNotContain("Menu/Leaderboard", shown);

        Wallet.Fuel = 2;
        Wallet.Soft = 500;
        PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.Done);
        // Backdating the last fuel use by 601 seconds makes the menu show 2 + 1 = 3 fuel after the
        // restart. The time is written with the invariant culture so the stored text does not
        // depend on the machine's locale.
        PlayerPrefs.SetString("fuelConsumeTime", DateTime.Now.AddSeconds(-601).ToString(CultureInfo.InvariantCulture));
        Restart();
        Start(Scenes.Menu);
        Assert.Equal("3", Text("Menu/Top/Fuel"));
        // Just after opening, the balance is still counting up from 0 toward 500, so only a midway
        // value is expected; it settles three seconds later.
        Assert.InRange(int.Parse(Text("Menu/Top/Soft")), 1, 499);
        Run("wait 3");
        Assert.Equal("500", Text("Menu/Top/Soft"));
        Assert.True(Shown("Menu/Skills"));
        Wallet.Soft = 200;
        Start(Scenes.Menu);
        // A lower balance counts down the same way, from above 200 to 200.
        Assert.InRange(int.Parse(Text("Menu/Top/Soft")), 201, 500);
        Run("wait 3");
        Assert.Equal("200", Text("Menu/Top/Soft"));

        Wallet.SetInfinityFuel();
        Wallet.ReportOffer();
        Start(Scenes.Menu);
        // Infinite fuel shows as the ∞ sign, and a reported offer brings up the oil button.
        Assert.Equal("∞", Text("Menu/Top/Fuel"));
        Assert.True(Shown("Menu/Top/Oil/Button"));
    }

    [Fact]
    public void G2_BanksWithRewardsReplaceBuildingsBesideStreets_PlayerParkedOnACrossroad_ArrowsPointAtBanks()
    {
        var game = Play();
        Assert.Equal(Scenes.Game, SceneManager.GetActiveScene().buildIndex);
        Assert.False(Shown("GUI/Loading"));
        Assert.Equal(3, game.PoiGameObjects.Length);
        // The rewards fall into three bands, one per point of interest, highest first: 900–1099,
        // 400–599 and 100–299.
        Assert.InRange(game.rewards[0], 900, 1099);
        Assert.InRange(game.rewards[1], 400, 599);
        Assert.InRange(game.rewards[2], 100, 299);
        var banks = GameObject.Find("World").GetComponentsInChildren<MeshRenderer>().Where(r => r.sharedMaterial != null && r.sharedMaterial.name == "bank_1").ToArray();
        Assert.Equal(3, banks.Length);
        Assert.All(banks, b => Assert.StartsWith("building.", b.name));
        for (var i = 0; i < 3; i++)
        {
            var poi = game.PoiGameObjects[i].transform.localPosition;
            Assert.Equal(game.rewards[i].ToString(), game.PoiGameObjects[i].GetComponentInChildren<TextMesh>().text);
            Assert.Contains(game.world.Streets, s => OnStreet(s, new Vector2(poi.x, poi.z)));
            // Each bank point must lie on a street and sit within 40 units, on the ground plane,
            // of a building that carries the bank material.
            Assert.Contains(banks, b => Vector2.Distance(new Vector2(b.transform.localPosition.x, b.transform.localPosition.z), new Vector2(poi.x, poi.z)) < 40);
        }

        var player = Player.instance;
        Assert.Same(player.startCrossroad, player.endCrossroad);
        Assert.Contains(game.world.Streets.SelectMany(s => s.Crossroads), c => c == player.startCrossroad);
        Commands.Frame();
        for (var i = 0; i < 3; i++)
        {
            var arrow = Commands.Find("GUI/bankArrow" + (i + 1) + "(Clone)").transform.localPosition;
            var toBank = game.PoiGameObjects[i].transform.localPosition - player.transform.localPosition;
            // Arrows sit in the GUI's x-y plane while banks lie on the world's x-z ground, so the
            // two directions are compared after normalizing, to within 0.01.
            Assert.True(Vector2.Distance(new Vector2(arrow.x, arrow.y).normalized, new Vector2(toBank.x, toBank.z).normalized) < 0.01f);
        }
    }

    [Fact]
    public void T1_TrailerRendersTheFixedCityAndThreeCopies_StartsMovesAndAlarmsAfterTenSeconds_GoResumesTime()
    {
        Start(Scenes.Trailer);
        // Waits for the World object to exist before reading its fixed seed.
        Until(() => GameObject.Find("World") != null, 5);
        Commands.Frame();
        Assert.Equal(1798311006, GameObject.Find("World").GetComponentInChildren<StreetInfo>().world.Seed);
        var copies = SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == "World(Clone)").Select(g => g.transform.position).ToArray();
        // The three copies are offset one along x, one along z and one along both.
        Assert.Equal(new[] { new Vector3(-887.1f, 0, 0), new Vector3(-887.1f, 0, 970.3f), new Vector3(0, 0, 970.3f) }, copies);
        Assert.Null(Commands.Find("EditorCity"));
        Assert.Null(Find<Animator>("Car").lastTrigger);

        // The car has no trigger until ten seconds pass; after that it gets "move", and the police
        // car lights report a range of 15.
        Run("wait 10");
        Assert.Equal("move", Find<Animator>("Car").lastTrigger);
        Assert.Equal(15, Find<Light>("PoliceCar1/lights").range);
        // Time is frozen first so that clicking Go can be seen restoring the time scale to 1.
        Time.timeScale = 0;
        Run("click Trailer/Go");
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("Trailer/Go"));
    }
}
