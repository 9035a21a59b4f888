/*
 * Static store for the player's persistent progress, backed by PlayerPrefs: soft currency, fuel,
 * bonus counts, win and loss tallies, rating and offer timestamps, and scheduled local
 * notifications. Soft and Fuel cache their values in nullable fields loaded on first read, so a
 * direct PlayerPrefs write to those keys is not seen through them. Fuel regenerates by elapsed
 * time since a saved consume timestamp, and each fuel change reschedules the out-of-fuel
 * notification. The static constructor subscribes to promo rewards, which are added to Soft.
 */
using System;
using System.Linq;
using DalriVex.Center;
using DalriVex.Center.Client.Response;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Wallet
{
    static Wallet()
    {
        // This runs once, before the first use of Wallet, so rewards are only credited after
        // something touches this class.
        SGPromo.OnRewardReceived += SGPromo_OnRewardReceived;
    }

    public static bool WasInGame { get; set; }

    public static bool LastWin { get; set; }

    public static bool CreditsX2
    {
        get { return PlayerPrefs.GetInt("x2", 0) == 1; }
        set
        {
            PlayerPrefs.SetInt("x2", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private static int? soft;
    private static int? maxSoft;

    public static int Soft
    {
        get
        {
            if (soft == null)
            {
                soft = PlayerPrefs.GetInt("soft", 0);
            }
            return soft.Value;
        }
        set
        {
            // maxSoft is loaded lazily and only increases; a new high value is saved and submitted
            // as a leaderboard score.
            soft = value;
            if (maxSoft == null)
            {
                maxSoft = PlayerPrefs.GetInt("maxsoft", 0);
            }
            if (soft > maxSoft)
            {
                maxSoft = soft;
                PlayerPrefs.SetInt("maxsoft", maxSoft.Value);

                SGStoreGameServices.SubmitScore("YOUR_LEADERBOARD_ID_MAX_AMOUNT", maxSoft.Value);
            }
            PlayerPrefs.SetInt("soft", value);
            PlayerPrefs.Save();

            // The achievement call repeats on every write while the balance stays above 100000.
            if (soft > 100000)
            {
                SGStoreGameServices.UnlockAchievement("YOUR_ACHIEVEMENT_ID_SOFT_100K", true);
            }
        }
    }

    private static int? fuel;
    public static int Fuel
    {
        get
        {
            if (fuel == null)
            {
                // A fresh install starts with MAX_FUEL.
                fuel = PlayerPrefs.GetInt("fuel", Constants.MAX_FUEL);
                Debug.LogFormat("FuelIs: {0}, max: {1}", fuel, Constants.MAX_FUEL);
            }
            return fuel.Value;
        }
        set
        {
            fuel = value;
            PlayerPrefs.SetInt("fuel", fuel.Value);
            PlayerPrefs.Save();
            Debug.LogFormat("SetFuel: {0}", value);
            UpdateFuelNotification();
        }
    }

    public static bool Rated
    {
        get
        {
            return PlayerPrefs.GetInt("rated", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("rated", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static DateTime LastRateAsk
    {
        get
        {
            // The value is stored with the invariant culture so parsing does not depend on device
            // locale; with no saved value, a fixed old default is returned.
            return DateTime.Parse(PlayerPrefs.GetString("last_rate_ask", new DateTime(2000, 1, 1).ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
        }
        set
        {
            PlayerPrefs.SetString("last_rate_ask", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }
    }

    public static int Wins
    {
        get
        {
            return PlayerPrefs.GetInt("wins", 0);
        }
    }

    public static int SeeAdsForFuel
    {
        get
        {
            return PlayerPrefs.GetInt("see_ads_for_fuel", 0);
        }
        set
        {
            PlayerPrefs.SetInt("see_ads_for_fuel", value);
            PlayerPrefs.Save();
        }
    }

    public static int Loses
    {
        get
        {
            return PlayerPrefs.GetInt("loses", 0);
        }
    }

    public static int Games
    {
        get
        {
            return Wins + Loses;
        }
    }

    public static DateTime LastOffer
    {
        get
        {
            return DateTime.Parse(PlayerPrefs.GetString("lastoffer", new DateTime(2000, 1, 1).ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    private static void SGPromo_OnRewardReceived(System.Collections.Generic.IEnumerable<Reward> rewards)
    {
        foreach (var item in rewards)
        {
            // Each reward goes through the Soft setter, so every item saves and updates the high
            // score separately.
            Soft += item.rewardAmount;
        }

        // Only in the scene with build index 0 is MainMenu's top panel refreshed to show the new
        // balance.
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            MainMenu.Instance.UpdateTopPanel();
        }
        Debug.Log("Received reward");
    }

    public static void SetInfinityFuel()
    {
        // This stores int.MaxValue, which RemoveFuel's single-step decrement barely reduces.
        fuel = int.MaxValue;
        PlayerPrefs.SetInt("fuel", fuel.Value);
        PlayerPrefs.Save();
        UpdateFuelNotification();
    }

    public static void UpdateFuelNotification()
    {
        // The previous notification id is cancelled and the next one used, so at most one
        // out-of-fuel notification is pending; it is scheduled only at zero fuel, for when the
        // next unit regenerates.
        int nid = PlayerPrefs.GetInt("notify_id1", 0);
        SGNotification.CancelNotification(nid++);

        if (Fuel > 0) { return; }
        SGNotification.SendNotification(nid,
            GetNextFuelDeltaTime(),
            L.GetText("notify_title1"),
            L.GetText("notify_text1"),
            new Color32(47, 96, 255, 255),
            true, false, true, "app_icon");
        PlayerPrefs.SetInt("notify_id1", nid);
        PlayerPrefs.Save();
    }

    public static void UpdateSkillNotification()
    {
        int nid = PlayerPrefs.GetInt("notify_id2", 1073741823);
        SGNotification.CancelNotification(nid++);

        int id = PlayerPrefs.GetInt("upgrade_skill", -1);
        DateTime endTime = DateTime.Parse(PlayerPrefs.GetString("upgrade_endtime", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture);
        // If no skill upgrade is pending (id -1) or one ends within five minutes, nothing is
        // scheduled; with no saved end time, now is used, so the check also returns.
        if (id < 0 || (endTime - DateTime.Now).TotalMinutes <= 5) { return; }
        SGNotification.SendNotification(nid,
            endTime - DateTime.Now,
            L.GetText("notify_title2"),
            L.GetText("notify_text2", L.GetText(string.Format("skill_{0}_name", id))),
            new Color32(47, 96, 255, 255),
            true, false, true, "app_icon");
        PlayerPrefs.SetInt("notify_id2", nid);
        PlayerPrefs.Save();
    }

    public static int GetBonusCount(int index)
    {
        return PlayerPrefs.GetInt("bonus_" + index, 0);
    }

    public static void SetBonusCount(int index, int value)
    {
        PlayerPrefs.SetInt("bonus_" + index, value);
        PlayerPrefs.Save();
    }

    public static int GetRewardForDifficulty(int diff)
    {
        // A lower difficulty index pays more: 2 gives 100 to 299, 1 gives 400 to 599, 0 gives 900
        // to 1099, and any other value gives 0.
        if (diff == 2)
        {
            return 100 + UnityEngine.Random.Range(0, 200);
        }
        if (diff == 1)
        {
            return 400 + UnityEngine.Random.Range(0, 200);
        }
        if (diff == 0)
        {
            return 900 + UnityEngine.Random.Range(0, 200);
        }
        return 0;
    }

    public static void ReportWin()
    {
        PlayerPrefs.SetInt("wins", PlayerPrefs.GetInt("wins", 0) + 1);
        PlayerPrefs.Save();
    }

    public static void ReportLose()
    {
        PlayerPrefs.SetInt("loses", PlayerPrefs.GetInt("loses", 0) + 1);
        PlayerPrefs.Save();
    }

    public static void ReportOffer()
    {
        PlayerPrefs.SetString("lastoffer", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
        PlayerPrefs.Save();
    }

    public static void RemoveOffer()
    {
        PlayerPrefs.SetString("lastoffer", new DateTime(2000, 1, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void RemoveFuel()
    {
        // Fuel never drops below zero here, and this bypasses the Fuel setter, so it saves and
        // reschedules the notification itself.
        fuel = Mathf.Max(0, Fuel - 1);
        PlayerPrefs.SetInt("fuel", fuel.Value);
        PlayerPrefs.Save();
        UpdateFuelNotification();
    }

    private static void InitFuelConsume()
    {
        if (lastFuelConsume == null)
        {
            // The first call stamps the current time, so regeneration counts from first use.
            if (String.IsNullOrEmpty(PlayerPrefs.GetString("fuelConsumeTime", null)))
            {
                lastFuelConsume = DateTime.Now;
                PlayerPrefs.SetString("fuelConsumeTime", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                PlayerPrefs.Save();
            }
            else
            {
                lastFuelConsume = DateTime.Parse(PlayerPrefs.GetString("fuelConsumeTime"), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public static TimeSpan GetNextFuelDeltaTime()
    {
        InitFuelConsume();
        // Each level of skill 3 cuts 4% off the 600 second cooldown; level 5 gives 600 - 120 = 480
        // seconds. The result goes negative once the cooldown has passed.
        var cooldown = Constants.FUEL_COOLDOWN_SEC - (int) (Constants.FUEL_COOLDOWN_SEC * Skills.GetSkillLevel(3) * 0.04f);
        var timeLeft = cooldown - (int) ((DateTime.Now - lastFuelConsume.Value).TotalSeconds);
        return new TimeSpan(0, 0, timeLeft);
    }

    public static void ConsumeFuel()
    {
        InitFuelConsume();
        int realMaxFuel = Constants.MAX_FUEL + Skills.GetSkillLevel(4);
        var realCooldown = Constants.FUEL_COOLDOWN_SEC - (int) (Constants.FUEL_COOLDOWN_SEC * Skills.GetSkillLevel(3) * 0.04f);
        // This counts whole cooldowns elapsed since the stamp and caps them at the room left under
        // MAX_FUEL plus skill 4's level; e.g. 1000 seconds with a 480 second cooldown gives 2.
        int newFuels = (int) ((DateTime.Now - lastFuelConsume.Value).TotalSeconds / realCooldown);
        int maxNew = Mathf.Max(realMaxFuel - Fuel, 0);
        Debug.LogFormat("realMaxFuel: {0}, realCooldown: {1}, timeSpent: {4}, newFuels: {2}, maxNew: {3}", realMaxFuel, realCooldown, newFuels, maxNew, (int) (DateTime.Now - lastFuelConsume.Value).TotalSeconds);
        if (newFuels > 0)
        {
            newFuels = Mathf.Min(newFuels, maxNew);
            Fuel += newFuels;
            // The stamp resets to now only when at least one cooldown has passed, and the leftover
            // part of the elapsed time is dropped.
            PlayerPrefs.SetString("fuelConsumeTime", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
            lastFuelConsume = DateTime.Now;
        }
    }

    private static DateTime? lastFuelConsume;
}
