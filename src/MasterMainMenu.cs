using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script that control the size, visibility and
/// actions of the master circled main menu.
/// It also shows a notification in some buttons
/// to warn the player that he can perform an action.
/// </summary>
public class MasterMainMenu : MonoBehaviour {

	/// <summary>
	/// The battle button prefab.
	/// </summary>
	public GameObject battleBtn;
	
	/// <summary>
	/// The battle btn shine.
	/// </summary>
	public GameObject battleBtnShine;
	
	/// <summary>
	/// The map button.
	/// </summary>
	public GameObject mapBtn;
	
	/// <summary>
	/// The map btn shine.
	/// </summary>
	public GameObject mapBtnShine;
	
	/// <summary>
	/// The camp button.
	/// </summary>
	public GameObject campBtn;
	
	/// <summary>
	/// The camp btn shine.
	/// </summary>
	public GameObject campBtnShine;
	
	/// <summary>
	/// The inn button.
	/// </summary>
	public GameObject innBtn;
	
	/// <summary>
	/// The inn btn shine.
	/// </summary>
	public GameObject innBtnShine;
	
	/// <summary>
	/// The quest button.
	/// </summary>
	public GameObject questBtn;
	
	/// <summary>
	/// The quest btn shine.
	/// </summary>
	public GameObject questBtnShine;
	
	/// <summary>
	/// The blacksmith button.
	/// </summary>
	public GameObject blacksmithBtn;
	
	/// <summary>
	/// The blacksmith btn shine.
	/// </summary>
	public GameObject blacksmithBtnShine;
	
	/// <summary>
	/// The enchanter button.
	/// </summary>
	public GameObject enchanterBtn;
	
	/// <summary>
	/// The enchanter btn shine.
	/// </summary>
	public GameObject enchanterBtnShine;
	
	/// <summary>
	/// The stash button.
	/// </summary>
	public GameObject stashBtn;
	
	/// <summary>
	/// The stash btn shine.
	/// </summary>
	public GameObject stashBtnShine;
	
	/// <summary>
	/// The reset players button.
	/// </summary>
	public GameObject resetPlayersBtn;
	
	/// <summary>
	/// The reset players btn shine.
	/// </summary>
	public GameObject resetPlayersBtnShine;
	
	/// <summary>
	/// The system button.
	/// </summary>
	public GameObject systemBtn;
	
	/// <summary>
	/// The system btn shine.
	/// </summary>
	public GameObject systemBtnShine;
	
	/// <summary>
	/// The dungeon button.
	/// </summary>
	public GameObject dungeonBtn;
	
	/// <summary>
	/// The dungeon btn shine.
	/// </summary>
	public GameObject dungeonBtnShine;
	
	/// <summary>
	/// The tip tap on chair.
	/// </summary>
	public GameObject tipTapOnChair;

	/// <summary>
	/// Tells the Master Manager that the player
	/// took an action, so the next "Back" command
	/// will be caught by this instance of a screen.
	/// </summary>
	void OnDisable()
	{
		MasterManager.Instance.showMainMenu = false;
	}

	/// <summary>
	/// Updates the master circled menu.
	/// </summary>
	void Update() {
		if(GameManager.Instance.players.Count > 1) {
			if(tipTapOnChair.active)
				tipTapOnChair.SetActiveRecursively(false);
		}	
	}
	
	/// <summary>
	/// Redistribute the buttons in a cicle menu.
	/// At maximum there are 2 rows of buttons.
	/// If the number of buttons is 5, the first
	/// row holds 3 buttons.
	/// </summary>
	void OnEnable() {
		MasterManager.Instance.showMainMenu = true;

		gameObject.transform.localScale = Vector3.one;
		iTween.PunchScale(gameObject, transform.localScale * 0.1f, 0.6f);
						
		if (GameManager.Instance.players.Count <= 1) {
			tipTapOnChair.SetActiveRecursively(true);
			battleBtn.SetActiveRecursively(false);
			mapBtn.SetActiveRecursively(false);
			campBtn.SetActiveRecursively(false);
			innBtn.SetActiveRecursively(false);
			questBtn.SetActiveRecursively(false);
			blacksmithBtn.SetActiveRecursively(false);
			enchanterBtn.SetActiveRecursively(false);
			stashBtn.SetActiveRecursively(false);
			systemBtn.SetActiveRecursively(false);
			resetPlayersBtn.SetActiveRecursively(false);
			dungeonBtn.SetActiveRecursively(false);
			return;
		}
		
		List<GameObject> buttonsOn = new List<GameObject>();
		Place currentPlace = GameLibrary.Instance.GetCurrentPlace();
		bool isAlive = GameManager.Instance.PlayersAlive() > 0;
		
		// Can battle
		if (currentPlace.elements.canBattle && isAlive) {
			battleBtn.SetActiveRecursively(true);
			battleBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(battleBtn);
		} else {
			battleBtn.SetActiveRecursively(false);
		}
		
		// Can travel
		if (currentPlace.elements.canTravel && isAlive) {
			mapBtn.SetActiveRecursively(true);
			mapBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(mapBtn);
		} else {
			mapBtn.SetActiveRecursively(false);
		}
		
		// Can rest
		if (currentPlace.elements.canRest && isAlive) {
			if (currentPlace.elements.haveInn) {
				innBtn.SetActiveRecursively(true);
				innBtnShine.SetActiveRecursively(false);
				campBtn.SetActiveRecursively(false);
				buttonsOn.Add(innBtn);
			} else {
				innBtn.SetActiveRecursively(false);
				campBtn.SetActiveRecursively(true);
				campBtnShine.SetActiveRecursively(false);
				buttonsOn.Add(campBtn);
			}
		} else {
			innBtn.SetActiveRecursively(false);
			campBtn.SetActiveRecursively(false);
		}
		
		// Have quest
		if ((currentPlace.QuestCompletedPercentage < 1f
			|| GameManager.Instance.currentQuest != null
			|| GameManager.Instance.isInitialQuestNotCompleted())
			&& isAlive) {
			questBtn.SetActiveRecursively(true);
			if (GameManager.Instance.currentQuest) {
				questBtnShine.SetActiveRecursively(GameManager.Instance.currentQuest.questAlert);
			} else {
				questBtnShine.SetActiveRecursively(GameManager.Instance.isInitialQuestNotCompleted());
			}
			buttonsOn.Add(questBtn);
		} else {
			questBtn.SetActiveRecursively(false);
		}
		
		// Have blacksmith
		if (currentPlace.elements.haveBlacksmith && isAlive) {
			blacksmithBtn.SetActiveRecursively(true);
			blacksmithBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(blacksmithBtn);
		} else {
			blacksmithBtn.SetActiveRecursively(false);
		}
		
		// Have enchanter
		if (currentPlace.elements.haveEnchanter && isAlive) {
			enchanterBtn.SetActiveRecursively(true);
			enchanterBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(enchanterBtn);
		} else {
			enchanterBtn.SetActiveRecursively(false);
		}
		
		// Have dungeon
		if (currentPlace.elements.isDungeon && isAlive) {
			dungeonBtn.SetActiveRecursively(true);
			dungeonBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(dungeonBtn);
		} else {
			dungeonBtn.SetActiveRecursively(false);
		}
		
		// Always have stash and system panel
		if (isAlive) {
			stashBtn.SetActiveRecursively(true);
			stashBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(stashBtn);
		} else {
			stashBtn.SetActiveRecursively(false);
		}
		
		if (currentPlace.elements.haveStrangeGuy && isAlive) {
			resetPlayersBtn.SetActiveRecursively(true);
			resetPlayersBtnShine.SetActiveRecursively(false);
			buttonsOn.Add(resetPlayersBtn);
		} else {
			resetPlayersBtn.SetActiveRecursively(false);
		}

		systemBtn.SetActiveRecursively(true);
		systemBtnShine.SetActiveRecursively(false);
		buttonsOn.Add(systemBtn);

		int current = 0;
		int count = 0;
		int columns = buttonsOn.Count == 5 ? 3 : 4;
		Vector3 offset = new Vector3(buttonsOn.Count == 5 ? -68 : -98, 157, 0); 
		foreach (GameObject obj in buttonsOn) {
			obj.transform.localPosition = 
				new Vector3(current * 67, -count * 67, 0) + offset;
			current++;
			if (current % columns == 0 && count == 0) {
				count++;
				current = 0;
			}
		}

		if (columns == 4) {
			for (int i = buttonsOn.Count - 1; i >= 4; i--) {
				buttonsOn[i].transform.localPosition += 
					new Vector3(35 * (8 - buttonsOn.Count), 0, 0);
			}
		} else if (buttonsOn.Count == 5) {
			for (int i = buttonsOn.Count - 1; i >= 3; i--) {
				buttonsOn[i].transform.localPosition += 
					new Vector3(35 * (6 - buttonsOn.Count), 0, 0);
			}
		}

		if (buttonsOn.Count < 4) {
			for (int i = 0; i < buttonsOn.Count; i++) {
				buttonsOn[i].transform.localPosition += 
					new Vector3(35 * (4 - buttonsOn.Count), 0, 0);
			}
		}
	}
}
