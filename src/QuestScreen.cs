/*
 * When the panel is enabled, it reads the current quest from GameManager and either hands off at
 * once (a quest alert, or a completed quest at its delivery place) or builds a chat balloon with
 * the quest story and shows only the buttons that fit the quest's state. A delivered quest is
 * recorded, then replaced by its follow-up or rewarded through the QuestDone screen, and quests
 * are saved. The private handlers Close, Complete, Travel, Battle, Restart and Abandon each hide
 * the panel after acting. OnDisable stops the master sprite animation and destroys the balloon
 * made in OnEnable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestScreen : MonoBehaviour {
	/// <summary>
	/// Balloon instance created on every enable; kept so OnDisable can destroy it.
	/// </summary>
	private GameObject chatBaloon;
	public UILabel dynamicDescriptionLabel;
	public UILabel titleLabel;
	
	public GameObject closeBtn;
	public GameObject completedBtn;
	public GameObject travelBtn;
	public GameObject battleBtn;
	public GameObject abandonBtn;
	public GameObject restartBtn;
	
	private void OnEnable() {
		Quest quest = GameManager.Instance.currentQuest;
		
		// An alert hides the panel and lets the quest update its state instead of showing it,
		// except in Restart, which falls through so the restart options are shown.
		if(quest.questAlert && quest.questState != QuestState.Restart) {
			gameObject.SetActiveRecursively(false);
			quest.UpdateQuestState();
			return;
		} else if (quest.questState == QuestState.Completed && quest.deliveryPlace.placeName == GameLibrary.Instance.GetCurrentPlace().placeName) {
			gameObject.SetActiveRecursively(false);
			quest.QuestCompleteAndDelivered();
			quest.UpdateQuestState();
			return;
		}
		
		// Only the exact speaker "Master" gets the master balloon; any other value is used as the
		// NPC sprite name.
		if(quest.StorySpeaker == "Master") {
			chatBaloon = (GameObject) Instantiate(MediaLibrary.Instance.panelChatBaloon);
			ChatBaloon cb = chatBaloon.GetComponent<ChatBaloon>();
			cb.textLabel.text = quest.Story;
			cb.showNextButton = false;
			cb.target = Vector3.zero;
			cb.playerIndex = -1;
		} else {
			chatBaloon = (GameObject) Instantiate(MediaLibrary.Instance.panelChatBaloonNPCLeft);
			ChatBaloonNPC cb = chatBaloon.GetComponent<ChatBaloonNPC>();
			cb.textLabel.text = quest.Story;
			cb.sprite.spriteName = quest.StorySpeaker;
			cb.sprite.MakePixelPerfect();
			cb.showNextButton = false;
		}
		// Parenting under ScreenHelper and resetting local position and scale puts the balloon at
		// the origin at unit scale, whatever the prefab's transform.
		chatBaloon.transform.parent = ScreenHelper.Instance.transform;
		chatBaloon.transform.localPosition = Vector3.zero;
		chatBaloon.transform.localScale = Vector3.one;
		
		titleLabel.text = quest.questName;
		// Every button starts hidden; each branch below turns on only the ones it needs.
		travelBtn.SetActiveRecursively(false);
		battleBtn.SetActiveRecursively(false);
		completedBtn.SetActiveRecursively(false);
		closeBtn.SetActiveRecursively(false);
		abandonBtn.SetActiveRecursively(false);
		restartBtn.SetActiveRecursively(false);
		
		if(quest.questState == QuestState.Delivered) {
			// Quest COMPLETED
			GameManager.Instance.AddQuestCompleted(quest.name);	
			
			if(quest.followUp != null) {
				// FOLLOW UP QUEST
				GameManager.Instance.currentQuest = null;
				// Unity appends "(Clone)" to instantiated names, so the prefab name is copied
				// back; name checks such as the initial-quest test below rely on it.
				Quest newQuest = ((GameObject)Instantiate(quest.followUp.gameObject)).GetComponent<Quest>();
				newQuest.name = quest.followUp.name;
				GameManager.Instance.currentQuest = newQuest;
				Destroy(quest.gameObject);
				
				gameObject.SetActiveRecursively(false);
				newQuest.Startup();
			} else {
				// QUEST DONE! NO FOLLOW UP
				List<Item> itemPrize = new List<Item>();
				if(quest.prizeItem) {
					GameManager.Instance.AddItemToStash(quest.prizeItem);
					itemPrize.Add(quest.prizeItem);
				} else {
					// One roll is tested against both chances, so one roll can give both prizes:
					// with chances 0.5 (equipment) and 0.2 (usable), a roll of 0.3 gives only
					// equipment and 0.1 gives both.
					float dice = UnityEngine.Random.Range(0f,1f);
					if(dice < quest.increaseChanceEquip) {
						itemPrize.Add(GameManager.Instance.RandomPrizeItem(ItemType.Equipment));
					}
					if(dice < quest.increaseChanceItem) {
						itemPrize.Add(GameManager.Instance.RandomPrizeItem(ItemType.Usable));
					}
				}
				int exp = quest.experienceGained;
				int gold = quest.goldGained;
				// Rewards add up along the previousQuest chain: 50 exp here, plus 30 and 20 from
				// two earlier quests, shows 100.
				if(quest.isFollowUp) {
					Quest q = quest.previousQuest;
					while(q != null) {
						exp += q.experienceGained;
						gold += q.goldGained;
						q = q.previousQuest;
					}
				}
				ScreenHelper.Instance.GetScreen("Panel-QuestDone").GetComponent<QuestDoneScreen>().SetScreen(exp.ToString(),
																											 quest.storyEnd,
																											 gold.ToString(),
																											 itemPrize);
				// Moves the player only if a win destination is set and differs from the current
				// place.
				if(quest.teleportWin.Length > 0 && quest.teleportWin != GameManager.Instance.place) {
					GameManager.Instance.place = quest.teleportWin;
				}
				gameObject.SetActiveRecursively(false);
			}
			// Runs for both the follow-up and the reward branch.
			SaveManager.Instance.SaveQuests();
		} else if(quest.questState == QuestState.Failed) {
			// QUEST FAILED
			dynamicDescriptionLabel.text = Language.Get("Quest_Description_Failed", "Interface");
			completedBtn.SetActiveRecursively(true);
			// The completed button is relabelled "Close"; Complete then discards a non-follow-up
			// quest or sets a follow-up to Restart.
			completedBtn.GetComponentInChildren<UILabel>().text = "Close";
		} else if(quest.questState == QuestState.Completed && quest.deliveryPlace.placeName != GameLibrary.Instance.GetCurrentPlace().placeName) {
			dynamicDescriptionLabel.text = Language.Get("Quest_Description_Deliver", "Interface")
											.Replace("[place]", "[00CC00]" + quest.deliveryPlace.placeName + "[000000]");
			closeBtn.SetActiveRecursively(true);
			abandonBtn.SetActiveRecursively(true);
			travelBtn.SetActiveRecursively(true);
			GameManager.Instance.AddPlaceVisited(quest.deliveryPlace.name);
		} else if (quest.questState == QuestState.Started && quest.where.placeName != GameLibrary.Instance.GetCurrentPlace().placeName) {
			dynamicDescriptionLabel.text = Language.Get("Quest_Description_Travel", "Interface")
											.Replace("[place]", "[00CC00]" + quest.where.placeName + "[000000]");
			closeBtn.SetActiveRecursively(true);
			abandonBtn.SetActiveRecursively(true);
			travelBtn.SetActiveRecursively(true);
			GameManager.Instance.AddPlaceVisited(quest.where.name);
		} else if(quest.hasMonster && quest.questState == QuestState.Started) {
			string str = Language.Get("Quest_Description_Battle", "Interface")
				.Replace("[X]", "[00CC00]" + (quest.howMany - quest.currentHowMany) + "[000000]");
			str = str.Replace("[monster]", "[00CC00]" + quest.monster.charName + "[000000]");
			dynamicDescriptionLabel.text = str;
			closeBtn.SetActiveRecursively(true);
			abandonBtn.SetActiveRecursively(true);
			// Battle is offered only where the current place allows it.
			if(GameLibrary.Instance.GetCurrentPlace().elements.canBattle) {
				battleBtn.SetActiveRecursively(true);
			}

		} else if(quest.hasItem && quest.questState == QuestState.Started) {
			string str = Language.Get("Quest_Description_Collect", "Interface")
					.Replace("[X]", "[00CC00]" + (quest.howMany - quest.currentHowMany) + "[000000]");
			str = str.Replace("[item]", "[00CC00]" + quest.item.itemName + "[000000]");
			dynamicDescriptionLabel.text = str;
			closeBtn.SetActiveRecursively(true);
			abandonBtn.SetActiveRecursively(true);
			if(GameLibrary.Instance.GetCurrentPlace().elements.canBattle) {
				battleBtn.SetActiveRecursively(true);
			}
		} else if (quest.questState == QuestState.Restart) {
			dynamicDescriptionLabel.text = Language.Get("Quest_Description_Restart", "Interface");
			closeBtn.SetActiveRecursively(true);
			abandonBtn.SetActiveRecursively(true);
			restartBtn.SetActiveRecursively(true);
		} else {
			// Any other state counts as arriving at the current place, and the panel closes.
			quest.ArrivingAt(GameManager.Instance.place);
			Close();
		}
		
		// The campaign's first quest, matched by name, can never be abandoned.
		if(GameManager.Instance.currentCampaign.initialQuest.name == quest.name) { 
			abandonBtn.SetActiveRecursively(false);
		}
		
		if(!GameLibrary.Instance.GetCurrentPlace().elements.canTravel) { 
			abandonBtn.SetActiveRecursively(false);
		}
		
		// gameObject.active is false here if a branch above already hid the panel, so the master
		// sprite only animates while the screen stays open.
		MasterManager.Instance.AnimateMasterSprite(gameObject.active);
	}
	
	private void Close() {
		gameObject.SetActiveRecursively(false);
	}
	
	private void Complete() {
		Quest quest = GameManager.Instance.currentQuest;
		// A delivered quest is kept as it is; otherwise a follow-up quest is kept for a retry and
		// any other quest is removed.
		if(quest.questState != QuestState.Delivered) {
			if(!quest.isFollowUp) {
				GameManager.Instance.currentQuest = null;
				Destroy(quest.gameObject);
			} else {
				quest.questState = QuestState.Restart;
			}
		}
		SaveManager.Instance.SaveQuests();
		gameObject.SetActiveRecursively(false);
	}
	
	private void Travel() {
		ScreenHelper.Instance.GetScreen("Panel-Map").SetActiveRecursively(true);
		gameObject.SetActiveRecursively(false);
	}
	
	private void Battle() {
		ScreenHelper.Instance.GetScreen("Panel-Battle").SetActiveRecursively(true);
		gameObject.SetActiveRecursively(false);
	}
	
	private void Restart() {
		GameManager.Instance.currentQuest.Startup();
		gameObject.SetActiveRecursively(false);
	}
	
	private void Abandon() {
		// Only asks for confirmation, passing MasterManager's object and "AbandonQuest" to the
		// dialog; this panel hides without abandoning the quest itself.
		Helper.Question(Language.Get("QuestDone_Abandon_Confirm_Title", "Interface"),
						Language.Get("QuestDone_Abandon_Confirm", "Interface") + 
						" [11AA00]" + GameManager.Instance.currentQuest.questName + " [000000]?", 
						MasterManager.Instance.gameObject, "AbandonQuest", string.Empty);
		gameObject.SetActiveRecursively(false);
	}
	
	private void OnDisable() {
		MasterManager.Instance.AnimateMasterSprite(false);
		if(chatBaloon != null) Destroy(chatBaloon);
	}
}
