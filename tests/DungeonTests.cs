/*
 * Drives the cave dungeon through its screens and checks the Dungeon component's state after each
 * step. Each test starts a party in a place and moves with GoTo. GoTo opens the map through
 * OpenMap, seeds Random so that a room's first-visit roll repeats, clicks the room's marker and
 * gathers the screen text of the next seconds for the asserts. Fight plays any battle a room
 * starts until battle mode ends. The tests read, and sometimes reset, the shared Dungeon fields
 * roomIndex, rooms[i].roomType and foundKey between visits, so later steps depend on the earlier
 * ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonTests
{
    /// <summary>
    /// Shared with GoTo, which appends the room index and the icon path to make a click command;
    /// Icon builds the same marker path without the click word.
    /// </summary>
    const string Map = "click Panel-Dungeon/nest/MapMarker(Clone)#";   // + room index + "/icon"

    // The cave's dungeon (the tests start at Play.Party("Place_Cave"))
    static Dungeon Cave { get { return GameLibrary.Instance.GetPlace("Place_Cave").GetComponent<Dungeon>(); } }

    /// <summary>
    /// Makes the map visible without reopening it. It waits up to ten one-second steps while the
    /// master is unavailable and the map is still hidden, then goes through the master's Dungeon
    /// button only if the map is still hidden. If the master stays busy past the ten waits, the
    /// clicks are sent anyway.
    /// </summary>
    static void OpenMap(Play play)
    {
        for (int i = 0; i < 10 && !MasterManager.Instance.isAvailable && !ScreenHelper.Instance.GetScreen("Panel-Dungeon").activeSelf; i++)
            play.Do("wait 1");   // the master is busy talking
        if (!ScreenHelper.Instance.GetScreen("Panel-Dungeon").activeSelf)
            play.Do("click Panel-Scene/Master", "click Panel-Master/Button-Dungeon");
    }

    // Goes to the room (the map opened first) with Random seeded for the room's roll; returns what the screen showed meanwhile
    static string GoTo(Play play, int room, int seed = 7)
    {
        OpenMap(play);
        // Set just before the click, so the room's first-visit roll draws from a known sequence.
        // In the tests below, seed 0 rolls room 1 empty, 2 a treasure, 1 a trap and 3 monsters.
        Random.seed = seed;
        string shown = play.Do(Map + room + "/icon", "screen");
        // Eight one-second waits let messages, dice and alerts that come after the move reach the
        // returned text. A room out of reach leaves the party where it was, and the text shows it.
        for (int i = 0; i < 8; i++) shown += play.Do("wait 1", "screen");
        return shown;
    }

    /// <summary>
    /// The marker's spriteName shows what is known of the room, and its colour alpha shows whether
    /// the room is reachable: 0.5 with no known neighbour, 1 otherwise.
    /// </summary>
    static UISprite Icon(int room)
    {
        return Game.Find("Panel-Dungeon/nest/MapMarker(Clone)#" + room + "/icon").GetComponent<UISprite>();
    }

    // Attacks the first living monster (left with 1 HP) on each player's turn, then closes the victory
    static string Fight(Play play)
    {
        string shown = "";
        // At most 100 steps, stopping as soon as battle mode ends. Each step does one action,
        // chosen by the panel that is up, and appends the screen text.
        for (int i = 0; i < 100 && MasterManager.Instance.battleMode; i++)
        {
            if (ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").activeSelf)
            {
                int target = -1;
                foreach (KeyValuePair<int, Character> m in GameManager.Instance.monsters)
                {
                    // Every monster, living or dead, gets 1 HP in both hp and hpTarget, so one
                    // attack kills the chosen one. The first key not marked dead, in enumeration
                    // order, becomes the target.
                    m.Value.hp = m.Value.hpTarget = 1;
                    if (target < 0 && !m.Value.isDead) target = m.Key;
                }
                play.Do("click Panel-PlayerBattle/Button-Attack", "click Panel-Scene/MonsterSlot" + target);
            }
            else if (ScreenHelper.Instance.GetScreen("Panel-Victory").activeSelf)
                play.Do("wait 2", "click Panel-Victory/Button-Close");
            else
                play.Do("wait 1");
            shown += play.Do("screen");
        }
        // Four more seconds after battle mode ends, so texts such as the room-cleared message
        // reach the returned string.
        for (int i = 0; i < 4; i++) shown += play.Do("wait 1", "screen");
        return shown;
    }

    [Fact]
    public void TravelToTheCaveAndOpenItsMap()
    {
        using (var play = Play.Party("Place_Forest"))
        {
            // Travels from the forest by the world map. After the ten-second journey the master is
            // clicked again, because the next click needs his menu.
            play.Do("click Panel-Scene/Master", "click Panel-Master/Button-Map", "click Panel-Map/Panel-MapScroll/Scrollable/Nest/Cave/icon",
                "click Panel-Map/Button-Travel", "wait 10", "click Panel-Scene/Master");
            Assert.Equal("Place_Cave", GameManager.Instance.place);

            play.Do("click Panel-Master/Button-Dungeon");
            string screen = play.Screen();
            Assert.Contains("dungeonName: Cave", screen);
            // Before exploring, only the entrance (0) and room 5 are known, room 2 shows the store
            // and room 6 the boss; rooms 1, 3 and 4 are unknown.
            Assert.Equal(new[] { "icon-known", "icon-unknown", "icon-store", "icon-unknown", "icon-unknown", "icon-known", "icon-boss" },
                new[] { 0, 1, 2, 3, 4, 5, 6 }.Select(i => Icon(i).spriteName));
            Assert.Equal(0.5f, Icon(3).color.a);   // the key room: no known room beside it
            Assert.Equal(1f, Icon(1).color.a);
            // The current-room arrow lines up horizontally with room 0's marker, the party's
            // starting room.
            Transform arrow = ScreenHelper.Instance.GetScreen("Panel-Dungeon").transform.Find("currRoomArrow");
            Assert.Equal(Icon(0).transform.parent.localPosition.x, arrow.localPosition.x);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void TheKeyRoomOpensTheBossLair()
    {
        using (var play = Play.Party("Place_Cave"))
        {
            // Read once; the same Dungeon component is checked after every move.
            Dungeon cave = Cave;
            string shown = GoTo(play, 3);                      // out of reach: nothing happens
            Assert.Equal(0, cave.roomIndex);
            // Type 0 is an unvisited room: the blocked move rolled nothing.
            Assert.Equal(0, cave.rooms[3].roomType);

            shown = GoTo(play, 6);                             // no key yet
            Assert.Contains("You need to find the key, before entering the boss lair.", shown);
            Assert.Equal(0, cave.roomIndex);
            // The alert is dismissed so that the next clicks reach the map.
            play.Do("click Alert-1/Button-Ok");

            GoTo(play, 1, seed: 0);                            // an empty room, next to the key
            // Type 3 marks an empty visited room. Standing in room 1 puts the party beside room 3,
            // which is now reachable.
            Assert.Equal(3, cave.rooms[1].roomType);
            shown = GoTo(play, 3);
            Assert.True(cave.foundKey);
            Assert.Equal(4, cave.rooms[3].roomType);               // done, as a treasure room
            Assert.Contains("You found the key to the boss lair!", shown);
            OpenMap(play);
            // Once the key is found, the map shows the key room with its own sprite.
            Assert.Equal("icon-key", Icon(3).spriteName);

            shown = GoTo(play, 6);
            // With the key, room 6 starts a battle against a single dragon.
            Assert.Contains("The master of the dungeon awaits you.", shown);
            Assert.True(MasterManager.Instance.battleMode);
            Assert.Equal(new[] { "MonsterDragon" }, GameManager.Instance.monsters.Values.Select(m => m.name));
            Assert.Contains("The room is cleared.", Fight(play));
            // The cleared boss lair ends as type 4, like the key room.
            Assert.Equal(4, cave.rooms[6].roomType);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void RoomsRollTrapMonsterEmptyOrTreasure()
    {
        using (var play = Play.Party("Place_Cave"))
        {
            Dungeon cave = Cave;
            GameManager game = GameManager.Instance;

            // Read before the move, so the gain can be matched with the treasure panel's gold
            // label.
            int gold = game.gold;
            string shown = GoTo(play, 1, seed: 2);            // treasure: gold and an item into the stash
            Assert.Equal(4, cave.rooms[1].roomType);
            Assert.Equal("interface-text", ScreenHelper.Instance.GetScreen("Panel-DungeonRandom").GetComponent<DungeonRandomScreen>().treasure.spriteName);
            Assert.Contains("A treasure chest!", shown);
            // The label shows exactly the gold gained, the difference between the current and the
            // earlier amount.
            Assert.Contains("goldLabel: & " + (game.gold - gold), play.Screen());
            Assert.True(game.gold > gold);
            // The treasure's item is now the stash's only entry.
            Assert.Single(game.itemStash);
            // The treasure panel is closed before the next move.
            play.Do("click Panel-DungeonTreasure/Button-Close");

            cave.rooms[1].roomType = cave.roomIndex = 0;      // room 1 unvisited again, the party back at the entrance
            game.extraLucky = -11;                             // the trap roll fails (below 10): the party is hurt
            int hp = game.players[0].hpTarget;
            shown = GoTo(play, 1, seed: 1);
            Assert.Equal(1, cave.rooms[1].roomType);
            Assert.Contains("Panel-RollDice", shown);
            // The failed trap takes 20% of the first player's max HP, rounded; a 45 max HP would
            // lose 9.
            Assert.Equal(hp - Mathf.RoundToInt(game.players[0].maxHP * 0.2f), game.players[0].hpTarget);

            cave.rooms[1].roomType = cave.roomIndex = 0;      // room 1 unvisited again, the party back at the entrance
            game.extraLucky = 9;                               // disarmed: 9 and any roll make 10
            hp = game.players[0].hpTarget;
            shown = GoTo(play, 1, seed: 1);
            shown += play.Do("wait 2", "screen", "wait 1", "screen");   // the luck counts up on the dice first
            Assert.Contains("You disarm the trap just in time.", shown);
            // The disarmed trap leaves HP untouched.
            Assert.Equal(hp, game.players[0].hpTarget);

            cave.rooms[1].roomType = cave.roomIndex = 0;      // room 1 unvisited again, the party back at the entrance
            shown = GoTo(play, 1, seed: 3);                    // monsters: a battle with the cave's monsters
            Assert.Contains("Monsters lurk in this room!", shown);
            Assert.True(MasterManager.Instance.battleMode);
            // The player's battle panel must show in the text gathered before or during the fight.
            Assert.Contains("Panel-PlayerBattle", shown + Fight(play));
            // A room whose monsters were beaten ends as type 2.
            Assert.Equal(2, cave.rooms[1].roomType);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void VendorAndHealingRooms()
    {
        using (var play = Play.Party("Place_Cave"))
        {
            Dungeon cave = Cave;
            // Room 2 is the store. Visiting it opens the enchanter screen, stocked with the cave's
            // vendor items.
            string shown = GoTo(play, 2);
            Assert.Contains("A merchant sells his goods down here.", shown);
            EnchanterScreen enchanter = ScreenHelper.Instance.GetScreen("Panel-Enchanter").GetComponent<EnchanterScreen>();
            Assert.True(enchanter.gameObject.activeSelf);
            Assert.Equal(cave.vendorItems, enchanter.specialItems);
            play.Do("click Panel-Enchanter/subwindow/Button-Close");
            // Closing empties the screen's list, but the cave keeps its three vendor items.
            Assert.Empty(enchanter.specialItems);
            Assert.Equal(3, cave.vendorItems.Count);
            Assert.False(enchanter.enchanterer.GetComponent<UISprite>().enabled);   // the merchant stands in for the enchanter

            // Every player drops to 1 HP, so the spring's refill shows.
            foreach (Character c in GameManager.Instance.players.Values) c.hpTarget = 1;
            shown = GoTo(play, 5);
            Assert.Contains("A healing spring restores the party.", shown);
            foreach (Character c in GameManager.Instance.players.Values) Assert.Equal(c.maxHP, c.hpTarget);
            // The party stays in room 5 after the healing.
            Assert.Equal(5, cave.roomIndex);

            GameManager.Instance.place = "Place_Town";
            play.Master("Enchanter");
            Assert.True(enchanter.enchanterer.GetComponent<UISprite>().enabled);    // in town the enchanter is there again
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ExitLeadsToTheForestAndForgetsTheRooms()
    {
        using (var play = Play.Party("Place_Cave"))
        {
            Dungeon cave = Cave;
            // Room 1 is visited first (seed 0 rolls it empty), so there is a rolled room to
            // forget.
            GoTo(play, 1, seed: 0);
            OpenMap(play);
            play.Do("click Panel-Dungeon/Button-Exit", "wait 1");
            Assert.Equal("Place_Forest", GameManager.Instance.place);
            // Room 1 is back to 0, while rooms 0, 2 and 5 keep their types 3, 5 and 6.
            Assert.Equal(new[] { 3, 0, 5, 0, 0, 6, 0 }, cave.rooms.Select(r => r.roomType));
            Assert.Equal(0, cave.roomIndex);
            // The new place is also written to the saved preferences under the "0place" key.
            Assert.Equal("Place_Forest", Crypt.Instance.getPlayerPrefs("0place"));
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ASaveInsideTheCaveContinuesInTheForestWithTheCaveAfresh()
    {
        using (var play = Play.Party("Place_Cave"))
        {
            Dungeon cave = Cave;
            GoTo(play, 1, seed: 0);
            // The key is found before saving, so its reset can be seen.
            GoTo(play, 3);
            Assert.True(cave.foundKey);
            // Save and exit through the system panel, then continue from the title menu.
            play.Do("click Panel-Scene/Master", "click Panel-Master/Button-System", "click Panel-System/Button-SaveAndExit", "wait 1",
                "click Panel-Menu/Button-Continue", "wait 2");
            Assert.Equal("Place_Forest", GameManager.Instance.place);
            // Continuing puts the party in the forest with the cave's key, position and room 1
            // reset.
            Assert.False(cave.foundKey);
            Assert.Equal(0, cave.roomIndex);
            Assert.Equal(0, cave.rooms[1].roomType);

            // A restart and a second continue also land in the forest, so the forest is the place
            // that was saved.
            play.Restart();
            play.Do("click Panel-Menu/Button-Continue", "wait 2");
            Assert.Equal("Place_Forest", GameManager.Instance.place);
            Assert.Equal("", play.Errors);
        }
    }
}
