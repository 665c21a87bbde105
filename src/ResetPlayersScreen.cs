/*
 * A popup that either resets one character's skills for 150 gold or deletes a character. Picking a
 * mode hides the mode and close buttons, shows cancel, and subscribes this object to
 * "choosePlayer" messages. _ChoosePlayer stores the picked index in position and asks for
 * confirmation, using isRemovingPlayer to choose which question to ask. A confirmed action stops
 * listening, changes the character data, saves all characters and hides the screen.
 */
using UnityEngine;

public class ResetPlayersScreen : MonoBehaviour {
	public UILabel label;

	public GameObject skillsBtn;
	public GameObject removeBtn;
	
	public GameObject cancelBtn;
	public GameObject closeBtn;
	
	/// <summary>
	/// Set by the chosen mode and read by _ChoosePlayer to pick the removal or reset confirmation.
	/// </summary>
	private bool isRemovingPlayer;
	/// <summary>
	/// Index from the latest choosePlayer message, read later by whichever confirm method runs.
	/// </summary>
	private int position;
	
	private void OnEnable() {
		label.text = Language.Get("ResetPlayer_Intro", "Interface");
		cancelBtn.SetActiveRecursively(false);
	}
	
	private void ResetSkills() {
		isRemovingPlayer = false;
		// The 150 shown here must match the SpendGold(150) charge in ConfirmResetSkills.
		label.text = Language.Get("ResetPlayer_Skills", "Interface") + " [F0D209]&[000000]150.";
		removeBtn.SetActiveRecursively(false);
		skillsBtn.SetActiveRecursively(false);
		
		closeBtn.SetActiveRecursively(false);
		cancelBtn.SetActiveRecursively(true);
		Messenger.Listen("choosePlayer", gameObject);
	}
	
	private void RemovePlayer() {
		// Removal is refused while two or fewer players exist, so this screen never lowers the
		// count below two.
		if(GameManager.Instance.players.Count <= 2) {
			Helper.Alert(Language.Get("ResetPlayer_ErrorRemoving_Title", "Interface"),
							Language.Get("ResetPlayer_ErrorRemoving", "Interface"));
			return;
		}
		isRemovingPlayer = true;
		label.text = Language.Get("ResetPlayer_Delete", "Interface");
		removeBtn.SetActiveRecursively(false);
		skillsBtn.SetActiveRecursively(false);
		
		closeBtn.SetActiveRecursively(false);
		cancelBtn.SetActiveRecursively(true);
		Messenger.Listen("choosePlayer", gameObject);
	}
	
	private void _ChoosePlayer(MessageChoosePlayer msg) {
		// A negative index is ignored, and the screen keeps waiting for a real pick.
		if(msg.index >= 0) {
			position = msg.index;
			if(isRemovingPlayer) {
				// The method names passed with this gameObject are the confirm and cancel handlers
				// defined below.
				Helper.Question(Language.Get("ResetPlayer_ConfirmRemoving_Title", "Interface"),
								Language.Get("ResetPlayer_ConfirmRemoving", "Interface") + " [339933]" +
								GameManager.Instance.players[position].charName + ", " + GameManager.Instance.players[position].characterClass.className
								+ " [000000]?", gameObject, "ConfirmRemovePlayer", "Cancel");
			} else {
				Helper.Question(Language.Get("ResetPlayer_ConfirmReseting_Title", "Interface"),
								Language.Get("ResetPlayer_ConfirmReseting", "Interface") + " [339933]" +
								GameManager.Instance.players[position].charName + ", " + GameManager.Instance.players[position].characterClass.className
								+ " [000000]?", gameObject, "ConfirmResetSkills", "Cancel");
			}
		}
	}
	
	private void ConfirmRemovePlayer() {
		Messenger.StopListen("choosePlayer", gameObject);
		// The character's GameObject is destroyed before the list entry is dropped and the save
		// runs.
		Destroy(GameManager.Instance.players[position].gameObject);
		GameManager.Instance.players.Remove(position);
		SaveManager.Instance.SaveCharacters();
		gameObject.SetActiveRecursively(false);
	}
	
	private void ConfirmResetSkills() {
		Messenger.StopListen("choosePlayer", gameObject);
		
		// When SpendGold returns false, the skills are left untouched and an out-of-gold alert is
		// shown instead.
		if(!GameManager.Instance.SpendGold(150)) {
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("ResetPlayer_NotEnoughGold", "Interface"));
			return;
		}
		
		Character character = GameManager.Instance.players[position];
		int points = 0;
		// Each skill's levels are refunded as points. For example, levels 3, 2 and 0 give 5 points
		// and leave every level at 0.
		foreach(Skill s in character.skills) {
			points += s.level;
			s.level = 0;
		}
		character.skillPoints += points;
		SaveManager.Instance.SaveCharacters();
		gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Returns to the first choice state and also serves as the Question cancel handler.
	/// </summary>
	private void Cancel() {
		label.text = Language.Get("ResetPlayer_Intro", "Interface");
		removeBtn.SetActiveRecursively(true);
		skillsBtn.SetActiveRecursively(true);
		
		closeBtn.SetActiveRecursively(true);
		cancelBtn.SetActiveRecursively(false);
		Messenger.StopListen("choosePlayer", gameObject);
	}
	
	private void Close() {
		gameObject.SetActiveRecursively(false);
	}
}
