using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The state of the running game: the table (players on chairs 0-4, the tavern behind them), the monsters
/// in the battle line, the saved game slot, the purse, the campaign, the place, the quest, the stash and
/// the room goodies (children of this object) with the bonuses they give.
/// Most of it is written to and read from the saved data by SaveManager.
/// </summary>
public class GameManager : MonoBehaviour
{
	#region SINGLETON

	private static GameManager instance;

	public static GameManager Instance
	{
		get
		{
			return instance;
		}
	}

	#endregion

	// Set in the scene
	public List<GameObject> chairs;                 //5 chairs, the players sit on them
	public List<GameObject> monsterSlots;           //7 slots of the battle line, left to right

	// The table
	public Dictionary<int, Character> players = new Dictionary<int, Character>();     //By chair 0-4
	public List<Character> tavernPlayers = new List<Character>();                     //Positions 5+
	public Dictionary<int, Character> monsters = new Dictionary<int, Character>();    //By monster slot

	// The game
	[HideInInspector] public int currentSavedGame;                //Slot 0-2
	[HideInInspector] public int gold;                            //One purse for all the slots
	[HideInInspector] public bool menuScreen = true;              //The title menu is shown, no game is loaded
	[HideInInspector] public bool exitFromShop;                   //The shop was opened from a running game
	[HideInInspector] public Campaign currentCampaign;
	[HideInInspector] public int campaignDuration;                //Days
	[HideInInspector] public int gamePlus;
	[HideInInspector] public DateTime lastTimePlayed;
	[HideInInspector] public Place placeGO;
	[HideInInspector] public List<string> placesVisited;
	[HideInInspector] public Quest currentQuest;
	[HideInInspector] public List<string> questsCompleted;
	[HideInInspector] public List<string> allTimeQuestsCompleted; //In any slot, ever
	public Dictionary<Item, int> itemStash = new Dictionary<Item, int>();               //20 slots
	[HideInInspector] public Blacksmith blacksmith;

	// The room goodies, and their instances shown in Panel-Scene
	[HideInInspector] public List<Goodie> goodies;
	[HideInInspector] public List<GameObject> sceneGoodies;

	// What the active goodies give (UpdateGoodies)
	[HideInInspector] public int playerAttack;
	[HideInInspector] public int playerHP;
	[HideInInspector] public float playerHPPercentage;
	[HideInInspector] public int playerMP;
	[HideInInspector] public float playerMPPercentage;
	[HideInInspector] public int playerAggro;
	[HideInInspector] public int playerInitiative;
	[HideInInspector] public float playerCritical;
	[HideInInspector] public float playerHPSteal;
	[HideInInspector] public float playerMPSteal;
	[HideInInspector] public float playerResistPhysical;
	[HideInInspector] public float playerResistMagical;
	[HideInInspector] public float playerResistNature;
	[HideInInspector] public float playerResistDivine;
	[HideInInspector] public float extraXP;
	[HideInInspector] public float extraGold;
	[HideInInspector] public int extraLucky;
	[HideInInspector] public int extraSkillDuration;
	[HideInInspector] public int extraSkillPoints;
	[HideInInspector] public int extraGoodieDuration;
	[HideInInspector] public float extraMiningChance;
	[HideInInspector] public float experienceOnQuests;
	[HideInInspector] public float increaseItemFind;
	[HideInInspector] public float increaseTravelSpeed;
	[HideInInspector] public float lessTravelCost;
	[HideInInspector] public float lessBlacksmithCost;
	[HideInInspector] public float goldBonusWhenBought;
	[HideInInspector] public float dmgRange;
	[HideInInspector] public bool partyConfused;

	private string currentPlace;
	private List<Goodie> sceneGoodieOwners = new List<Goodie>();       //The goodie each of sceneGoodies shows

	// Name of the current place; setting it also sets placeGO and marks the place visited
	public string place
	{
		get
		{
			return currentPlace;
		}
		set
		{
			if (placeGO != null && placeGO.name != value && placeGO.GetComponent<Dungeon>() != null)
				placeGO.GetComponent<Dungeon>().ResetRooms();   //Dungeon progress lasts while the party is inside
			placeGO = GameLibrary.Instance.GetPlace(value);
			currentPlace = placeGO.name;
			AddPlaceVisited(currentPlace);
		}
	}

	public List<Character> allPlayers
	{
		get
		{
			List<Character> all = new List<Character>(players.Values);
			all.AddRange(tavernPlayers);
			return all;
		}
	}

	public int levelAvg
	{
		get
		{
			return players.Count > 0 ? Mathf.RoundToInt((float)players.Values.Sum(p => p.level) / players.Count) : 1;
		}
	}

	public int topLevel
	{
		get
		{
			return players.Count > 0 ? players.Values.Max(p => p.level) : 1;
		}
	}

	// Loads the goodies, the quests ever completed and the gold before any Start (DLCManager's gives goodies and gold)
	void Awake()
	{
		instance = this;
		SaveManager.Instance.LoadGoodies();
		SaveManager.Instance.LoadAllTimeQuests();
		gold = Crypt.Instance.getPlayerPrefsInt("gold", "100");
	}

	// Shows the title menu in the room
	void Start()
	{
		UpdateGoodies();

		currentCampaign = GameLibrary.Instance.campaigns[0];
		placeGO = GameLibrary.Instance.GetPlace(currentCampaign.initialPlace);
		currentPlace = placeGO.name;

		menuScreen = true;
		UpdateGoodiesOnScreen();
		ShowHideRoomGoodies();
		ScreenHelper.Instance.GetScreen("Panel-Menu").SetActiveRecursively(true);
	}

	// Goodies bought for a time go away when it is over
	void Update()
	{
		bool expired = false;
		foreach (Goodie goodie in goodies)
		{
			if (goodie.isActive)
			{
				goodie.UpdateDuration();
				expired |= !goodie.isActive;
			}
		}
		if (expired)
		{
			UpdateGoodiesOnScreen();
			ShowHideRoomGoodies();
		}
	}

	#region Games

	// A new game in the slot currentSavedGame: first campaign, empty table, initial quest still to do
	public void CreateNewGame()
	{
		ClearTable();
		currentCampaign = GameLibrary.Instance.campaigns[0];
		campaignDuration = 1;
		gamePlus = 0;
		lastTimePlayed = DateTime.Now;
		placesVisited = new List<string>();
		questsCompleted = new List<string>();
		itemStash = new Dictionary<Item, int>();
		blacksmith = new Blacksmith();

		Crypt.Instance.setPlayerPrefs(currentSavedGame + "InitialQuestNotCompleted", "1");
		Crypt.Instance.deleteKey(currentSavedGame + "gamePlusAvailable");
		Crypt.Instance.setPlayerPrefs(currentSavedGame + "LastTimePlayed", lastTimePlayed.ToString("yyyy-MM-dd HH:mm"));
		place = currentCampaign.initialPlace;

		SaveManager.Instance.SaveGame();
		SaveManager.Instance.SaveQuests();
		SaveManager.Instance.SaveQuestsCompleted();
		SaveManager.Instance.SaveItems();
		SaveManager.Instance.SaveBlacksmith();
		SaveManager.Instance.SaveCharacters();

		menuScreen = false;
		MasterManager.Instance.isAvailable = true;
		ScreenHelper.Instance.GetScreen("Panel-Menu").SendMessage("Close", SendMessageOptions.DontRequireReceiver);
		MediaLibrary.Instance.PlayMusicFromPlace(true);
	}

	// Saves the running game and goes back to the title menu; toShop: the shop opens over it (and closes it), and closing the shop continues the game
	public void ExitGame(bool toShop = false)
	{
		if (!menuScreen)
		{
			exitFromShop = toShop;
			SaveManager.Instance.SaveGame();
			SaveManager.Instance.SaveQuests();
			SaveManager.Instance.SaveCharacters();
			SaveManager.Instance.SaveItems();
			SaveManager.Instance.SaveBlacksmith();
			Crypt.Instance.TrySaveData();
			ClearTable();
			menuScreen = true;
			ScreenHelper.Instance.GetScreen("Panel-Master").SetActiveRecursively(false);
		}
		ScreenHelper.Instance.GetScreen("Panel-Menu").SetActiveRecursively(true);
	}

	// The players and the quest object go; loading a game makes them again
	void ClearTable()
	{
		foreach (Character player in allPlayers)
		{
			Destroy(player.gameObject);
		}
		players.Clear();
		tavernPlayers.Clear();
		if (currentQuest != null)
		{
			Destroy(currentQuest.gameObject);
			currentQuest = null;
		}
	}

	// A player of that type and class at level 1 on that chair
	public void CreateNewPlayer(Character template, CharacterClass characterClass, int chair)
	{
		GameObject player = (GameObject)Instantiate(template.gameObject);
		player.name = template.name;
		Character character = player.GetComponent<Character>();
		character.characterClass = characterClass;
		character.level = 1;
		character.position = chair;
		character.equippedItems = new Item[4];
		character.skills = new List<Skill>();
		foreach (Skill skill in characterClass.skills)
		{
			GameObject go = (GameObject)Instantiate(skill.gameObject);
			go.transform.parent = character.transform;
			go.name = skill.name;
			go.GetComponent<Skill>().caster = character;
			character.skills.Add(go.GetComponent<Skill>());
		}
		character.hpTarget = character.hp = character.maxHP;
		character.mpTarget = character.mp = character.maxMP;

		player.transform.parent = chairs[chair].transform.parent;
		character.GetComponentInChildren<UISprite>().MakePixelPerfect();
		player.transform.localScale = Vector3.one * 3.0f;
		player.transform.localPosition = chairs[chair].transform.localPosition + Vector3.forward * 0.1f + Vector3.down * 20.0f;
		UISprite classSprite = character.transform.FindChild("ClassSprite").GetComponent<UISprite>();
		classSprite.spriteName = characterClass.poseSprite;
		classSprite.MakePixelPerfect();

		players.Add(chair, character);
		SaveManager.Instance.SaveCharacters();
	}

	public void IncreaseCampaignDuration(int days)
	{
		campaignDuration += days;
		SaveManager.Instance.SaveGameStats();
	}

	#endregion

	#region Gold

	public void GainGold(int amount)
	{
		gold += amount;
		SaveManager.Instance.SaveGold();
	}

	// False, and nothing spent, when the purse is short
	public bool SpendGold(int amount)
	{
		if (gold < amount)
		{
			return false;
		}
		gold -= amount;
		SaveManager.Instance.SaveGold();
		return true;
	}

	public int ResurectCost(int level)
	{
		return level * 10;
	}

	// Whether some dead player at the table can be brought back
	public bool HaveEnoughGoldToResurect()
	{
		return players.Values.Any(p => p.isDead && gold >= Mathf.RoundToInt(ResurectCost(p.level) * (1f - p.PassiveLessResurectCost())));
	}

	#endregion

	#region Stash

	// The same item (Item's ==) stacks; a new item needs a free slot of the 20
	public void AddItemToStash(Item item)
	{
		if (item.NotYetRandomized)
			item = item.NewItem();
		Item key = FindInStash(item);
		if (key != null)
		{
			itemStash[key]++;
		}
		else if (itemStash.Count < 20)
		{
			itemStash.Add(item, 1);
		}
		StashChanged();
	}

	public void RemoveItemFromStash(Item item)
	{
		Item key = FindInStash(item);
		if (key == null)
		{
			return;
		}
		if (itemStash[key] > 1)
		{
			itemStash[key]--;
		}
		else
		{
			itemStash.Remove(key);
		}
		StashChanged();
	}

	Item FindInStash(Item item)
	{
		foreach (Item key in itemStash.Keys)
		{
			if (key == item)
			{
				return key;
			}
		}
		return null;
	}

	void StashChanged()
	{
		if (currentQuest != null)
		{
			currentQuest.StashUpdated();
		}
		SaveManager.Instance.SaveItems();
	}

	// A library item of that type near that level (randomised when it has modifiers), put into the stash
	public Item RandomPrizeItem(ItemType type)
	{
		return RandomPrizeItem(type, levelAvg);
	}

	public Item RandomPrizeItem(ItemType type, int level)
	{
		List<Item> candidates = GameLibrary.Instance.items.FindAll(i => i.itemType == type && !i.hideOnStore && Mathf.Abs(i.levelRequirement - level) <= 3);
		if (candidates.Count == 0)
		{
			candidates = GameLibrary.Instance.items.FindAll(i => i.itemType == type && !i.hideOnStore);
		}
		if (candidates.Count == 0)
		{
			return null;
		}
		Item item = candidates[UnityEngine.Random.Range(0, candidates.Count)];
		if (item.HasRandomModifiers)
		{
			item = item.NewItem(Mathf.Max(1, UnityEngine.Random.Range(level - 1, level + 2)), null, null);
		}
		AddItemToStash(item);
		return item;
	}

	// Stash items a player can use out of battle (the list of Panel-PlayerUseItem)
	public int NumberOfUsableItemsOutsideBattle()
	{
		return itemStash.Keys.Count(i => i.itemType == ItemType.Usable && i.name != "Grindstone" && i.duration <= 0);
	}

	#endregion

	#region Party and battle

	// Every living player at the table gains that experience
	public void DistributeExp(int amount)
	{
		foreach (Character player in players.Values)
		{
			if (!player.isDead)
			{
				player.GainExp(amount);
			}
		}
		SaveManager.Instance.SaveCharacters();
	}

	public int PlayersAlive()
	{
		return players.Values.Count(p => !p.isDead);
	}

	public int MonstersAlive()
	{
		return monsters.Values.Count(m => !m.isDead);
	}

	#endregion

	#region Places and quests

	public void AddPlaceVisited(string placeName)
	{
		if (!placesVisited.Contains(placeName))
		{
			placesVisited.Add(placeName);
			Crypt.Instance.setPlayerPrefs(currentSavedGame + "PlacesVisited", "|" + string.Join("|", placesVisited.ToArray()));
		}
	}

	public bool IsPlaceVisited(string placeName)
	{
		return placesVisited.Contains(placeName);
	}

	// Also counts for ever; completing the campaign's initial quest ends isInitialQuestNotCompleted
	public void AddQuestCompleted(string questName)
	{
		if (!questsCompleted.Contains(questName))
		{
			questsCompleted.Add(questName);
		}
		if (!allTimeQuestsCompleted.Contains(questName))
		{
			allTimeQuestsCompleted.Add(questName);
			Crypt.Instance.setPlayerPrefs("AllTimeQuestsCompleted", "|" + string.Join("|", allTimeQuestsCompleted.ToArray()));
		}
		if (questName == currentCampaign.initialQuest.name)
		{
			Crypt.Instance.deleteKey(currentSavedGame + "InitialQuestNotCompleted");
		}
		SaveManager.Instance.SaveQuestsCompleted();
	}

	public void RemoveQuestCompleted(string questName)
	{
		questsCompleted.Remove(questName);
	}

	public bool IsQuestCompleted(string questName)
	{
		return questsCompleted.Contains(questName);
	}

	public bool IsQuestEverBeenComplete(string questName)
	{
		return allTimeQuestsCompleted.Contains(questName);
	}

	public bool isInitialQuestNotCompleted()
	{
		return Crypt.Instance.hasKey(currentSavedGame + "InitialQuestNotCompleted");
	}

	#endregion

	#region Goodies

	// Sums what the active goodies give
	public void UpdateGoodies()
	{
		List<Goodie> active = goodies.FindAll(g => g != null && g.isActive);
		playerAttack = active.Sum(g => g.Attack);
		playerHP = active.Sum(g => g.Hp);
		playerHPPercentage = active.Sum(g => g.HpPercentage);
		playerMP = active.Sum(g => g.Mp);
		playerMPPercentage = active.Sum(g => g.MpPercentage);
		playerAggro = active.Sum(g => g.Aggro);
		playerInitiative = active.Sum(g => g.Initiative);
		playerCritical = active.Sum(g => g.Critical);
		playerHPSteal = active.Sum(g => g.HpSteal);
		playerMPSteal = active.Sum(g => g.MpSteal);
		playerResistPhysical = active.Sum(g => g.ResistPhysical);
		playerResistMagical = active.Sum(g => g.ResistMagical);
		playerResistNature = active.Sum(g => g.ResistNature);
		playerResistDivine = active.Sum(g => g.ResistDivine);
		extraXP = active.Sum(g => g.ExtraXP);
		extraGold = active.Sum(g => g.ExtraGold);
		extraLucky = active.Sum(g => g.Lucky);
		extraSkillDuration = active.Sum(g => g.ExtraSkillDuration);
		extraSkillPoints = active.Sum(g => g.IncreaseAllSkills);
		extraGoodieDuration = active.Sum(g => g.ExtraGoodieDuration);
		extraMiningChance = active.Sum(g => g.ExtraMiningChance);
		experienceOnQuests = active.Sum(g => g.ExperienceOnQuests);
		increaseItemFind = active.Sum(g => g.IncreaseItemFind);
		increaseTravelSpeed = active.Sum(g => g.IncreaseTravelSpeed);
		lessTravelCost = active.Sum(g => g.LessTravelCost);
		lessBlacksmithCost = active.Sum(g => g.LessBlacksmithCost);
		goldBonusWhenBought = active.Sum(g => g.GoldBonusWhenBought);
		dmgRange = active.Sum(g => g.DmgRange);
		partyConfused = active.Exists(g => g.CauseConfusion);
		SaveManager.Instance.SaveGoodies();      //Kept at once: Activate (shop, DLCManager) and expiry come here
	}

	// Message: one MediaLibrary.sceneGoodie in Panel-Scene per active goodie, named after its type, at its position
	void UpdateGoodiesOnScreen()
	{
		foreach (GameObject sceneGoodie in sceneGoodies)
		{
			Destroy(sceneGoodie);
		}
		sceneGoodies = new List<GameObject>();
		sceneGoodieOwners = goodies.FindAll(g => g.isActive);

		Transform scene = ScreenHelper.Instance.GetScreen("Panel-Scene").transform;
		foreach (Goodie goodie in sceneGoodieOwners)
		{
			GameObject go = (GameObject)Instantiate(MediaLibrary.Instance.sceneGoodie, scene.position, Quaternion.identity);
			go.name = goodie.goodieType.ToString();
			go.transform.parent = scene;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = goodie.position;
			UISprite sprite = go.GetComponentInChildren<UISprite>();
			sprite.spriteName = goodie.Image;
			sprite.MakePixelPerfect();
			UISpriteAnimation animation = go.GetComponentInChildren<UISpriteAnimation>();
			if (animation != null)
			{
				animation.namePrefix = goodie.Image;
				animation.enabled = false;
			}
			sceneGoodies.Add(go);
		}
	}

	// Message: goodies marked showOnlyOnBedroom are shown only while the room is on the background
	void ShowHideRoomGoodies()
	{
		bool inRoom = menuScreen || GameLibrary.Instance.GetCurrentPlace().backgroundImage == "place_room";
		for (int i = 0; i < sceneGoodies.Count; i++)
		{
			Goodie goodie = sceneGoodieOwners[i];
			sceneGoodies[i].SetActiveRecursively(goodie.isActive && (inRoom || !goodie.showOnlyOnBedroom));
		}
	}

	#endregion
}
