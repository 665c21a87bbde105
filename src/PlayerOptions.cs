/*
 * Singleton panel for one selected player that opens at most one tab at a time. Calling OpenTab
 * with the open index closes that tab. Close first shuts an open tab and hides the whole panel
 * only when no tab was open. Update reopens the current tab if it was deactivated from elsewhere.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerOptions : MonoBehaviour {
	private static PlayerOptions instance;
	public int playerSelected;
	public int tabIndex;
	public List<GameObject> tabs;
	public GameObject mainScreen;
	public GameObject stashBtn;
	
	public GameObject useItemBtn;

	public static PlayerOptions Instance {
		get { return instance; }
	}
	
	void Awake() {
		instance = this;
	}
	
	/// <summary>
	/// Returns the party member at playerSelected. If there is none, it returns the tavern's
	/// current character while the tavern panel is active, and otherwise null.
	/// </summary>
	public Character playerSelectedGO {
		get { 
			Character c = null;
			if(GameManager.Instance.players.ContainsKey(playerSelected)) {
				c = GameManager.Instance.players[playerSelected];
			} else if(ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf) {
				c = GameManager.Instance.tavernPlayers[ScreenHelper.Instance.GetScreen("Panel-Tavern").GetComponent<TavernScreen>().curr];
			}
		
			return c;
		}
	}

	void OnEnable() {
		tabIndex = -1;
		mainScreen.SetActiveRecursively(true);
		
		// With no usable items, the item button is drawn at half alpha and its collider is
		// disabled so it cannot be clicked.
		if(GameManager.Instance.NumberOfUsableItemsOutsideBattle() <= 0) {
			useItemBtn.transform.Find("Sprite").GetComponent<UISprite>().color = new Color(1f,1f,1f,0.5f);
			useItemBtn.GetComponentInChildren<Collider>().enabled = false;
		} else {
			useItemBtn.transform.Find("Sprite").GetComponent<UISprite>().color = new Color(1f,1f,1f,1f);
			useItemBtn.GetComponentInChildren<Collider>().enabled = true;
		}
		
		// Stash and item buttons are hidden during battle.
		stashBtn.SetActiveRecursively(MasterManager.Instance.battleMode == false);
		useItemBtn.SetActiveRecursively(MasterManager.Instance.battleMode == false);
		
		// Indexes below 5 are treated as party slots, and opening the panel clears that player's
		// level-up notice.
		if(playerSelected < 5) {
			GameManager.Instance.players[playerSelected].levelUpNotice = false;
		}
	}
	
	void CloseAll() {
		foreach(GameObject t in tabs) {
			t.SetActiveRecursively(false);
		}
	}

	void Update () {
		if(tabIndex != -1 && !tabs[tabIndex].active) {
			OpenTab(tabIndex);
		}
	}

	public void OpenTab(int index) {
		// Reset
		CloseAll();
		
		if(tabIndex != index) {
			tabIndex = index;
			tabs[tabIndex].SetActiveRecursively(true);
		} else {
			tabIndex = -1;
		}
	}
	
	public void NextPlayer() {
		// Moves to the next player, refreshes the sheet panel, and clears the level-up notice of
		// the player now shown.
		playerSelected = Helper.GetNextPlayer(playerSelected, true);
		ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0);
		GameManager.Instance.players[playerSelected].levelUpNotice = false;
	}
	
	public void PreviousPlayer() {
		playerSelected = Helper.GetNextPlayer(playerSelected, false);
		ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0);
		GameManager.Instance.players[playerSelected].levelUpNotice = false;
	}
	
	public void Close() {
		CloseAll();
		
		if(tabIndex == -1) {
			mainScreen.SetActiveRecursively(false);
			gameObject.SetActiveRecursively(false);
		} else {
			tabIndex = -1;
		}
	}
}
