/*
 * Runs a quest-picking screen: on enable it either starts the campaign's initial quest directly or
 * builds one entry per quest type offered at the current place, with a list of targets for the
 * type. The player cycles the quest type and the target; each change recomputes the labels, the
 * sprite group and the set of matching quests in chooseFrom. Create then copies one of those
 * quests at random, starts it, saves, and hides the screen. questIndex and whatIndex are shared by
 * every method, so the lists must be built before UpdateLabels or UpdateChooseFrom reads them.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestCreateScreen : MonoBehaviour {

	public UILabel descriptionLabel;
	public UILabel whatLabel;
	public GameObject whatLabelNext;
	public GameObject whatLabelPrevious;
	public UILabel typeLabel;
	public GameObject typeLabelNext;
	public GameObject typeLabelPrevious;

	public GameObject WithStar;
	public GameObject WithoutStar;

	public GameObject spritesMonsters;
	public GameObject spritesItems;
	public GameObject spritesPeople;

	//List
	List<Quest> quests;

	int questIndex = 0;
	/// <summary>
	/// Index into whichever target list the current quest type uses; it is reset to 0 whenever the
	/// type changes.
	/// </summary>
	int whatIndex = 0;
	
	/// <summary>
	/// Quests from the current place that match the chosen type and target; Create picks from
	/// these.
	/// </summary>
	List<Quest> chooseFrom;
	
	List<Character> listMonsters;
	List<string> listWhat;
	List<Item> listItems;
	List<Place> listPlaces;
	List<Character> listBattles;

	void OnEnable()
	{
		if(GameManager.Instance.isInitialQuestNotCompleted())
		{
			// The initial quest takes priority: a copy is instantiated, started and saved, and the
			// picker never shows.
			Quest create = ((GameObject)Instantiate(GameManager.Instance.currentCampaign.initialQuest.gameObject)).GetComponent<Quest>();
			create.name = GameManager.Instance.currentCampaign.initialQuest.gameObject.name;
			
			GameManager.Instance.currentQuest = create;
			
			create.Startup();
			
			SaveManager.Instance.SaveQuests();
			
			this.gameObject.SetActiveRecursively(false);
			return;
		}
		
		questIndex = 0;
		
		quests = new List<Quest>();
		
		foreach(Quest q in GameLibrary.Instance.GetCurrentPlace().GetQuests())
		{
			// A local copy gives the lambda below its own variable for each iteration.
			Quest q2 = q;

			// Find returns null when no quest of this type is kept yet, and the negation treats
			// that as absent, so only the first quest of each type is added.
			if(!quests.Find((Quest q1) => { return q1.questType == q2.questType; }))
				quests.Add(q);
		}
		
		// With nothing to offer, the screen hides itself before any list or label code can index
		// an empty list.
		if(quests.Count == 0)
		{
			this.gameObject.SetActiveRecursively(false);
			return;
		}
		
		if(quests.Count == 1)
		{
			typeLabelNext.SetActiveRecursively(false);
			typeLabelPrevious.SetActiveRecursively(false);
		}
		
		whatIndex = 0;
		
		// These lists must exist before UpdateLabels and UpdateChooseFrom index them with
		// whatIndex.
		UpdateListMonsters();
		UpdateListItem();
		UpdateListWhat();
		UpdateListPlaces();
		UpdateListBattles();
		
		UpdateLabels();
		
		UpdateSprites();
		
		UpdateChooseFrom();
	}
	
	void UpdateLabels()
	{
		int totalWhatCount = 0;
		
		typeLabel.text = Language.Get("Quest_Name_" + quests[questIndex].questType.ToString(), "DynamicDescriptions");
		
		// The branch order matters: a quest flagged for monsters is shown as a monster even if
		// other flags are set, and Travel is checked before the generic hasWhat case.
		if(quests[questIndex].hasMonster)
		{
			whatLabel.text = listMonsters[whatIndex].charName + " (Lv. " + listMonsters[whatIndex].Level.ToString() + ")";
			totalWhatCount = listMonsters.Count;
		}
		else if(quests[questIndex].hasBattle)
		{
			Character mon = listBattles[whatIndex];
			whatLabel.text = mon.charName + " (Lv. " + mon.Level.ToString() + ")";
			
			totalWhatCount = listBattles.Count;
		}
		else if(quests[questIndex].hasItem)
		{
			List<Quest> localListItem = GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return obj.questType == quests[questIndex].questType && obj.what == listItems[whatIndex].name; });
			
			List<Character> monstersThatDrop = new List<Character>();
			
			// Collects every monster that drops the selected item across all matching quests;
			// after the ascending sort, element 0 is the lowest-level dropper, and its level is
			// shown.
			localListItem.ForEach((Quest obj) => { obj.monstersThatDrop.ForEach((string obj1) => { monstersThatDrop.Add(GameLibrary.Instance.GetMonster(obj1)); }); } );
			
			monstersThatDrop.Sort((Character x, Character y) => { return (x.level - y.level); });
			
			whatLabel.text = listItems[whatIndex].itemName + " (Lv. " + monstersThatDrop[0].Level.ToString() + ")";
			totalWhatCount = listItems.Count;
		}
		else if(quests[questIndex].questType == QuestType.Travel)
		{
			whatLabel.text = listPlaces[whatIndex].placeName + " (Lv. " + listPlaces[whatIndex].Level.ToString() + ")";
			totalWhatCount = listPlaces.Count;
		}
		else if(quests[questIndex].hasWhat)
		{
			List<Quest> localListItem = GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return obj.what == listWhat[whatIndex]; });
			
			// Sorts descending by the strongest monster at each quest's place, so element 0 gives
			// the highest level; for places at levels 4 and 9, the label shows Lv. 9.
			localListItem.Sort((Quest x, Quest y) => 
			{
				Place p = GameLibrary.Instance.GetPlace(x.wherePlaceName);
				Place p1 = GameLibrary.Instance.GetPlace(y.wherePlaceName);
				
				return (p1.GetHigherLevelOfMonster() - p.GetHigherLevelOfMonster()); 
			});
			
			string loc = Language.Get(listWhat[whatIndex], "DynamicDescriptions");
			// When no translation exists, the raw target string is shown instead.
			loc = loc.Contains("MISSING LANG") ? listWhat[whatIndex] : loc;
			whatLabel.text = loc + " (Lv. " + GameLibrary.Instance.GetPlace(localListItem[0].wherePlaceName).GetHigherLevelOfMonster().ToString() + ")";
			
			totalWhatCount = listWhat.Count;
		}
		
		descriptionLabel.text = quests[questIndex].typeDescription;
		
		// The arrows hide only when there is exactly one target; with zero targets they stay
		// visible.
		if(totalWhatCount == 1)
		{
			whatLabelNext.SetActiveRecursively(false);
			whatLabelPrevious.SetActiveRecursively(false);
		}
		else
		{
			whatLabelNext.SetActiveRecursively(true);
			whatLabelPrevious.SetActiveRecursively(true);
		}
	}
	
	void UpdateSprites()
	{
		spritesMonsters.SetActiveRecursively(false);
		spritesItems.SetActiveRecursively(false);
		spritesPeople.SetActiveRecursively(false);
		
		// Battle and monster quests share the monster sprites; any type without battle, monster or
		// item flags falls through to the people sprites.
		if(quests[questIndex].hasBattle)
			spritesMonsters.SetActiveRecursively(true);
		else if(quests[questIndex].hasMonster)
			spritesMonsters.SetActiveRecursively(true);
		else if(quests[questIndex].hasItem)
			spritesItems.SetActiveRecursively(true);
		else
			spritesPeople.SetActiveRecursively(true);
	}
	
	void UpdateListMonsters()
	{
		// Rebuilds the monster targets in two passes: quests with no named target contribute every
		// monster at their place, and quests naming a target contribute that one monster; Contains
		// keeps each monster once.
		listMonsters = new List<Character>();
		
		List<Quest> listOfMonsters = GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return obj.hasMonster && obj.what.Length == 0; });
		
		foreach(Quest quest in listOfMonsters)
		{
			foreach(Character mon in GameLibrary.Instance.GetPlace(quest.wherePlaceName).GetMonsters())
			{
				if(!listMonsters.Contains(mon))
					listMonsters.Add(mon);
			}
		}
	
		List<Quest> listOfMonstersSpecific = GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return obj.hasMonster && obj.what.Length > 0; } );
		
		foreach(Quest quest in listOfMonstersSpecific)
		{
			if(!listMonsters.Contains(GameLibrary.Instance.GetMonster(quest.what)))
				listMonsters.Add(GameLibrary.Instance.GetMonster(quest.what));
		}
		
		// Ascending by level, so whatIndex 0 is the weakest monster.
		listMonsters.Sort((Character x, Character y) => { return (x.level - y.level); });
	}
	
	void UpdateListBattles()
	{
		listBattles = new List<Character>();
		List<Quest> listOfMonsters = GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return obj.hasBattle; });
		
		foreach(Quest quest in listOfMonsters)
		{
			// Copies the quest's battle roster, drops null slots, and sorts descending so element
			// 0 is the strongest character; that one fighter stands for the whole battle.
			List <Character> sortedBattleList = new List<Character>(quest.battle);
			sortedBattleList.RemoveAll((Character obj) => { return obj == null; });
			
			sortedBattleList.Sort((Character x, Character y) => { return (y.level - x.level); });
			
			listBattles.Add(sortedBattleList[0]);
		}

		// Each battle quest adds one entry, and the final list is ordered weakest first.
		listBattles.Sort((Character x, Character y) => { return (x.level - y.level); });
	}
	
	void UpdateListWhat()
	{
		// Depends on questIndex, so it is rebuilt on every type change; entries are distinct
		// non-empty target strings of the current type.
		listWhat = new List<string>();
		
		foreach(Quest quest in GameLibrary.Instance.GetCurrentPlace().GetQuests())
		{
			if(quest.questType == quests[questIndex].questType && quest.what.Length > 0 && !listWhat.Contains(quest.what))
				listWhat.Add(quest.what);
		}
	}
	
	void UpdateListPlaces()
	{
		// Also keyed to the current quest type; each destination place appears once.
		listPlaces = new List<Place>();
		
		foreach(Quest quest in GameLibrary.Instance.GetCurrentPlace().GetQuests())
		{
			if(quest.questType == quests[questIndex].questType)
			{
				Place place = GameLibrary.Instance.GetPlace(quest.wherePlaceName);
				
				if(!listPlaces.Contains(place))
					listPlaces.Add(place);
			}
		}
	}
	
	void UpdateListItem()
	{
		// Items are independent of the selected type, so this list is built only on enable.
		listItems = new List<Item>();
		
		foreach(Quest quest in GameLibrary.Instance.GetCurrentPlace().GetQuests())
		{
			if(quest.hasItem && !listItems.Contains(GameLibrary.Instance.GetItem(quest.what)))
			{
				listItems.Add(GameLibrary.Instance.GetItem(quest.what));
			}
		}
	}
	
	void Cancel()
	{
		this.gameObject.SetActiveRecursively(false);	
	}
	
	void UpdateChooseFrom()
	{
		chooseFrom = new List<Quest>();

		Quest currQuest = quests[questIndex];
		
		// Selection follows the same flags as the labels: Slay quests match either by named target
		// or by the selected monster appearing at their place.
		if(currQuest.hasMonster)
		{
			foreach(Quest quest in GameLibrary.Instance.GetCurrentPlace().GetQuests())
			{
				if(quest.questType == QuestType.Slay)
				{
					if(quest.what.Length > 0)
					{
						if(listMonsters[whatIndex].name == quest.what)
							chooseFrom.Add(quest);
					}
					else
					{
						if(GameLibrary.Instance.GetPlace(quest.wherePlaceName).GetMonsters().Contains(listMonsters[whatIndex]))
							chooseFrom.Add(quest);
					}
				}
			}
		}
		else if(currQuest.hasItem)
		{
			foreach(Quest quest in GameLibrary.Instance.GetCurrentPlace().GetQuests())
			{
				if(quest.questType == QuestType.Collect && quest.what == listItems[whatIndex].name)
					chooseFrom.Add(quest);
			}
		}
		else if(currQuest.questType == QuestType.Travel)
		{
			chooseFrom.AddRange(GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return (obj.questType == QuestType.Travel && obj.wherePlaceName == listPlaces[whatIndex].name); }));
		}
		else if(currQuest.questType == QuestType.Battle)
		{
			chooseFrom.AddRange(GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return (obj.questType == QuestType.Battle && obj.battle.Contains(listBattles[whatIndex])); }));
		}
		else
		{
			chooseFrom.AddRange(GameLibrary.Instance.GetCurrentPlace().GetQuests().FindAll((Quest obj) => { return (obj.questType == currQuest.questType && obj.what == listWhat[whatIndex]); }));
		}
		
		// The star is shown when at least one candidate quest belongs to the campaign.
		if(chooseFrom.Exists((Quest obj) => { return obj.isCampaignQuest == true; }))
		{
			WithStar.SetActiveRecursively(true);
			WithoutStar.SetActiveRecursively(false);
		}
		else
		{
			WithStar.SetActiveRecursively(false);
			WithoutStar.SetActiveRecursively(true);
		}
	}
	
	void Create()
	{
		Quest found = null;
		if(chooseFrom.Count > 0)
			found = chooseFrom[Random.Range(0, chooseFrom.Count)];
		else
		{
			Debug.Log("QUEST NOT FOUND");
			return;
		}
		
		Quest create = ((GameObject)Instantiate(found.gameObject)).GetComponent<Quest>();
		create.name = found.name;
		
		// Monster quests get the monster the player selected, not one chosen by the template.
		if(create.hasMonster)
		{
			create.monster = listMonsters[whatIndex];
		}
		
		GameManager.Instance.currentQuest = create;
		
		create.Startup();
		
		SaveManager.Instance.SaveQuests();
		
		// Hiding the screen disables this object and its children in one call.
		this.gameObject.SetActiveRecursively(false);
	}
	
	void QuestTypeNext()
	{
		// Wraps forward with Mathf.Repeat, so with 3 types, index 2 goes to 0; the result equals
		// questIndex only when there is a single type, so that case does nothing.
		int helper = Mathf.RoundToInt(Mathf.Repeat(questIndex + 1, quests.Count));
		
		
		if(helper != questIndex)
		{
			questIndex = Mathf.RoundToInt(Mathf.Repeat(questIndex + 1, quests.Count));
			
			whatIndex = 0;
			
			// Only the type-dependent lists are rebuilt; the monster, item and battle lists from
			// OnEnable are reused.
			UpdateListWhat();
			UpdateListPlaces();
			
			UpdateLabels();
			UpdateSprites();
			
			UpdateChooseFrom();
		}
	}
	
	void QuestTypePrevious()
	{
		// The guard uses the forward step as well, which again equals questIndex only when there
		// is a single type.
		int helper = Mathf.RoundToInt(Mathf.Repeat(questIndex + 1, quests.Count));
		
		
		if(helper != questIndex)
		{
			// Mathf.Repeat with -1 wraps backward: with 3 types, index 0 becomes 2.
			questIndex = Mathf.RoundToInt(Mathf.Repeat(questIndex - 1, quests.Count));
			
			whatIndex = 0;
			
			UpdateListWhat();
			UpdateListPlaces();
			
			UpdateLabels();
			UpdateSprites();
			
			UpdateChooseFrom();
		}
	}
	
	void WhatNext()
	{
		// The list is chosen by quest type, while UpdateLabels chooses by the quest's flags;
		// whatIndex wraps within the chosen list's count.
		if(quests[questIndex].questType == QuestType.Slay)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex + 1, listMonsters.Count));
		}
		else if(quests[questIndex].questType == QuestType.Collect)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex + 1, listItems.Count));
		}
		else if(quests[questIndex].questType == QuestType.Travel)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex + 1, listPlaces.Count));
		}
		else if(quests[questIndex].questType == QuestType.Battle)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex + 1, listBattles.Count));	
		}
		else 
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex + 1, listWhat.Count));
		}
		// The sprites are left unchanged because the type has not changed.
		UpdateLabels();
		
		UpdateChooseFrom();
	}
	
	void WhatPrevious()
	{
		// Mirrors WhatNext, stepping back with wrap-around: at index 0 in a list of 4, whatIndex
		// becomes 3.
		if(quests[questIndex].questType == QuestType.Slay)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex - 1, listMonsters.Count));
		}
		else if(quests[questIndex].questType == QuestType.Collect)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex - 1, listItems.Count));
		}
		else if(quests[questIndex].questType == QuestType.Travel)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex - 1, listPlaces.Count));
		}
		else if(quests[questIndex].questType == QuestType.Battle)
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex - 1, listBattles.Count));	
		}
		else 
		{
			whatIndex = Mathf.RoundToInt(Mathf.Repeat(whatIndex - 1, listWhat.Count));
		}
		// Labels and candidates must be refreshed together so that Create uses the target that is
		// shown.
		UpdateLabels();
			
		UpdateChooseFrom();
	}
}
