using UnityEngine;
 
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This is the class used to store the data about a quest
/// </summary>
public class Quest : MonoBehaviour
{
	private bool _questAlert;
	
	/// <summary>
	/// This stores the value for the questState field, if the questAlert field is true, then it starts a coroutine to
	/// alert the player about this quest update with a popup and a sound effect
	/// </summary>
	public bool questAlert
	{
		get
		{
			return _questAlert;
		}
		set
		{
			// Every true assignment starts a fresh alert coroutine. Assigning false only records
			// the value.
			if (value)
				StartCoroutine(QuestUpdateAlert());
			
			_questAlert = value;
		}
	}
	
	/// <summary>
	/// Gets the translation of the field what, this should be used to display the text to the player, it is not
	/// filled for Battle quests
	/// </summary>
	public string What
	{
		get
		{
			string aux = Language.Get(what, "DynamicDescriptions");
			// If no translation exists, the raw key in what is shown instead.
			return aux.Contains("MISSING LANG")?what:aux;
		}
	}
	
	private Character _monster;
	/// <summary>
	/// Caching of the field what retrieved as a monster, so you don't need to query GameLibrary all the time
	/// </summary>
	public Character monster
	{
		get
		{
			// The monster is looked up lazily, only for Slay quests with a non-empty what. A null
			// result is looked up again on the next access.
			if (_monster == null && what.Length > 0 && hasMonster)
				_monster = GameLibrary.Instance.GetMonster(what);

			return _monster;
		}
		set
		{
			_monster = value;
		}
	}
	
	/// <summary>
	/// Caching of the field what retrieved as an item, so you don't need to query GameLibrary all the time
	/// </summary>
	public Item item
	{
		get
		{
			return GameLibrary.Instance.GetItem(what);
		}
	}
	
	/// <summary>
	/// A quest has 4 different states: Started, Completed, Delivered or Failed. Setting the field questState sets
	/// questAlert to true, triggering the alert, and when the quest is started it resets the field initialChatOver
	/// and updates the quest state; the quests are saved afterwards
	/// </summary>
	public QuestState questState
	{
		get
		{
			return _questState;
		}
		set
		{
			// The backing field is stored first because the alert, UpdateQuestState and the save
			// all read the new state.
			_questState = value;
			questAlert = true;
			
			if (_questState == QuestState.Started)
			{
				// This is cleared before UpdateQuestState. Otherwise a restarted quest would skip
				// its initial chat and go straight to ChatEnded.
				initialChatOver = false;
				UpdateQuestState();
			}
			
			// Every state change is persisted immediately, including repeats of the same state.
			SaveManager.Instance.SaveQuests();
		}
	}
	[HideInInspector]
	public QuestState _questState;

	/// <summary>
	/// This method is used to retrieve the next chat clauses based in the current questState and launch them or when
	/// the chat is over, call the ChatEnded coroutine
	/// </summary>
	public void UpdateQuestState()
	{
		if (_questState == QuestState.Started)
		{
			if (initialChatOver)
			{
				StartCoroutine(ChatEnded());
			}
			else
			{
				// The party is moved to the origin before the initial chat begins.
				Teleport(originPlaceName);
				if (chatInitial.Count > 0)
					ChatManager.Instance.AddChat(chatInitial, gameObject);
				else
					StartCoroutine(ChatEnded());
			}
		}
		else if (_questState == QuestState.Completed)
		{
			if (chatMiddle.Count>0)
				ChatManager.Instance.AddChat(chatMiddle, gameObject);
			else
				StartCoroutine(ChatEnded());
		}
		else if (_questState == QuestState.Delivered)
		{
			if (chatEnd.Count>0)
				ChatManager.Instance.AddChat(chatEnd, gameObject);
			else
				StartCoroutine(ChatEnded());
		}
		else if (_questState == QuestState.Failed)
		{
			if (chatFailed.Count>0)
				ChatManager.Instance.AddChat(chatFailed, gameObject);
			else
				StartCoroutine(ChatEnded());
		}
	}
	
	/// <summary>
	/// This method is supposed to be called as Start() once the Quest prefab is instantiate, it sets a number of 
	/// fields like the places where it needs to go, populates the chat and set starting state for the quest
	/// </summary>
	public void Startup()
	{
		PopulateChat();
		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);
		origin = GameLibrary.Instance.GetPlace(originPlaceName);
		// The CurrentHowMany setter also saves. StashUpdated then recounts, so items already held
		// count toward a Collect quest.
		CurrentHowMany = 0;
		questState = QuestState.Started;
		StashUpdated();
	}
	
	/// <summary>
	/// This method is supposed to be use on Start() for the recive state of the quest, when the game is starting from
	/// a save file. This method doesn't clear the currentHowMany field
	/// </summary>
	public void Restartup()
	{
		// This does not assign questState, so restoring from a save raises no alert, starts no
		// chat and does not reset the counters.
		PopulateChat();
		where = GameLibrary.Instance.GetPlace(wherePlaceName);
		deliveryPlace = GameLibrary.Instance.GetPlace(deliveryPlaceName);
		origin = GameLibrary.Instance.GetPlace(originPlaceName);
	}
	
	/// <summary>
	/// Update the currentHowMany variable to the number of the quest item on the player stash
	/// </summary>
	public void StashUpdated()
	{
		// Only Collect quests count stash items. Other types keep their stored count.
		if (!hasItem)
			return;
		else
			CurrentHowMany = 0;
		
		foreach (KeyValuePair<Item, int> i in GameManager.Instance.itemStash)
		{
			// All stash entries holding the quest item are summed.
			if (i.Key == item)
				CurrentHowMany += i.Value;
		}
	}
	
	public string Story
	{
		get
		{
			if (questState == QuestState.Started)
				return storyInitial;
			else if (questState == QuestState.Completed)
				return storyMiddle.Length > 0?storyMiddle:storyInitial;
			else if (questState == QuestState.Delivered)
				return storyEnd;
			else
				return storyFailed;
		}
	}
	
	public string StorySpeaker
	{
		get
		{
			if (questState == QuestState.Started)
				return storyInitialSpeaker;
			else if (questState == QuestState.Completed)
				return storyMiddle.Length > 0?storyMiddleSpeaker:storyInitialSpeaker;
			else if (questState == QuestState.Delivered)
				return storyEndSpeaker;
			else
				return storyFailedSpeaker;
		}
	}
	
	public float increaseGold
	{
		get
		{
			// Collect quests give 0.5 and every other type gives 0. The next three properties
			// follow the same pattern for their types.
			return (questType == QuestType.Collect)?0.5f:0f;
		}
	}
	
	public float increaseExperience
	{
		get
		{
			return (questType == QuestType.Slay)?0.5f:0f;
		}
	}
	
	public float increaseChanceItem
	{
		get
		{
			return (questType == QuestType.Rescue || questType == QuestType.Deliver)?1f:0f;
		}
	}
	
	public float increaseChanceEquip
	{
		get
		{
			return (questType == QuestType.Escort)?1f:0f;
		}
	}

	public bool hasBattle
	{
		get
		{
			return (questType == QuestType.Battle);
		}
	}
	
	public bool hasWhat
	{
		get
		{
			return (questType == QuestType.Deliver || questType == QuestType.Escort || questType == QuestType.Rescue);
		}
	}
	
	public bool hasMonster
	{
		get
		{
			return (questType == QuestType.Slay);
		}
	}
	
	public bool hasItem
	{
		get
		{
			return (questType == QuestType.Collect);
		}
	}
	
	public bool hasHowMany
	{
		get
		{
			return (questType == QuestType.Collect || questType == QuestType.Slay);
		}
	}
	
	public int CurrentHowMany
	{
		get
		{
			return currentHowMany;
		}
		set
		{
			// The count is clamped to howMany. For example, with howMany 5 and 7 items held the
			// count is 5. Each assignment also saves.
			currentHowMany = Mathf.Min(value, howMany);
			SaveManager.Instance.SaveQuests();
		}
	}

	/// <summary>
	/// It checks if the quest has a battle on the destination place when on escort or deliver type of quests
	/// </summary>
	/// <param name="place">
	/// The current visited place
	/// </param>
	public bool HaveBattleAtPlace(string place)
	{
		if (questType == QuestType.Battle && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if (questType == QuestType.Deliver || questType == QuestType.Escort)
		{
			// Deliver and Escort quests fight at whatever place is visited while Started, not only
			// at wherePlaceName.
			if (questState == QuestState.Started)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if (questType == QuestType.Rescue && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// It fills the description for the quest type based on the current language
	/// </summary>
	public string typeDescription
	{
		get
		{
			return Language.Get("Quest_Description_"+questType.ToString(), "DynamicDescriptions");
		}
	}
	
	/// <summary>
	/// Calculate the total experience the party will receive from the quest
	/// </summary>
	public int experienceGained
	{
		get
		{
			// For example, with levelAvg 4 and experienceOnQuests 0.5 this gives (60 + 4*4*15) *
			// 1.5 = 450.
			return Mathf.RoundToInt((60 + GameManager.Instance.levelAvg * GameManager.Instance.levelAvg * 15) * (1f + GameManager.Instance.experienceOnQuests));
		}
	}
	
	/// <summary>
	/// Calculate the amount of gold the party will gain from the quest
	/// </summary>
	public int goldGained
	{
		get
		{
			// Mathf.RoundToInt rounds .5 to the even integer, so levelAvg 3 gives 4.5, which
			// becomes 4.
			return Mathf.RoundToInt(GameManager.Instance.levelAvg * 1.5f);
		}
	}
	
	/// <summary>
	/// This method is used to handle the team arriving to some destination or origin, the return value is true if
	/// the method has actually active a quest automatically, false otherwise
	/// </summary>
	/// <param name="place">
	/// The place the team is arriving at
	/// </param>
	public bool ArrivingAt(string place)
	{
		if (questType == QuestType.Travel && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
			{
				// Reaching where when it is also the delivery place, and a followUp exists,
				// delivers at once instead of only completing.
				if (place == deliveryPlaceName && followUp != null)
				{
					QuestCompleteAndDelivered();
					return true;
				}
				else
				{
					questState = QuestState.Completed;
					return true;
				}
			}
			else if (place == deliveryPlaceName && followUp != null)
			{
				QuestCompleteAndDelivered();
				return true;
			}
		}
		// This is a separate if, not an else, but a Travel quest matches none of the branches
		// below.
		if (questType == QuestType.Battle && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if (questType == QuestType.Slay && questState == QuestState.Started)
		{
			// Slay and Collect quests only raise an alert here and return false. FixedUpdate
			// completes them.
			if (place == wherePlaceName)
				questAlert = true;
		}
		else if (questType == QuestType.Collect && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
				questAlert = true;
		}
		else if (questType == QuestType.Deliver || questType == QuestType.Escort)
		{
			if (questState == QuestState.Started)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		else if (questType == QuestType.Rescue && questState == QuestState.Started)
		{
			if (place == wherePlaceName)
			{
				StartCoroutine(QuestBattle(place));
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// This coroutine is responsible for launching a battle for a quest, different from the one in BattleManager, the
	/// Battle variants of the quests go straight into battle using preset characters in the battle field for the 
	/// quest, different from a random encounter so this quest doesn't have a RandomEncounter method as BattleManager
	/// </summary>
	/// <param name="arrivingAt">
	/// A <see cref="System.String"/> with the place the team had arrived at to trigger this battle, mostly used for
	/// Escort quests, so you cannot add it to a place and make a battle, it has to be triggered on the path between
	/// origin, where and deliver in the right order
	/// </param>
	public IEnumerator QuestBattle(string arrivingAt)
	{
		// This case is triggered when the team is at the place it needs to be to start the battle, the characters are
		// initialized on the battlefield placed on the prefab
		if (questType == QuestType.Battle)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close");

			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			// Keeping this false holds QuestUpdateAlert back, so the state alerts appear only
			// after the battle.
			MasterManager.Instance.isAvailable = false;
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"), Language.Get("Quest_BeingAttacked","Interface"));
			
			// The coroutine waits until every alert window is dismissed, then pauses one more
			// second before the battle starts.
			while (AlertWindow.alertCount > 0)
				yield return 1;

			yield return new WaitForSeconds(1);
						
			BattleManager.Instance.ClearMonsters();
			int i = 0;
			foreach(Character c in battle)
			{
				// Each preset character is placed in its own slot, using its index in battle.
				BattleManager.Instance.AddMonster(c, i);
				++i;
			}

			yield return StartCoroutine(BattleManager.Instance.BattleMode());
			
			// Fleeing or losing the whole party fails the quest.
			if (!MasterManager.Instance.runFromBattle && GameManager.Instance.PlayersAlive() > 0)
			{
				QuestCompleteAndDelivered();
			}
			else
			{
				questState = QuestState.Failed;
			}
			
			MasterManager.Instance.isAvailable = true;
		}
		// This case is triggered when the team is at an location between two other, it doesn't check for exactly the
		// location, so if the quest came from a place C to A with a stop in B, the player can battle between B and A,
		// the location is not exact, but the battle behind if and else if is very similar for both types of quests
		else if (questType == QuestType.Escort || questType == QuestType.Deliver)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close");
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			MasterManager.Instance.isAvailable = false;
			
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"), Language.Get("Quest_BeingAttacked_Escort","Interface").Replace("[item]", What));
			
			while (AlertWindow.alertCount > 0)
				yield return 1;
			
			yield return new WaitForSeconds(1);
			
			yield return StartCoroutine(BattleManager.Instance.RandomEncounter(string.Empty));
			
			yield return 1;
						
			if (!MasterManager.Instance.runFromBattle && GameManager.Instance.PlayersAlive() > 0)
			{
				// Winning anywhere other than wherePlaceName leaves the quest Started, so the next
				// place visited fights again.
				if (arrivingAt == wherePlaceName)
				{
					if (arrivingAt == deliveryPlaceName && followUp != null)
						QuestCompleteAndDelivered();
    				else
						questState = QuestState.Completed;
				}
			}
			else
			{
				questState = QuestState.Failed;
			}
			
			MasterManager.Instance.isAvailable = true;
		}
		// This is the Rescue type quest, it triggers when the team arrives on the place 
		else if (questType == QuestType.Rescue && arrivingAt == wherePlaceName)
		{
			ScreenHelper.Instance.GetScreen("Panel-Map").SendMessage("Close");
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(false);
			
			MasterManager.Instance.isAvailable = false;

			string alertText = Language.Get("Quest_BeingAttacked_Rescue","Interface");
			alertText = alertText.Replace("[X]", GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters().Count.ToString());
			alertText = alertText.Replace("[item]", What);
			Helper.Alert(Language.Get("Quest_BeingAttacked_Title","Interface"), alertText);

			while (AlertWindow.alertCount > 0)
				yield return 1;

			yield return new WaitForSeconds(1);
			
			MasterManager.Instance.isAvailable = true;
			BattleManager.Instance.ClearMonsters();
			foreach(Character c in GameLibrary.Instance.GetPlace(arrivingAt).GetMonsters())
			{
				BattleManager.Instance.ClearMonsters();
				// Random.Range with ints excludes the maximum, so non-elite monsters come in
				// groups of 2 or 3.
				int auxAmount = c.isElite?1:UnityEngine.Random.Range(2,4);
				for(int i = 0; i<auxAmount;++i)
				{
					BattleManager.Instance.AddMonster(c);
				}
				// Each monster type of the place is a separate battle, fought in order.
				yield return StartCoroutine(BattleManager.Instance.BattleMode());
				yield return 1;
				
				if (MasterManager.Instance.runFromBattle || GameManager.Instance.PlayersAlive() == 0)
				{
					// A single loss or flight fails the quest, and the remaining battles never
					// happen.
					questState = QuestState.Failed;
					yield break;
				}
			}
			QuestCompleteAndDelivered();
		}
	}
	
	/// <summary>
	/// As this class runs on UPS update, in the FixedUpdate method I can check if the player has stash the right 
	/// amount of the quest item we are looking for, if true, the questState is set as complete, completing the
	/// Collect and Slay type of quests automatically
	/// </summary>
	void FixedUpdate()
	{
		if (questType == QuestType.Slay || questType == QuestType.Collect)
		{
			if (questState == QuestState.Started && CurrentHowMany >= howMany)
			{
				// The quest is delivered immediately only when the party is already at the
				// delivery place and a followUp exists.
				if (deliveryPlace.placeName == GameLibrary.Instance.GetCurrentPlace().placeName && followUp != null)
					QuestCompleteAndDelivered();
				else
					questState = QuestState.Completed;
			}
		}
	}
	
	/// <summary>
	/// This method is used to complete the quests from some of the type and deliver them to the right place of destination
	/// </summary>
	public void QuestCompleteAndDelivered()
	{
		// This is set before the state change so it is already true when the questState setter
		// saves.
		completed = true;
		questState = QuestState.Delivered;
		
		if (questType == QuestType.Collect)
		{
			// For Collect quests, howMany items are removed one at a time after delivery.
			for (int i = 0; i < howMany; ++i)
				GameManager.Instance.RemoveItemFromStash(item);
		}
	}
	
	/// <summary>
	/// This coroutine starts a popup and sound effect to alert the player of a quest change, it waits for 2 seconds after
	/// it's called, that is the time the effect will last
	/// </summary>
	private IEnumerator QuestUpdateAlert()
	{
		// The alert waits for battles or other blocking states to finish. It is dropped if the
		// main menu is showing.
		while(!MasterManager.Instance.isAvailable)
			yield return 1;
		
		if (MasterManager.Instance.showMainMenu)
			yield break;
			
		MediaLibrary.Instance.PlayAudio("effect_gaingold");
		GameObject go = (GameObject)Instantiate(MediaLibrary.Instance.questUpdateAlert);
		go.transform.parent = ScreenHelper.Instance.transform;
		go.GetComponentInChildren<UISprite>().MakePixelPerfect();
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(0,50,2);
		updateAlertGO = go;
		
		// Real time is used, so the two seconds hold even if Time.timeScale changes.
		float timer = Time.realtimeSinceStartup + 2;
		while (timer > Time.realtimeSinceStartup)
		{
			// The popup is removed early if the menu opens or the game becomes unavailable.
			if (MasterManager.Instance.showMainMenu || !MasterManager.Instance.isAvailable)
			{
				Destroy(go);
				yield break;
			}
			yield return 0;
		}
		Destroy(go);	
	}
	
	/// <summary>
	/// This method is called when the chat clauses step changes indexes, it will check if this quest is supposed to
	/// Teleport the player when the clause is clicked, so it teleports him instantly
	/// </summary>
	public void ChatUpdated(int i)
	{
		if (questState == QuestState.Started)
		{
			// For example, with 5 clauses and a teleport on clause 3, teleportInitialIndex is 2,
			// so the teleport fires when i is 3.
			if (teleportInitial.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportInitial))
				if (i == chatInitial.Count - teleportInitialIndex)
					Teleport(teleportInitial);
		}
		else if (questState == QuestState.Delivered)
		{
			if (teleportWin.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportWin))
				if (i == chatEnd.Count - teleportWinIndex)
					Teleport(teleportWin);
		}
		else if (questState == QuestState.Failed)
		{
			if (teleportLose.Length > 0 && GameLibrary.Instance.PlaceIsValid(teleportLose))
				if (i == chatFailed.Count - teleportLoseIndex)
					Teleport(teleportLose);
		}
	}
	
	/// <summary>
	/// This coroutine is called when the chat is over, it saves the quests and shows a Cinematic screen if the
	/// quest is supposed to play a cinematic
	/// </summary>
	public IEnumerator ChatEnded()
	{
		// Assigning false here starts no alert coroutine.
		questAlert = false;
		// Once this is true, a later UpdateQuestState while Started goes straight back to this
		// coroutine.
		initialChatOver = true;
		SaveManager.Instance.SaveQuests();
		
		if (questState == QuestState.Delivered)
		{
			// A cinematic plays only for Delivered quests.
			if (cinematicsPrefab != null)
			{
				GameObject go = ScreenHelper.Instance.GetScreen("Panel-Cinematics");

				go.SetActiveRecursively(true);
				yield return StartCoroutine(go.GetComponent<CinematicsScreen>().StartCinematics(cinematicsPrefab));
			}
		}
		
		// This re-shows the quest panel that QuestBattle hid.
		ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Teleport the player to the specified place
	/// </summary>
	void Teleport(string place)
	{
		Debug.Log(place);
		GameManager.Instance.place = place;
		// Every teleport, including the one to the origin at quest start, advances the campaign
		// duration by 1.
		GameManager.Instance.IncreaseCampaignDuration(1);
	}
	
	public List<Quest> preRequisites;
	public Quest followUp;	
	
	public Item prizeItem;
	
	[HideInInspector]
	public Place origin;
	[HideInInspector]
	public Place where;	
	[HideInInspector]
	public Place deliveryPlace;
	
	[HideInInspector]
	public bool completed;
	
	public bool initialChatOver;
	
	public string originPlaceName;
	public string wherePlaceName;
	public string deliveryPlaceName;
	
	public QuestType questType;
	
	public bool isFollowUp = false;
	public Quest previousQuest;

	public bool isCampaignQuest = false;
	
	public string questName;

	[HideInInspector]
	public string storyInitial;
	[HideInInspector]
	public string storyInitialSpeaker = "Master";
	[HideInInspector]
	public string storyMiddle;
	[HideInInspector]
	public string storyMiddleSpeaker = "Master";
	[HideInInspector]
	public string storyEnd;
	[HideInInspector]
	public string storyEndSpeaker = "Master";
	[HideInInspector]
	public string storyFailed;
	[HideInInspector]
	public string storyFailedSpeaker = "Master";

	public string what;
	public int howMany;
	[HideInInspector]
	public int currentHowMany;

	[HideInInspector]
	public string teleportInitial;
	[HideInInspector]
	public int teleportInitialIndex;
	[HideInInspector]
	public string teleportWin;
	[HideInInspector]
	public int teleportWinIndex;
	[HideInInspector]
	public string teleportLose;
	[HideInInspector]
	public int teleportLoseIndex;

	public List<Character> battle;
	
	[HideInInspector]
	public List<Chat> chatInitial;
	[HideInInspector]
	public List<Chat> chatMiddle;
	[HideInInspector]
	public List<Chat> chatEnd;
	[HideInInspector]
	public List<Chat> chatFailed;
	
	public List<string> monstersThatDrop;
	
	public GameObject cinematicsPrefab;
	
	private GameObject updateAlertGO;

	public void PopulateChat()
	{
		// Non-campaign quests read their texts from the "Generic" table.
		string campaignName = (isCampaignQuest?GameManager.Instance.currentCampaign.name:"Generic");
		LanguageCode currentLanguage = Language.CurrentLanguage();
		
		string questN = Language.Get(QuestNameId() + "_Title", campaignName);
		// The inspector questName is kept unless a translated title exists.
		if (!questN.Contains("MISSING LANG"))
			questName = questN;
		
		PopulateChatType(chatInitial, "Initial", ref teleportInitial, ref teleportInitialIndex);
		
		string lang = Language.Get(QuestNameId() + "_Initial",campaignName);
		if (!lang.Contains("MISSING LANG"))
		{
			storyInitial = lang;
			// The speaker is read under the same key with language "AA". The current language is
			// restored right after.
			Language.SwitchLanguage("AA");
			storyInitialSpeaker = Language.Get(QuestNameId() + "_Initial",campaignName);
			Language.SwitchLanguage(currentLanguage);
		}
		
		// Middle chats take no teleport, so this overload discards the teleport values.
		PopulateChatType(chatMiddle, "Middle");
		
		lang = Language.Get(QuestNameId() + "_Middle",campaignName);
		if (!lang.Contains("MISSING LANG"))
		{
			storyMiddle = lang;
			Language.SwitchLanguage("AA");
			storyMiddleSpeaker = Language.Get(QuestNameId() + "_Middle",campaignName);
			Language.SwitchLanguage(currentLanguage);
		}

		PopulateChatType(chatEnd, "End", ref teleportWin, ref teleportWinIndex);
		
		lang = Language.Get(QuestNameId() + "_End",campaignName);
		if (!lang.Contains("MISSING LANG"))
		{
			storyEnd = lang;
			Language.SwitchLanguage("AA");
			storyEndSpeaker = Language.Get(QuestNameId() + "_End",campaignName);
			Language.SwitchLanguage(currentLanguage);
		}

		PopulateChatType(chatFailed, "Failed", ref teleportLose, ref teleportLoseIndex);
		
		lang = Language.Get(QuestNameId() + "_Failed",campaignName);
		if (!lang.Contains("MISSING LANG"))
		{
			storyFailed = lang;
			Language.SwitchLanguage("AA");
			storyFailedSpeaker = Language.Get(QuestNameId() + "_Failed",campaignName);
			Language.SwitchLanguage(currentLanguage);
		}
		// This restores the language even if no story key was found.
		Language.SwitchLanguage(currentLanguage);
	}
	
	public void PopulateChatType(List<Chat> list, string chatType)
	{
		int teleportIndex = 0;
		string teleportPlace = string.Empty;
		PopulateChatType(list, chatType, ref teleportPlace, ref teleportIndex);
	}
	
	public void PopulateChatType(List<Chat> list, string chatType, ref string teleportPlace, ref int teleportIndex)
	{
		string campaignName = (isCampaignQuest?GameManager.Instance.currentCampaign.name:"Generic");
		LanguageCode currentLanguage = Language.CurrentLanguage();
		
		// The inspector list is kept unless clause _1 exists. In that case it is rebuilt entirely.
		if (!Language.Get(QuestNameId() + "_" + chatType + "_1",campaignName).Contains("MISSING LANG"))
		{
			list.Clear();
			
			int i = 1;
			// Clauses are numbered from 1 and must be contiguous, because the first missing number
			// ends the list.
			while(true)
			{
				string translateId = QuestNameId() + "_" + chatType + "_" + i;
				if (Language.Get(translateId, campaignName).Contains("MISSING LANG"))
					break;

				// The same key is read under "AA" for the sprite, "AB" for the speaker type and
				// "AS" for a teleport place.
				Language.SwitchLanguage("AA");
				string speakerId = Language.Get(translateId,campaignName);

				Language.SwitchLanguage("AB");
				string speakerType = Language.Get(translateId,campaignName);

				Language.SwitchLanguage("AS");
				string speakerTeleportPlace = Language.Get(translateId,campaignName);	
				if (!speakerTeleportPlace.Contains("MISSING LANG") && speakerTeleportPlace.Length > 0)
				{
					// If several clauses name a place, the last one wins. The index counts from 0.
					teleportPlace = speakerTeleportPlace;
					teleportIndex = i - 1;
				}

				// The language is restored before the text is read, so the text comes out in the
				// player's language.
				Language.SwitchLanguage(currentLanguage);
				string speakerText = Language.Get(translateId,campaignName);
				
				Chat chat = new Chat();
				chat.text = speakerText;
				// Speaker types "0" through "3" map to the listed speakers. Any other value maps
				// to Master.
				chat.speaker = (speakerType == "0"?Speaker.NPCLeft:speakerType == "1"?Speaker.Player:speakerType == "2"?Speaker.Monster:speakerType == "3"?Speaker.NPCRight:Speaker.Master);
				chat.NPCSprite = speakerId;
				
				list.Add(chat);

				i++;
			}
		}

		Language.SwitchLanguage(currentLanguage);
	}
	
	public string QuestNameId()
	{
		// Instantiate appends "(Clone)", which is 7 characters, so "Goblin(Clone)" becomes
		// "Goblin" and matches the translation keys.
		return (this.gameObject.name.EndsWith("(Clone)")?
					this.gameObject.name.Substring(0, this.gameObject.name.Length-7):
					this.gameObject.name);
	}
	
	void OnDisable()
	{
		// This removes an alert popup that is still showing when this component is disabled.
		if (updateAlertGO != null)
			Destroy(updateAlertGO);
	}
}
