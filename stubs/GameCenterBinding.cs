// Stand-in for Prime31's Game Center plug-in (GameCenterBinding, GameCenterLeaderboardTimeScope): records every report in public lists a test can read.
using System.Collections.Generic;

public enum GameCenterLeaderboardTimeScope
{
	Today,
}

public class GameCenterBinding
{
	public static List<KeyValuePair<string, long>> reportedScores = new List<KeyValuePair<string, long>>();
	public static List<KeyValuePair<string, float>> reportedAchievements = new List<KeyValuePair<string, float>>();
	public static List<string> shownLeaderboards = new List<string>();

	public static void reportScore(long score, string leaderboardId)
	{
		reportedScores.Add(new KeyValuePair<string, long>(leaderboardId, score));
	}

	public static void reportAchievement(string achievementId, float percentComplete)
	{
		reportedAchievements.Add(new KeyValuePair<string, float>(achievementId, percentComplete));
	}

	/// <summary>
	/// Ignores timeScope and only records the id; the plug-in's call opens the Game Center
	/// leaderboard view.
	/// </summary>
	public static void showLeaderboardWithTimeScopeAndLeaderboard(GameCenterLeaderboardTimeScope timeScope, string leaderboardId)
	{
		shownLeaderboards.Add(leaderboardId);
	}
}
