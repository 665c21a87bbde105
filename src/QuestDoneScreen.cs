/*
 * Shows an end-of-quest result panel. SetScreen fills the labels from the strings it is given and
 * from the first dropped item, then starts a coroutine that reveals them in timed steps with
 * iTween scale punches. Update counts the time since the panel was shown, and Close uses that time
 * to ignore early dismissals. Deactivating the object triggers OnDisable, which saves data and
 * then runs Complete. Complete pays out a delivered quest's experience and gold, saves quests, and
 * on the campaign's end quest reports score and achievements and opens the campaign-complete
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestDoneScreen : MonoBehaviour 
{
	public GameObject questDone;
	public UILabel experience;
	public UILabel questText;
	public UILabel gold;
	
	public UISprite item;
	public UILabel itemName;
	public UILabel itemDescription;
	
	/// <summary>
	/// Kept from SetScreen so AnimateScreen can choose its reveal sequence by whether anything
	/// dropped.
	/// </summary>
	List<Item> itemsDropped;
	
	/// <summary>
	/// Seconds since SetScreen reset it to zero; only Close reads it.
	/// </summary>
	float timerToClose;
	
	void Update()
	{
		timerToClose += Time.deltaTime;
	}
	
	public void SetScreen(string experience, string questText, string gold, List<Item> itemsDropped)
	{
		MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
		
		gameObject.SetActiveRecursively(true);
		timerToClose = 0.0f;
		
		// A value of exactly "0" blanks the label; for example "150" shows "150 " followed by the
		// localized suffix.
		this.experience.text = (experience == "0" ? string.Empty : experience + " " + Language.Get("Victory_XpForParty", "Interface"));
		this.gold.text = (gold == "0" ? string.Empty : "& " + gold);
		this.questText.text = questText;
		
		this.itemsDropped = itemsDropped;
		
		// Only the first entry's image, name and description are shown, prefixed by the total
		// count, so three entries give "x3 " before the first entry's name.
		if(itemsDropped.Count > 0 && itemsDropped[0] != null)
		{
			item.gameObject.SetActiveRecursively(true);
			item.spriteName = itemsDropped[0].Image;
			item.MakePixelPerfect();
			
			itemName.text = "x" + itemsDropped.Count + " " + itemsDropped[0].itemName;
			itemDescription.text = itemsDropped[0].Description;
		}
		else
		{
			item.gameObject.SetActiveRecursively(false);
			itemName.text = string.Empty;
			itemDescription.text = string.Empty;
		}
		
		// The coroutine hides every element first, so the content set above appears only as it is
		// revealed.
		StartCoroutine(AnimateScreen());
	}
	
	IEnumerator AnimateScreen()
	{
		experience.gameObject.SetActiveRecursively(false);
		questText.gameObject.SetActiveRecursively(false);
		gold.gameObject.SetActiveRecursively(false);
		item.gameObject.SetActiveRecursively(false);
		itemName.gameObject.SetActiveRecursively(false);
		itemDescription.gameObject.SetActiveRecursively(false);
		
		// Stops tweens still running on the banner before its scale is reset, so a repeated call
		// starts from a clean state.
		iTween.Stop(questDone);
		
		// The base scale is reset on each call, so both the 1.2x growth over 25 s and the 0.5x
		// punch are measured from 270 by 70.
		questDone.transform.localScale = new Vector3(270.0f, 70.0f, 1.0f);
		iTween.ScaleTo(questDone, iTween.Hash("scale", questDone.transform.localScale * 1.2f, "time", 25.0f, "looptype", iTween.LoopType.none, "delay", 0.6f, "ignoretimescale", true));
		
		iTween.PunchScale(questDone, iTween.Hash("amount", questDone.transform.localScale * 0.5f,  "time", 0.5f, "ignoretimescale", true));
	
		yield return new WaitForSeconds(1.0f);
		questText.gameObject.SetActiveRecursively(true);

		// With no drop, gold and experience appear 2.1 s after the start; with a drop, they appear
		// at 1.6 s and the item follows at 2.1 s.
		if(itemsDropped.Count == 0)
		{
			yield return new WaitForSeconds(1.1f);
			gold.gameObject.SetActiveRecursively(true);
			experience.gameObject.SetActiveRecursively(true);
			
			iTween.PunchScale(experience.gameObject, iTween.Hash("amount", experience.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			iTween.PunchScale(gold.gameObject, iTween.Hash("amount", gold.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
		}
		else
		{
			yield return new WaitForSeconds(0.6f);
			gold.gameObject.SetActiveRecursively(true);
			experience.gameObject.SetActiveRecursively(true);
			
			iTween.PunchScale(experience.gameObject, iTween.Hash("amount", experience.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			iTween.PunchScale(gold.gameObject, iTween.Hash("amount", gold.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			
			yield return new WaitForSeconds(0.5f);
			item.gameObject.SetActiveRecursively(true);
			itemName.gameObject.SetActiveRecursively(true);
			itemDescription.gameObject.SetActiveRecursively(true);
			
			iTween.PunchScale(item.gameObject, iTween.Hash("amount", item.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			iTween.PunchScale(itemName.gameObject, iTween.Hash("amount", itemName.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			iTween.PunchScale(itemDescription.gameObject, iTween.Hash("amount", itemDescription.transform.localScale * 0.3f,  "time", 0.5f, "ignoretimescale", true));
			
		}
	}
	
	void Close()
	{
		// A dismissal before 2.35 s is ignored, which is just after the last reveal step at 2.1 s.
		if(timerToClose > 2.35f)
			gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Any deactivation, not only one from Close, saves the data and runs Complete.
	/// </summary>
	void OnDisable()
	{
		Crypt.Instance.TrySaveData();
		
		Complete();
	}
	
	void Complete()
	{
		Quest currQuest = GameManager.Instance.currentQuest;
		
		// Rewards are paid only for Delivered quests, and the current quest is cleared before the
		// payout.
		if(currQuest.questState == QuestState.Delivered)
		{
			GameManager.Instance.currentQuest = null;

			int totalExpGained = 0;
			int exp = currQuest.experienceGained;
			int gold = currQuest.goldGained;
			
			totalExpGained += exp;
			
			// Follow-up quests add the experience and gold of every earlier quest in the chain;
			// for example, 100 experience with predecessors worth 50 and 30 gives 180.
			if(currQuest.isFollowUp)
			{
				for(Quest q = currQuest.previousQuest; q != null; q = q.previousQuest)
				{
					totalExpGained += q.experienceGained;
					gold += q.goldGained;
				}
			}
			
			GameManager.Instance.DistributeExp(totalExpGained);
			GameManager.Instance.GainGold(gold);

			Destroy(currQuest.gameObject);
		}
		
		MediaLibrary.Instance.PlayMusicFromPlace(true);
		
		SaveManager.Instance.SaveQuests();
		
			// campaignNum becomes the 1-based position of the current campaign in the library list
			// and serves as the suffix of the leaderboard and achievement IDs.
			if(currQuest.name == GameManager.Instance.currentCampaign.endQuest.name)
			{
				int campaignNum = 0;
				
				foreach(Campaign campaign in GameLibrary.Instance.campaigns)
				{
					campaignNum ++;
				    if(campaign == GameManager.Instance.currentCampaign)
				        break;
				}

				// sending high score to leaderboard and achievements
				Score.report("knightspp.leaderboard.campaign"+campaignNum,GameManager.Instance.campaignDuration);
				Achievement.report("knightspp.achievement.campaign"+campaignNum);

				// The extra achievement is reported only when all five listed keys exist in
				// Crypt's stored data.
				if(Crypt.Instance.hasKey("Player-Ann") && Crypt.Instance.hasKey("Player-Bea") && Crypt.Instance.hasKey("Player-Cid") && Crypt.Instance.hasKey("Player-Dov") && Crypt.Instance.hasKey("Player-Eli"))
				{
					Achievement.report("knightspp.achievement.gamedevgame");
				}
				ScreenHelper.Instance.GetScreen("Panel-CampaignComplete").SetActiveRecursively(true);
			}
	}
}
