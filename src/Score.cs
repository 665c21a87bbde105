/*
 * Reports scores to Game Center only for leaderboard ids found in the list set on the scene
 * object. Awake must run before any report call. reportAdd keeps a running total in Crypt player
 * prefs and reports that total instead of the added amount.
 */
using UnityEngine;
using System.Collections.Generic;

public class Score : MonoBehaviour 
{
	#region SINGLETON

	private static Score instance;
	
	public List<string> identifier = new List<string>(6);
	
	public static List <string> identifiers = new List<string>(6);
	
	public static Score Instance
	{
		get
		{
			return instance;
		}
	}
	
	#endregion
	
	
	void Awake() 
	{
		instance = this;
		// This shares the same list object rather than copying it, so later changes to identifier
		// are seen by the static methods.
		identifiers = identifier;
	}
	
	public static void report(string id, int aValue) {
		if (identifiers.Contains(id)) {
			GameCenterBinding.reportScore(System.Convert.ToInt64(aValue), id);
		}
	}
	
	public static void reportAdd(string id, int aValue) {
		if (identifiers.Contains(id)) {
			Crypt.Instance.setPlayerPrefs(id, (Crypt.Instance.getPlayerPrefsInt(id, "0") + aValue).ToString());
			GameCenterBinding.reportScore(Crypt.Instance.getPlayerPrefsInt(id), id);
		}
	}
	
	//Methods to show GameCenter
	public static void showLeaderboard(string id) {
		GameCenterBinding.showLeaderboardWithTimeScopeAndLeaderboard(GameCenterLeaderboardTimeScope.Today, id);
	}
}
