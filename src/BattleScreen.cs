/*
 * Lists the current place's monsters as buttons; a tap adds one to BattleManager while slots
 * remain, Fight starts the battle and Close clears the picks. slotsUsed must match the monsters
 * added, so both reset together on enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleScreen : MonoBehaviour {

	public GameObject listItemPrefab;
	public GameObject nest;
	
	private List<Character> placeMonsters;
	private int slotsUsed;
	
	void OnEnable() {
		BattleManager.Instance.ClearMonsters();
		slotsUsed = 0;
		foreach (Transform child in nest.GetComponentsInChildren<Transform>()) {
			if (nest.transform != child) {
				Destroy(child.gameObject);
			}
		}
		
		placeMonsters = GameLibrary.Instance.GetCurrentPlace().GetMonsters();
		for (int i = 0; i < placeMonsters.Count; i++) {
			Character monster = placeMonsters[i];
			GameObject listItem = (GameObject)Instantiate(listItemPrefab);
			listItem.transform.parent = nest.transform;
			// Rows step -60 in y, so the third monster sits at -120.
			listItem.transform.localPosition = new Vector3(0, -60 * i, -1);
			listItem.transform.localScale = Vector3.one;
			
			GUIButton guiButton = listItem.GetComponent<GUIButton>();
			guiButton.target = gameObject.name;
			guiButton.callback = "AddMonster";
			// The value indexes placeMonsters, which stays the same list until the next enable.
			guiButton.value = i;
			
			UISprite icon = listItem.transform.FindChild("Icon").GetComponent<UISprite>();
			icon.atlas = monster.GetComponentInChildren<UISprite>().atlas;
			icon.spriteName = monster.spriteName + "-idle-1";
			icon.MakePixelPerfect();
			
			listItem.GetComponentInChildren<UILabel>().text = monster.charName + " Lv." + monster.Level;
		}
	}
	
	// A giant takes the room of two
	void AddMonster(int index) {
		Character monster = placeMonsters[index];
		int room = monster.isGiant ? 2 : 1;
		// With 4 of 5 slots used, a giant (4 + 2 = 6) is refused and a normal monster fills the
		// fifth; a refused tap does nothing.
		if (slotsUsed + room > (MasterManager.Instance.canFight7Monsters ? 7 : 5)) {
			return;
		}
		BattleManager.Instance.AddMonster(monster);
		slotsUsed += room;
	}
	
	// Sent by BattleManager.MonsterTap
	void RemovedMonster(bool isGiant) {
		slotsUsed -= isGiant ? 2 : 1;
	}
	
	void Fight() {
		// With no monsters nothing happens, which also keeps the divisor below from being zero.
		if (GameManager.Instance.monsters.Count == 0) {
			return;
		}
		int levels = 0;
		foreach (Character monster in GameManager.Instance.monsters.Values) {
			levels += monster.Level;
		}
		float levelAvg = (float)levels / GameManager.Instance.monsters.Count;
		// Only an average more than 2 levels from the party's brings a chat: levels 5 and 8
		// average 6.5, which is 2.5 above a party average of 4.
		if (levelAvg > GameManager.Instance.levelAvg + 2) {
			ChatManager.Instance.RandomChat(ChatCategory.BattleIsHard, 0.5f);
		} else if (levelAvg < GameManager.Instance.levelAvg - 2) {
			ChatManager.Instance.RandomChat(ChatCategory.BattlePeaceOfCake, 0.5f);
		}
		gameObject.SetActiveRecursively(false);
		BattleManager.Instance.StartBattle();
	}
	
	void Close() {
		BattleManager.Instance.ClearMonsters();
		gameObject.SetActiveRecursively(false);
	}
}
