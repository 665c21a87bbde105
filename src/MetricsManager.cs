/*
 * Sends play telemetry as JSON over HTTP. Start reports a start-game event plus three meta events,
 * quitting reports an exit-game event with session length, and SendData reports one custom game
 * event. Each path builds a JSONArray of event objects for Send, which wraps it with a persisted
 * user id and fixed tags before posting.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using Boomlagoon.JSON;

public class MetricsManager : MonoBehaviour {
	private static MetricsManager instance;
	
	public static MetricsManager Instance {
		get {
			 // Null until an instance's Awake has run; with several instances, the last one to
			 // wake is returned.
			 return instance; 
		}
	}
	
	void Awake() {
		instance = this;
	}
	
	void Start () {
		SendStartSession();
	}
	
	void OnApplicationQuit () {
		SendEndSession();
	}
	
	public void Send (JSONArray data) {
		JSONObject sessionData = new JSONObject();
		sessionData.Add("userid", GetUserID());
		sessionData.Add("universe", "steam");
		sessionData.Add("game", "kopp");
		sessionData.Add("data", data);
		
		Hashtable header = new Hashtable();
		header.Add("Content-Type", "application/vnd.publisher.telemetry+json");
		
		WWW www = new WWW("http://api.telemetry.example/statistics/kopp", Encoding.UTF8.GetBytes(sessionData.ToString()), header);
	}
	
	public void SendStartSession () {
		JSONObject data = new JSONObject();
		// Substring(0, 23) keeps the round-trip format only up to milliseconds
		// (yyyy-MM-ddTHH:mm:ss.fff), dropping further fraction digits and the offset.
		data.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		data.Add("event", "start-game");
		
		JSONObject gameLanguage = new JSONObject();
		gameLanguage.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		gameLanguage.Add("event", "meta");
		gameLanguage.Add("game-language", Language.CurrentLanguage().ToString().ToLower());
		
		JSONObject osLanguage = new JSONObject();
		osLanguage.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		osLanguage.Add("event", "meta");
		osLanguage.Add("os-language", Application.systemLanguage.ToString());
		
		JSONObject osVersion = new JSONObject();
		osVersion.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		osVersion.Add("event", "meta");
		osVersion.Add("os-version", System.Environment.OSVersion.Platform.ToString());
		
		JSONArray sessionData = new JSONArray();
		sessionData.Add(data);
		sessionData.Add(gameLanguage);
		sessionData.Add(osLanguage);
		sessionData.Add(osVersion);
		Send(sessionData);
	}
	
	public void SendEndSession () {
		JSONObject data = new JSONObject();
		data.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		data.Add("event", "exit-game");
		// Seconds since the application started, rounded; for example 125.6 becomes 126.
		data.Add("session-length", Mathf.RoundToInt(Time.realtimeSinceStartup));

		JSONArray sessionData = new JSONArray();
		sessionData.Add(data);
		Send(sessionData);
	}
	
	public void SendData (string id, string info) {
		JSONObject data = new JSONObject();
		data.Add("timestamp", System.DateTime.Now.ToString("o").Substring(0, 23));
		data.Add("event", "game");
		// The caller's id becomes the field name.
		data.Add(id, info);

		JSONArray sessionData = new JSONArray();
		sessionData.Add(data);
		Send(sessionData);
	}
	
	private string GetUserID () {
		// The default, current round-trip time plus a hyphen and four digits each 0 to 9, is used
		// only when no id is stored; writing it back makes the first one persist.
		string id = PlayerPrefs.GetString("uniqueUserID", System.DateTime.Now.ToString("o")+"-"+Random.Range(0, 10)+""+Random.Range(0, 10)+""+Random.Range(0, 10)+""+Random.Range(0, 10));
		PlayerPrefs.SetString("uniqueUserID", id);
		return id;
	}
}
