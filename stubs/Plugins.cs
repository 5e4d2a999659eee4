// Stand-ins for the maker's plugins, which are not to be had here. eTracker, eRandom, eBonusTimer
// and eGift do their work for real (eGift's phone notifications excepted). The others stand for
// outside services that are not rebuilt: eAds the ad network (no video is ever ready), eIAP the app
// store (ready, nothing owned, never sells), eSocial the sign-in, leaderboards and achievements,
// eQuests the games service's quests, eRating the store's rating prompt, eSpecial the special-offer
// server and eShare the phone's share sheet; they log each call with its values. Their callbacks
// are raised only by a test's own call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Named counters kept in PlayerPrefs.
/// </summary>
public static class eTracker
{
    public static void Initialize() { }
    public static void IncrInt(string name) { IncrInt(name, 1, true); }
    public static void IncrInt(string name, int by, bool save) { PlayerPrefs.SetInt("eTracker." + name, GetInt(name, 0) + by); }
    public static int GetInt(string name, int defaultValue) { return PlayerPrefs.GetInt("eTracker." + name, defaultValue); }
}

public static class eRandom
{
    static System.Random random = new System.Random();

    public static void MakeRandom(bool fresh)
    {
        if (fresh)
            random = new System.Random();
    }

    /// <summary>
    /// count uniform draws between min and max.
    /// </summary>
    public static List<float> MakeList(float min, float max, int count)
    {
        var list = new List<float>(count);
        for (var i = 0; i < count; i++)
            list.Add(min + (float)random.NextDouble() * (max - min));
        return list;
    }
}

/// <summary>
/// The free-gift schedule: minutes after the timer first started, that start kept in PlayerPrefs.
/// </summary>
public static class eBonusTimer
{
    internal static int[] minutes = new int[0];

    public static void Initialize(int[] bonusMinutes)
    {
        minutes = bonusMinutes;
        if (PlayerPrefs.GetString("eBonusTimer.start", "") == "")
            PlayerPrefs.SetString("eBonusTimer.start", DateTime.UtcNow.Ticks.ToString());
    }

    internal static IEnumerable<DateTime> Times()
    {
        var start = new DateTime(long.Parse(PlayerPrefs.GetString("eBonusTimer.start", "0")), DateTimeKind.Utc);
        return minutes.Select(m => start.AddMinutes(m));
    }
}

public static class eGift
{
    public static void Initialize() { }

    public static int BonusesReady() { return eBonusTimer.Times().Count(t => t <= DateTime.UtcNow); }

    /// <summary>
    /// Stands for the phone's notification service: logs the reminder it would set for the next gift.
    /// </summary>
    public static void AddNotification(bool pausing, string title, string body)
    {
        var next = eBonusTimer.Times().FirstOrDefault(t => t > DateTime.UtcNow);
        Debug.Log(pausing && next != default(DateTime) ? "eGift: reminder at " + next.ToString("u") + ": " + title + " " + body : "eGift: reminders cleared");
    }
}

public static class eAds
{
    public static Action onVideoSuccess, onVideoFailed;
    public static void Initialize() { Debug.Log("eAds: Initialize"); }
    public static bool VideoIsReady() { return false; }
    public static void InterShow() { Debug.Log("eAds: InterShow"); }
}

public static class eIAP
{
    public static bool ready;
    public static Action<string> onStoreSuccess, onStoreFailed, onStoreRestore;

    public static void Initialize(string[] products)
    {
        ready = true;
        Debug.Log("eIAP: Initialize " + string.Join(",", products));
    }
}

public static class eSocial
{
    public static void Initialize(string game, string version) { Debug.Log("eSocial: Initialize " + game + " " + version); }
    public static void ReportProgress(string achievement, float percent) { Debug.Log("eSocial: ReportProgress " + achievement + " " + percent); }
    public static void ReportScore(int score, string board) { Debug.Log("eSocial: ReportScore " + score + " " + board); }
}

public static class eQuests
{
    public static Action<string> onAccepted, onClaimed;
    public static string current;
    public static void UpdateQuests() { Debug.Log("eQuests: UpdateQuests"); }
    public static void IncrementEvent(string eventId, uint by) { Debug.Log("eQuests: IncrementEvent " + eventId + " " + by); }
}

public static class eRating
{
    public static void Initialize(string version, string appleUrl, string googleUrl) { Debug.Log("eRating: Initialize " + version); }
}

public static class eSpecial
{
    public static bool ready;
    public static string specialID = "";

    public static void Initialize(string game)
    {
        ready = false;
        Debug.Log("eSpecial: Initialize " + game);
    }

    public static void Collect()
    {
        ready = false;
        Debug.Log("eSpecial: Collect " + specialID);
    }
}

public static class eShare
{
    public static void ShareScreenshot(string title, string text) { Debug.Log("eShare: ShareScreenshot " + title + ": " + text); }
    public static void TakeScreenshot() { Debug.Log("eShare: TakeScreenshot"); }
}
