// Stand-ins for the outside services the game calls (not their code): ads, billing, sign-in and
// game services, analytics, notifications, sharing and cross-promotion. No network: each call
// prints one line. Billing always answers unpaid and sign-in never connects.
using System;
using System.Collections.Generic;
using DalriVex.Center.Client.Response;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Advertisements;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }
}

namespace GameAnalyticsSDK
{
    public class GA_Progression
    {
        public enum GAProgressionStatus
        {
            Undefined,
            GAProgressionStatusStart,
            GAProgressionStatusComplete,
            GAProgressionStatusFail
        }
    }
}

namespace DalriVex.Center.Client.Response
{
    public class Reward
    {
        public int rewardAmount;
    }
}

namespace DalriVex.Center
{
    /// <summary>
    /// A video is ready unless the NO_ADS setting is given; a showing ends with Result.
    /// </summary>
    public static class SGAds
    {
        public static bool VideoReady = Environment.GetEnvironmentVariable("NO_ADS") == null;
        public static ShowResult Result = ShowResult.Finished;

        public static bool IsVideoReady(bool rewarded)
        {
            return VideoReady;
        }

        public static void ShowVideo(bool rewarded, Action<ShowResult> callback)
        {
            Console.WriteLine("[ads] video: " + Result);
            callback(Result);
        }
    }

    /// <summary>
    /// Every purchase is refused; only a test sets Paid.
    /// </summary>
    public static class SGIAP
    {
        public static bool Paid;

        public static string GetPrice(string productId, string defaultPrice)
        {
            return defaultPrice;
        }

        public static void Buy(string productId, bool consumable, Action<bool, string, string> callback, string payload)
        {
            Console.WriteLine("[billing] buy " + productId + ": " + (Paid ? "paid" : "unpaid"));
            callback(Paid, productId, Paid ? null : "Purchase failed: unpaid");
        }
    }

    public static class SGStoreGameServices
    {
        public static bool IsConnected
        {
            get { return false; }
        }

        public static void Authenticate(Action<bool, string> callback)
        {
            Console.WriteLine("[sign-in] refused: not connected");
            callback(false, "not connected");
        }

        public static void UnlockAchievement(string id, bool unlocked)
        {
            Console.WriteLine("[services] achievement " + id);
        }

        public static void IncrementAchievementProgress(string id, int steps, int total)
        {
            Console.WriteLine("[services] achievement " + id + " +" + steps + "/" + total);
        }

        public static void SubmitScore(string leaderboardId, long score)
        {
            Console.WriteLine("[services] score " + leaderboardId + " " + score);
        }

        public static void ShowLeaderboard(string leaderboardId)
        {
            Console.WriteLine("[services] leaderboard " + leaderboardId);
        }

        public static void ShowAchievements()
        {
            Console.WriteLine("[services] achievements");
        }
    }

    public static class SGAnalytics
    {
        public static void NewDesignEvent(string eventName, float value = 0)
        {
            Console.WriteLine("[analytics] " + eventName + " " + value);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression, string progression2 = null)
        {
            Console.WriteLine("[analytics] " + status + " " + progression + " " + progression2);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression, int score)
        {
            Console.WriteLine("[analytics] " + status + " " + progression + " " + score);
        }
    }

    public static class SGNotification
    {
        public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 color, bool sound, bool vibrate, bool lights, string icon)
        {
            Console.WriteLine("[notification] #" + id + " in " + delay + ": " + title + " - " + message);
        }

        public static void CancelNotification(int id)
        {
            Console.WriteLine("[notification] cancel #" + id);
        }
    }

    public static class SGCenter
    {
        public static void OpenShareDialog(string title, string text, Texture2D image)
        {
            Console.WriteLine("[share] " + title + " - " + text);
        }
    }

    /// <summary>
    /// Answers at once with no promo; rewards arrive only through DeliverRewards, for tests.
    /// </summary>
    public static class SGPromo
    {
        public static event Action<IEnumerable<Reward>> OnRewardReceived;

        public static void ShowPromo(Action<bool> callback)
        {
            Console.WriteLine("[promo] no promo");
            callback(false);
        }

        public static void DeliverRewards(params Reward[] rewards)
        {
            if (OnRewardReceived != null) OnRewardReceived(rewards);
        }
    }
}
