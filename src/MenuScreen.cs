/*
 * Runs the title menu: its handlers open the new game, load game or system panels or the shop,
 * continue the last played slot, or hide the menu.
 */
using UnityEngine;

public class MenuScreen : MonoBehaviour {

	public GameObject continueBtn;
	
	// The title menu in the room
	void OnEnable() {
		// An unset LastPlayedGame reads as slot 0, and Continue shows only when that slot has a
		// SavedGame_ key.
		continueBtn.SetActiveRecursively(Crypt.Instance.hasKey("SavedGame_" + Crypt.Instance.getPlayerPrefsInt("LastPlayedGame", "0")));
	}
	
	void Continue() {
		GameManager.Instance.currentSavedGame = Crypt.Instance.getPlayerPrefsInt("LastPlayedGame", "0");
		SaveManager.Instance.ContinueSavedGame();
	}
	
	void NewGame() {
		ScreenHelper.Instance.GetScreen("Panel-NewGame").SetActiveRecursively(true);
	}
	
	void LoadGame() {
		ScreenHelper.Instance.GetScreen("Panel-LoadGame").SetActiveRecursively(true);
	}
	
	void Shop() {
		MasterManager.Instance.Shop();
	}
	
	void System() {
		ScreenHelper.Instance.GetScreen("Panel-System").SetActiveRecursively(true);
	}
	
	void Close() {
		gameObject.SetActiveRecursively(false);
	}
}
