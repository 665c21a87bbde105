/*
 * Runs the party's moves through a dungeon's rooms. GoToRoom records each room's starting roomType
 * the first time it is called, sets roomIndex and starts EnterRoom on the BattleManager. EnterRoom
 * waits a second, then opens the vendor screen or heals the party on every visit. For a room still
 * at 0 it fights the boss, takes the key, or draws a random outcome that becomes the room's type.
 * ResetRooms puts the recorded types back; GameManager.place calls it when the party leaves a
 * dungeon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A place made of rooms. roomType: 0 not yet visited, 1 trap, 2 monster, 3 empty, 4 treasure
/// (what the visit found; also the key and boss rooms once done), 5 a vendor, 6 a healing room.
/// </summary>
public class Dungeon : Place
{
	public string dungeonMap;
	public List<DungeonRoom> rooms;
	public List<Item> vendorItems;
	
	[HideInInspector] public int roomIndex;
	[HideInInspector] public bool foundKey;
	
	/// <summary>
	/// Stays null until the first GoToRoom, so a ResetRooms before any visit changes no room.
	/// </summary>
	private List<int> initialRoomTypes;
	
	public DungeonRoom currentRoom
	{
		get { return rooms[roomIndex]; }
	}
	
	public void GoToRoom(int id)
	{
		// Taken before EnterRoom changes any roomType, so the copy holds the types the dungeon
		// started with.
		if (initialRoomTypes == null)
			initialRoomTypes = rooms.ConvertAll(obj => obj.roomType);
		roomIndex = id;
		// Places are prefabs: the battle manager runs the room
		BattleManager.Instance.StartCoroutine(EnterRoom(currentRoom));
	}
	
	IEnumerator EnterRoom(DungeonRoom room)
	{
		MonoBehaviour host = BattleManager.Instance;
		yield return new WaitForSeconds(1f);
		
		if (room.roomType == 5)
		{
			ChatManager.Instance.RandomChat(ChatCategory.DungeonVendor, 1f);
			EnchanterScreen enchanter = ScreenHelper.Instance.GetScreen("Panel-Enchanter").GetComponent<EnchanterScreen>();
			enchanter.specialItems = new List<Item>(vendorItems);
			enchanter.gameObject.SetActiveRecursively(true);
			yield break;
		}
		if (room.roomType == 6)
		{
			ChatManager.Instance.RandomChat(ChatCategory.DungeonHeal, 1f);
			foreach (Character c in GameManager.Instance.players.Values)
				c.Rest(1f);
			SaveManager.Instance.SaveCharacters();
			yield break;
		}
		// Vendor and healing rooms are handled above and act on every visit; any other room above
		// 0 has already been visited and does nothing more.
		if (room.roomType > 0)
			yield break;
		
		if (room.bossName.Length > 0)
		{
			ChatManager.Instance.RandomChat(ChatCategory.DungeonBoss, 1f);
			BattleManager.Instance.ClearMonsters();
			BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster(room.bossName));
			yield return host.StartCoroutine(BattleManager.Instance.BattleMode());
			// The boss room becomes 4 only if the party neither fled nor died; otherwise it stays
			// at 0 and the boss fights again on the next visit.
			if (!MasterManager.Instance.runFromBattle && GameManager.Instance.PlayersAlive() > 0)
			{
				room.roomType = 4;
				ChatManager.Instance.RandomChat(ChatCategory.DungeonSuccess, 1f);
			}
			else
			{
				ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure, 1f);
			}
			yield break;
		}
		if (room.isKey)
		{
			room.roomType = 4;
			foundKey = true;
			ChatManager.Instance.RandomChat(ChatCategory.DungeonKey, 1f);
			yield break;
		}
		
		string[] outcomes = new string[] { "trap", "monster", "empty", "treasure" };
		// The integer Range excludes its maximum, so the outcome is 0 to 3, and adding 1 gives
		// trap 1, monster 2, empty 3 and treasure 4.
		int outcome = Random.Range(0, outcomes.Length);
		room.roomType = outcome + 1;
		GameObject randomScreen = ScreenHelper.Instance.GetScreen("Panel-DungeonRandom");
		randomScreen.SetActiveRecursively(true);
		yield return new WaitForSeconds(1f);
		randomScreen.SendMessage("Show", outcomes[outcome]);
		yield return new WaitForSeconds(1.5f);
		randomScreen.SetActiveRecursively(false);
		
		if (outcomes[outcome] == "trap")
		{
			// A plain, fire or poison trap: disarmed on a roll of 10, else it hurts the party
			int kind = Random.Range(0, 3);
			ChatManager.Instance.RandomChat(kind == 0 ? ChatCategory.DungeonTrap : kind == 1 ? ChatCategory.DungeonTrapFire : ChatCategory.DungeonTrapPoison, 1f);
			// The roll is 1 to 20: with an SPBonus of 3, a roll of 7 reaches 10 and the trap is
			// disarmed. A miss costs each living player 20% of maxHP, so 45 max HP loses 9.
			int roll = Random.Range(1, 21);
			yield return host.StartCoroutine(Helper.RollDice(roll, 10, Helper.SPBonus()));
			if (roll + Helper.SPBonus() >= 10)
			{
				ChatManager.Instance.RandomChat(ChatCategory.DungeonTrapDisarm, 1f);
			}
			else
			{
				foreach (Character c in GameManager.Instance.players.Values)
				{
					if (!c.isDead)
						c.Damage(Mathf.RoundToInt(c.maxHP * 0.2f), kind == 0 ? DamageType.Physical : kind == 1 ? DamageType.Magical : DamageType.Nature);
				}
				SaveManager.Instance.SaveCharacters();
			}
		}
		else if (outcomes[outcome] == "monster")
		{
			ChatManager.Instance.RandomChat(ChatCategory.DungeonMonster, 1f);
			yield return host.StartCoroutine(BattleManager.Instance.RandomEncounter(string.Empty));
			if (GameManager.Instance.PlayersAlive() == 0)
				ChatManager.Instance.RandomChat(ChatCategory.DungeonFailure, 1f);
		}
		else if (outcomes[outcome] == "treasure")
		{
			// The upper bound is exclusive, so Level 4 gives 4 to 12 gold.
			int gold = Random.Range(Level, Level * 3 + 1);
			Item item = GameManager.Instance.RandomPrizeItem(Random.Range(0f, 1f) < 0.5f ? ItemType.Equipment : ItemType.Usable, Level);
			ChatManager.Instance.RandomChat(ChatCategory.DungeonTreasure, 1f);
			GameObject treasureScreen = ScreenHelper.Instance.GetScreen("Panel-DungeonTreasure");
			treasureScreen.SetActiveRecursively(true);
			treasureScreen.GetComponent<DungeonTreasureScreen>().Show(gold, item);
			GameManager.Instance.GainGold(gold);
			// Waits one frame at a time until the treasure screen is closed.
			while (treasureScreen.active)
				yield return 1;
		}
	}
	
	// Back to the neighbouring place (leaving resets the dungeon)
	public void Exit()
	{
		// The name differs from this dungeon's, so the place setter calls ResetRooms on the way
		// out.
		GameManager.Instance.place = nearbyPlaces[0];
		SaveManager.Instance.SaveGameStats();
	}
	
	// The dungeon as it was at the start: the party left it (Exit, a loaded or new game, game over); saves keep no progress
	public void ResetRooms()
	{
		if (initialRoomTypes != null)
		{
			for (int i = 0; i < rooms.Count; i++)
				rooms[i].roomType = initialRoomTypes[i];
		}
		// The next visit starts again from the first room.
		roomIndex = 0;
		foundKey = false;
	}
}
