/*
 * Holds a player's battle choice: each handler stores one Choice code in the public field choice.
 */
using UnityEngine;

public class PlayerBattleScreen : MonoBehaviour {

	public const int ChoiceNone = 0;
	public const int ChoiceAttack = 1;
	public const int ChoiceSkill = 2;
	public const int ChoiceItem = 3;
	public const int ChoiceRun = 4;
	
	public UILabel playerName;
	
	[HideInInspector]
	public int playerIndex;
	[HideInInspector]
	public int choice;
	
	void OnEnable() {
		// The choice is reset on each enable. playerIndex must be an occupied chair, or the
		// dictionary lookup throws.
		choice = ChoiceNone;
		playerName.text = GameManager.Instance.players[playerIndex].charName;
	}
	
	void Attack() {
		choice = ChoiceAttack;
	}
	
	void UseSkill() {
		choice = ChoiceSkill;
	}
	
	void UseItem() {
		choice = ChoiceItem;
	}
	
	void Run() {
		choice = ChoiceRun;
	}
}
