using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Achievements: unlocked once, remembered in the saved data and reported to Game Center.
/// Most unlock on their first report; the counted ones (master5, mining10) on their n-th.
/// </summary>
public static class Achievement
{
    // Reports needed by the counted achievements; every other one needs 1
    private static Dictionary<string, int> steps = new Dictionary<string, int>()
    {
        { "knightspp.achievement.master5", 5 },
        { "knightspp.achievement.mining10", 10 },
    };

    // Saved keys: the id itself holds the reports counted so far, this one the ids reported
    private const string reportedKey = "Achievements";

    public static void report(string id)
    {
        int needed = steps.ContainsKey(id) ? steps[id] : 1;
        int count = Crypt.Instance.getPlayerPrefsInt(id, "0");
        if (count >= needed)
            return;

        ++count;
        Crypt.Instance.setPlayerPrefs(id, count.ToString());
        List<string> reported = Reported();
        if (!reported.Contains(id))
        {
            reported.Add(id);
            Crypt.Instance.setPlayerPrefs(reportedKey, string.Join("|", reported.ToArray()));
        }
        GameCenterBinding.reportAchievement(id, 100f * count / needed);
    }

    /// <summary>
    /// Reports again everything remembered (e.g. unlocked while Game Center was not reachable)
    /// </summary>
    public static void syncAchievements()
    {
        foreach (string id in Reported())
        {
            int needed = steps.ContainsKey(id) ? steps[id] : 1;
            GameCenterBinding.reportAchievement(id, 100f * Mathf.Min(Crypt.Instance.getPlayerPrefsInt(id, "0"), needed) / needed);
        }
    }

    private static List<string> Reported()
    {
        List<string> reported = new List<string>();
        foreach (string id in Crypt.Instance.getPlayerPrefs(reportedKey).Split('|'))
        {
            if (id.Length > 0)
                reported.Add(id);
        }
        return reported;
    }
}
