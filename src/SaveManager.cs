/*
 * Persists and restores game state through Crypt's player-prefs wrapper. Most keys start with
 * GameManager's currentSavedGame, so each save slot keeps its own set, while gold, goodies and
 * all-time quests use unprefixed keys shared by every slot. The Save methods read GameManager and
 * GameLibrary and flatten values into strings, with lists joined by '|' and fields split by ':' or
 * '#'. ContinueSavedGame parses the same formats back, instantiating quest, character and skill
 * objects from library templates. Awake publishes this component as the static instance, and Start
 * begins a repeating check that stamps the slot's last-played time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SaveManager : MonoBehaviour
{
	#region SINGLETON

	/// <summary>
	/// Set in Awake, so Instance is null until a SaveManager has awakened, and the last one to
	/// awaken replaces any earlier one.
	/// </summary>
	private static SaveManager instance;
	
	public static SaveManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	#endregion
	
	void Awake () 
	{
		instance = this;
	}
	
	void Start ()
	{
		StartCoroutine( UpdateLastTimePlayed() );
	}
	
	/// <summary>
	/// Every ten seconds outside the menu, picks a chat by the whole days since lastTimePlayed,
	/// then stamps the current time. Example: 8 days 3 hours gives Days = 8, which is over 7, so
	/// NotPlayingForLongTime; 7 days 23 hours gives Days = 7 and takes StartPlayingAgain. After the
	/// first stamp the gap is only seconds, so later passes take the else branch.
	/// </summary>
	IEnumerator UpdateLastTimePlayed ()
	{
		yield return new WaitForSeconds (10.0f);
		
		if (!GameManager.Instance.menuScreen)
		{
			
			if ((DateTime.Now - GameManager.Instance.lastTimePlayed).Days > 7) 
			{
				ChatManager.Instance.RandomChat(ChatCategory.NotPlayingForLongTime, 1.0f);
			}
			else
			{
				ChatManager.Instance.RandomChat(ChatCategory.StartPlayingAgain, 1.0f);
			}
			
			GameManager.Instance.lastTimePlayed = DateTime.Now;
			// Stored to the minute in the same format that ContinueSavedGame parses back with
			// DateTime.Parse.
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "LastTimePlayed", GameManager.Instance.lastTimePlayed.ToString("yyyy-MM-dd HH:mm"));
		}
		
		// Starting a new coroutine makes the check repeat; this one ends right after.
		StartCoroutine( UpdateLastTimePlayed() );
	}

	// Save --------------------------------------------------------------------

	public void SaveGame ()
	{
		// Flags that some save exists, marks this slot as used and as the last played, then writes
		// the slot's campaign and place fields; items, characters and quests are written by their
		// own methods.
		Crypt.Instance.setPlayerPrefs( "hasSavedGame", "true" );
		Crypt.Instance.setPlayerPrefs( "SavedGame_" + GameManager.Instance.currentSavedGame, 1.ToString() );
		Crypt.Instance.setPlayerPrefs( "LastPlayedGame", GameManager.Instance.currentSavedGame.ToString() );
		SaveGameStats();
	}
	
	public void SaveGold()
	{
		// The gold key has no slot prefix, so every slot reads and writes the same value.
		Crypt.Instance.setPlayerPrefs("gold", GameManager.Instance.gold.ToString());
	}
	
	public void SaveGameStats ()
	{
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "campaign", GameManager.Instance.currentCampaign.name);
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "campaignDuration", GameManager.Instance.campaignDuration.ToString());
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "gamePlus", GameManager.Instance.gamePlus.ToString());
		
		// Inside a dungeon the first nearby place is stored instead, so a later load resumes at
		// that place rather than inside the dungeon.
		if (GameLibrary.Instance.GetCurrentPlace().elements.isDungeon)
		{
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "place", GameLibrary.Instance.GetCurrentPlace().nearbyPlaces[0]);
		}
		else
		{
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "place", GameManager.Instance.place);
		}
	}
	
	public void SaveQuests ()
	{
		// Monster and count keys are written only when the quest uses them, and ContinueSavedGame
		// reads them back under the same conditions.
		if (GameManager.Instance.currentQuest != null)
		{
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "Quest", GameManager.Instance.currentQuest.name);
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestState", GameManager.Instance.currentQuest.questState.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestAlert", GameManager.Instance.currentQuest.questAlert ? "true" : "false");
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestInitialChatOver", GameManager.Instance.currentQuest.initialChatOver ? "true" : "false");
			
			if (GameManager.Instance.currentQuest.hasMonster)
			{
				Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestMonster", GameManager.Instance.currentQuest.monster.name);
			}
			if (GameManager.Instance.currentQuest.hasHowMany)
			{
				Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestCurrHowMany", GameManager.Instance.currentQuest.CurrentHowMany.ToString());
			}
		}
		else
		{
			// Only the Quest key is removed; ContinueSavedGame tests that key alone, so the other
			// quest keys left behind are ignored.
			Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + "Quest");
		}
	}

	public void SaveItems ()
	{
		// Each entry is name:count:levelRequirement:prefix:<prefix>:sufix:<suffix>, with an empty
		// field when there is no prefix or suffix. Example: two of an item at level 3 with only
		// suffix Fire gives "Sword:2:3:prefix::sufix:Fire"; splitting on ':' puts the count at
		// index 1, the level at 2, the prefix at 4 and the suffix at 6.
		if (GameManager.Instance.itemStash.Count > 0)
		{
			string itemsSaveFile = string.Empty;
			foreach (KeyValuePair<Item,int> item in GameManager.Instance.itemStash)
			{
				itemsSaveFile += item.Key.name + ":" + item.Value;
				itemsSaveFile += ":" + item.Key.levelRequirement;
				
				itemsSaveFile += ":prefix:";
				if (item.Key.currPrefix != null)
				{
					itemsSaveFile += item.Key.currPrefix.name;
				}
				
				itemsSaveFile += ":sufix:";
				if (item.Key.currSufix != null)
				{
					itemsSaveFile += item.Key.currSufix.name;
				}
				
				itemsSaveFile += "|";
			}
			
			// Removes the separator left after the last entry.
			itemsSaveFile = itemsSaveFile.TrimEnd(new char[]{'|'});
			
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "itemStash", itemsSaveFile);
		}
		else
		{
			// An empty stash stores an empty string, which the loader's split turns into no items.
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "itemStash", string.Empty);
		}
	}
	
	public void SaveBlacksmith ()
	{
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "Blacksmith_level", GameManager.Instance.blacksmith.level.ToString());
		// This key must stay spelled exactly as ContinueSavedGame reads it, or the experience
		// loads as the default 0.
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "Balcksmith_experience", GameManager.Instance.blacksmith.experienceTarget.ToString());
	}
	
	public void SaveCharacters ()
	{
		// Collects the positions written in this pass so the cleanup loop below knows which slots
		// are still occupied.
		List<int> characterPositions = new List<int>();
		foreach (Character character in GameManager.Instance.allPlayers)
		{
			// All keys for a character are built from its position, which is also the index
			// ContinueSavedGame uses to rebuild it, so positions must fall in 0 to 19.
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "player" + character.position, character.name);
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_class", character.characterClass.name);
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_level", character.level.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_hp", character.hpTarget.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_mp", character.mpTarget.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_exp", character.experienceTarget.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_armorIndex", character.armorIndex.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_weaponIndex", character.weaponIndex.ToString());
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_skillPoints", character.skillPoints.ToString());
			// Four slots match the Item[4] array built on load. The string has no count field, so
			// fields shift one place left compared with the stash format: level at 1, prefix at 3,
			// suffix at 5.
			for (int i = 0; i < 4; i++)
			{
				if (character.equippedItems[i] != null)
				{
					string itemSaveString = character.equippedItems[i].name;
					itemSaveString += ":" + character.equippedItems[i].levelRequirement;
					
					itemSaveString += ":prefix:";
					if (character.equippedItems[i].currPrefix != null)
					{
						itemSaveString += character.equippedItems[i].currPrefix.name;
					}
					
					itemSaveString += ":sufix:";
					if (character.equippedItems[i].currSufix != null)
					{
						itemSaveString += character.equippedItems[i].currSufix.name;
					}
					
					Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
											"player" + character.position + "_equippedItem" + i, itemSaveString);
				}
				else
				{
					// An empty slot deletes its key, because the loader treats a present key as an
					// equipped item.
					Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + 
											"player" + character.position + "_equippedItem" + i);
				}
			}
			
			string skillLevelString = string.Empty;
			foreach (Skill skill in character.skills)
			{
				// Stored as skillName:level pairs joined by '|'; the loader matches them by
				// skillName against the class's skills.
				skillLevelString += skill.skillName + ":" + skill.level + "|";
			}
			skillLevelString = skillLevelString.TrimEnd(new char[]{'|'});
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
									"player" + character.position + "_skills", skillLevelString);
			// Death is recorded only by whether the key exists; the loader tests hasKey and never
			// reads the value.
			if (character.isDead)
			{
				Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + 
										"player" + character.position + "_isDead", 1.ToString());
			}
			else
			{
				Crypt.Instance.deleteKey(GameManager.Instance.currentSavedGame + 
											"player" + character.position + "_isDead");
			}
			
			characterPositions.Add( character.position );
		}
		
		// Removes leftover characters from positions no longer in use, such as a dismissed hero,
		// so the loader's 0 to 19 scan does not bring them back.
		for (int i = 0; i < 20; i++)
		{			
			if (!characterPositions.Contains(i))
			{
				// Only the name key is checked; when it exists, the whole group of keys for that
				// position is removed together.
				if ( Crypt.Instance.hasKey( GameManager.Instance.currentSavedGame + "player" + i ) )
				{
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i );
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_class");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_level");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_hp");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_mp");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_exp");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_armorIndex");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_weaponIndex");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_skillPoints");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_equippedItem0");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_equippedItem1");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_equippedItem2");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_equippedItem3");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_skills");
					Crypt.Instance.deleteKey( GameManager.Instance.currentSavedGame + "player" + i + "_isDead");
				}
			}
		}
	}
	
	public void LoadGoodies ()
	{
		// The two lists are parallel by index: each default goodie is the fallback for the type at
		// the same index.
		List<string> defaultGoodies = new List<string>(new string[] {"Master_ComicsGuy","Table_Wood","Door_Default","Rug_Normal","Wall_Initial"});  
		List<GoodieType> defaultGoodieTypes = new List<GoodieType>(new GoodieType[] {GoodieType.DungeonMaster,GoodieType.Table,GoodieType.Door,GoodieType.Rug,GoodieType.Wall});
		GameManager.Instance.goodies = new List<Goodie>();
		foreach(Goodie goodie in GameLibrary.Instance.goodies)
		{
			// Every library goodie is copied and renamed to its template name, so the name lookups
			// below and the saved names match.
			GameObject go = (GameObject) Instantiate(goodie.gameObject);
			GameManager.Instance.goodies.Add(go.GetComponent<Goodie>());
			go.transform.parent = GameManager.Instance.transform;
			go.name = goodie.name;
		}
		
		string GoodieString = Crypt.Instance.getPlayerPrefs("Goodies");
		
		// With no saved data, only the defaults start active and bought.
		if (GoodieString.Length == 0)
		{
			foreach(Goodie currGoodie in GameManager.Instance.goodies)
			{
				if (defaultGoodies.Contains(currGoodie.name))
				{
					currGoodie.isActive = true;
					currGoodie.bought = true;
				}
				else
				{
					currGoodie.isActive = false;
					currGoodie.bought = false;	
				}
			}
		}
		else
		{
			foreach(string currGoodieInfo in GoodieString.Split(new char[]{'|'}))
			{
				if (currGoodieInfo.Length > 0)
				{
					// Entries are name#active#whenDeactivate#bought, as written by SaveGoodies.
					string[] pair = currGoodieInfo.Split(new char[]{'#'});
					if (pair.Length < 2)
					{
						continue;
					}
					Goodie myGoodie = GameManager.Instance.goodies.Find(g => g.name == pair[0]);
					if (myGoodie != null)
					{
						myGoodie.isActive = pair[1] == "1" ? true : false;
						// Strings longer than five characters are parsed as the deactivation time;
						// shorter ones fall back to the current time.
						myGoodie.whenDeactivate = pair[2].Length > 5 ? DateTime.Parse(pair[2]) : DateTime.Now;
						myGoodie.bought = pair[3] == "1" ? true : false;
						
						// Goodies with a positive Duration are timed: an active one whose
						// deactivation time has passed is switched off, but stays bought.
						if ((DateTime.Now > myGoodie.whenDeactivate) && (myGoodie.Duration > 0) && (myGoodie.isActive))
						{
							myGoodie.isActive = false;
						}
					}
				}
			}
			
			for (int i = 0; i < defaultGoodies.Count; i++)
			{
				// Example: if the only active rug has just expired, no active Rug remains, so
				// Rug_Normal is switched on again and every type keeps one active goodie.
				if (!GameManager.Instance.goodies.Exists( obj => obj.isActive && obj.goodieType == defaultGoodieTypes[i] ))
				{
					Goodie myGoodie = GameManager.Instance.goodies.Find( obj => obj.name == defaultGoodies[i]);
					myGoodie.isActive = true;
					myGoodie.bought = true;
				}				
			}			
		}
		// Writes the normalised state straight back, so defaults and expiries are stored.
		SaveGoodies();
	}
	
	public void SaveGoodies()
	{
		// The key is unprefixed, so goodies are shared by all slots. Times are written to the
		// minute, which the parse in LoadGoodies accepts.
		string goodiesString = string.Empty;
		foreach(Goodie goodie in GameManager.Instance.goodies)
		{
			goodiesString += goodie.name + "#";
			goodiesString += (goodie.isActive ? "1" : "0") + "#";
			goodiesString += goodie.whenDeactivate.ToString("yyyy-MM-dd HH:mm") + "#";
			goodiesString += (goodie.bought ? "1" : "0") + "|";
		}
		goodiesString = goodiesString.TrimEnd(new char[] { '|' });
		Crypt.Instance.setPlayerPrefs("Goodies", goodiesString);			
	}	
	
	public void SaveQuestsCompleted()
	{
		string questsString = string.Empty;
		foreach(string questComplete in GameManager.Instance.questsCompleted)
		{
			// Each name gets a leading '|', e.g. A and B give "|A|B"; the loader skips the empty
			// first piece, and an empty list stores an empty string.
			questsString += "|" + questComplete;
		}	
		Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestsCompleted", questsString);			
	}
	
	public void LoadAllTimeQuests()
	{
		// Empty pieces are skipped, so a missing or empty value yields an empty list.
		GameManager.Instance.allTimeQuestsCompleted = new List<string>();
		string questString = Crypt.Instance.getPlayerPrefs("AllTimeQuestsCompleted");
		foreach(string quest in questString.Split(new char[]{'|'}))
		{
			if (quest.Length > 0)
			{
				GameManager.Instance.allTimeQuestsCompleted.Add(quest);
			}
		}			
	}
	
	// Load --------------------------------------------------------------------

	public void ContinueSavedGame ()
	{
		// Expects currentSavedGame to point at the slot to load. Rebuilds GameManager in order:
		// campaign, places, stash, blacksmith, quests, characters, then music.
		MasterManager.Instance.isAvailable = true;
		GameManager.Instance.menuScreen = false;
		ScreenHelper.Instance.GetScreen( "Panel-Menu" ).SendMessage( "Close", SendMessageOptions.DontRequireReceiver );
		Crypt.Instance.setPlayerPrefs( "LastPlayedGame", GameManager.Instance.currentSavedGame.ToString() );
		
		GameManager.Instance.currentCampaign = GameLibrary.Instance.campaigns.Find( obj => obj.name == 
			Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "campaign") );
		// A missing or unknown campaign name falls back to the first campaign in the library.
		if (GameManager.Instance.currentCampaign == null)
		{
			GameManager.Instance.currentCampaign = GameLibrary.Instance.campaigns[0];
		}
		GameManager.Instance.campaignDuration = Crypt.Instance.getPlayerPrefsInt(GameManager.Instance.currentSavedGame + "campaignDuration");
		// The default "0" is used when the key is absent; campaignDuration above is read without
		// one.
		GameManager.Instance.gamePlus = Crypt.Instance.getPlayerPrefsInt(GameManager.Instance.currentSavedGame + "gamePlus", 0.ToString());
		
		GameManager.Instance.placesVisited = new List<string>();
		string placesVisited = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "PlacesVisited");
		
		foreach(string placeVisited in placesVisited.Split(new char[]{'|'}))
		{
			if (placeVisited.Length > 0)
			{
				GameManager.Instance.placesVisited.Add(placeVisited);
			}
		}
		
		GameManager.Instance.place = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "place");
		// A slot with no timestamp counts as played just now, so the first check in
		// UpdateLastTimePlayed takes the StartPlayingAgain chat.
		GameManager.Instance.lastTimePlayed = DateTime.Parse( Crypt.Instance.getPlayerPrefs( GameManager.Instance.currentSavedGame + "LastTimePlayed",
																					DateTime.Now.ToString("yyyy-MM-dd HH:mm") ) );
		GameManager.Instance.itemStash = new Dictionary<Item, int>();
		
		string itemStash = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "itemStash");
		foreach (string itemCount in itemStash.Split(new char[]{'|'}))
		{
			if (itemCount.Length > 0)
			{
				string[] pair = itemCount.Split(new char[]{':'});
				// Names missing from the library are dropped. Entries with more than two fields
				// carry level, prefix and suffix at indices 2, 4 and 6; a bare name:count entry
				// keeps the library item.
				if (GameLibrary.Instance.dicItem.ContainsKey(pair[0]))
				{
					Item newItem = GameLibrary.Instance.GetItem(pair[0]);
					if (pair.Length > 2)
					{
						newItem = newItem.NewItem( int.Parse(pair[2]), pair[4], pair[6]);
					}
					GameManager.Instance.itemStash.Add(newItem, int.Parse(pair[1]));
				}
			}	
		}

		GameManager.Instance.blacksmith = new Blacksmith();
		// Defaults are level 1 and experience 0 when the slot has no blacksmith keys.
		GameManager.Instance.blacksmith.level = Crypt.Instance.getPlayerPrefsInt(GameManager.Instance.currentSavedGame + "Blacksmith_level", 
																						1.ToString() );
		GameManager.Instance.blacksmith.experienceTarget = Crypt.Instance.getPlayerPrefsInt(GameManager.Instance.currentSavedGame + 
																						"Balcksmith_experience", 0.ToString() );
		
		GameManager.Instance.questsCompleted = new List<string>();
		string questsCompleted = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestsCompleted");
		foreach(string questComplete in questsCompleted.Split(new char[]{'|'}))
		{
			if (questComplete.Length > 0)
			{
				GameManager.Instance.questsCompleted.Add(questComplete);
			}
		}
			
		// A quest is restored only when the Quest key exists and isInitialQuestNotCompleted
		// returns false; otherwise there is no current quest.
		if (Crypt.Instance.hasKey(GameManager.Instance.currentSavedGame + "Quest") && !GameManager.Instance.isInitialQuestNotCompleted())
		{
			Quest myQuest = GameLibrary.Instance.GetQuest(Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "Quest"));
			if (myQuest != null)
			{				
				GameObject quest = (GameObject) Instantiate( myQuest.gameObject );
				GameManager.Instance.currentQuest = quest.GetComponent<Quest>();
				// The name is reset to the library name so that SaveQuests writes a name GetQuest
				// can find again.
				GameManager.Instance.currentQuest.name = myQuest.name;
				GameManager.Instance.currentQuest.Restartup();
				// The saved fields are assigned after Restartup runs. The state is parsed from the
				// enum name that SaveQuests wrote with ToString.
				GameManager.Instance.currentQuest._questState = (QuestState)Enum.Parse(
					typeof(QuestState), Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "QuestState"));
				GameManager.Instance.currentQuest.questAlert = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + 
																						"QuestAlert") == "true" ? true : false;
				GameManager.Instance.currentQuest.initialChatOver = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + 
																						"QuestInitialChatOver") == "true" ? true : false;
				
				if (GameManager.Instance.currentQuest.hasMonster)
				{
					GameManager.Instance.currentQuest.monster = (MonsterCharacter)GameLibrary.Instance.GetMonster(Crypt.Instance.getPlayerPrefs( 
													GameManager.Instance.currentSavedGame + "QuestMonster" ));
				}
				
				if (GameManager.Instance.currentQuest.hasHowMany)
				{
					GameManager.Instance.currentQuest.CurrentHowMany = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + 
															"QuestCurrHowMany" );
				}
			}
			else
			{
				// An unknown quest is logged and cleared; SaveQuests then deletes the Quest key,
				// so later loads skip it.
				Debug.LogError("QUEST NOT FOUND! " + Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "Quest"));
				GameManager.Instance.currentQuest = null;
				SaveQuests();
			}
		}
		else
		{
			GameManager.Instance.currentQuest = null;
		}
		
		// The presence of the player<i> name key marks a saved character at position i.
		for (int i = 0; i < 20; i++)
		{
			if (Crypt.Instance.hasKey( GameManager.Instance.currentSavedGame + "player" + i ))
			{
				Character playerTemplate = GameLibrary.Instance.GetPlayerByName(Crypt.Instance.getPlayerPrefs( GameManager.Instance.currentSavedGame + 
														"player" + i ));
				GameObject player = (GameObject) Instantiate(playerTemplate.gameObject);
				player.name = playerTemplate.name;
				Character character = player.GetComponent<Character>();				
				
				character.characterClass = GameLibrary.Instance.GetClassByName(Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + 
											"player" + i + "_class"));
				character.level = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + "player" + i + "_level" );
				character.hpTarget = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + "player" + i + "_hp" );
				// Current hp and mp start equal to the saved targets.
				character.hp = character.hpTarget;
				character.mpTarget = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + "player" + i + "_mp" );
				character.mp = character.mpTarget;
				character.experienceTarget = Crypt.Instance.getPlayerPrefsInt(GameManager.Instance.currentSavedGame + "player" + 
												i + "_exp" );
				
				character.isDead = Crypt.Instance.hasKey( GameManager.Instance.currentSavedGame + "player" + i + "_isDead" );
				
				character.armorIndex = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + 
												"player" + i + "_armorIndex" );
				character.weaponIndex = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + 
												"player" + i + "_weaponIndex" );
				character.skillPoints = Crypt.Instance.getPlayerPrefsInt( GameManager.Instance.currentSavedGame + 
												"player" + i + "_skillPoints" );
				character.position = i;
				character.equippedItems = new Item[4];
				for (int j = 0; j < 4; j++)
				{
					if (Crypt.Instance.hasKey(GameManager.Instance.currentSavedGame + "player" + i + "_equippedItem" + j))
					{
						string[] itemInfo = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + 
													"player" + i + "_equippedItem" + j).Split(new char[]{':'});
						Item itemFromLibrary = GameLibrary.Instance.GetItem(itemInfo[0]);
						// A single field means a bare name that keeps the library item; otherwise
						// the level, prefix and suffix are read from indices 1, 3 and 5.
						if (itemInfo.Length > 1)
						{
							itemFromLibrary = itemFromLibrary.NewItem( int.Parse(itemInfo[1]), itemInfo[3], itemInfo[5] );
						}
						character.equippedItems[j] = itemFromLibrary;
					}
				}
				
				// Skills are rebuilt from the class's template list, each a child of the character
				// with this character as caster; saved levels for skills the class lacks are
				// ignored.
				character.skills = new List<Skill>();
				foreach (Skill skill in character.characterClass.skills)
				{
					GameObject go = (GameObject) Instantiate(skill.gameObject);
					go.transform.parent = character.transform;
					character.skills.Add(go.GetComponent<Skill>());
					go.GetComponent<Skill>().caster = character;
					go.name = skill.name;
				}
				
				// Each level after the first gives one point, so unspent points are level minus
				// one minus the sum of skill levels. Example: level 6 with skills at 2 and 1 gives
				// 5 - 3 = 2; any other saved value is logged and replaced by 2.
				int maxSkillPoints = character.level - 1;
				string skillLevel = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "player" + i + "_skills");
				foreach(string skillInfo in skillLevel.Split(new char[]{'|'}))
				{
					if (skillInfo.Length > 0)
					{
						string[] pair = skillInfo.Split(new char[]{':'});
						Skill myskill = character.skills.Find(s => s.skillName == pair[0]);
						if (myskill != null)
						{
							myskill.level = int.Parse(pair[1]);
							maxSkillPoints -= myskill.level;
						}
					}	
				}
				
				if (character.skillPoints != maxSkillPoints)
				{
					Debug.LogError("Invalid number of Skill points");
					character.skillPoints = maxSkillPoints;
				}
				
				// Positions 0 to 4 use their own chair; position 5 and above all use chair 4, e.g.
				// position 7 uses chairs[4].
				player.transform.parent = GameManager.Instance.chairs[Mathf.Min(i, 4)].transform.parent;
				character.GetComponentInChildren<UISprite>().MakePixelPerfect();
				
				player.transform.localScale = Vector3.one * 3.0f;
				// Placed at the chair, nudged 0.1 forward and 20 down, after tripling its scale.
				player.transform.localPosition = GameManager.Instance.chairs[Mathf.Min(i, 4)].transform.localPosition + Vector3.forward * 0.1f + Vector3.down * 20.0f;
				UISprite classSprite = character.transform.FindChild("ClassSprite").GetComponent<UISprite>();
				classSprite.spriteName = character.characterClass.poseSprite;
				classSprite.MakePixelPerfect();
				
				// Only positions 0 to 4 join the party; higher positions go to the tavern list and
				// are moved 1000 units along x.
				if (character.position < 5)
				{
					GameManager.Instance.players.Add(i, character);
				}
				else
				{
					GameManager.Instance.tavernPlayers.Add(character);
					player.transform.Translate( 1000.0f, 0.0f, 0.0f );
				}
			}
		}

		MediaLibrary.Instance.PlayMusicFromPlace(true);
	}
}
