/*
 * Drives the game through the Play harness with scripted clicks, waits, key presses and dialog
 * answers, then checks the rendered screen text, GameManager state and the keys stored through
 * Crypt. The tests cover the splash sequence, starting, overriding and reloading save slots,
 * seating players at chairs and what each seat costs, game plus, and which Master menu buttons a
 * place offers. Each test opens its own Play in a using block, and many end by asserting that
 * play.Errors is empty. SavedState and MasterButtons turn game state and screen text into values
 * that compare as a whole.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Reaches Save and Exit through the System button of the Master menu, so Panel-Master must be
    /// on screen; the one-second wait lets the game return to the title menu before the caller
    /// checks it.
    /// </summary>
    static void SaveAndExit(Play play)
    {
        play.Do("click Panel-Master/Button-System", "click Panel-System/Button-SaveAndExit", "wait 1");
    }

    // What ContinueSavedGame brings back, as one text
    static string SavedState()
    {
        // Puts everything a reload must restore into one string, so a single equality shows
        // whether any field failed to come back. The quest appears as name:state, or "-" when
        // there is none. Each stash entry is name, level requirement, suffix name and count, so
        // two stacked potions end in "x2".
        GameManager game = GameManager.Instance;
        string state = game.gold + " " + game.place + " " + game.campaignDuration + " " + (game.currentQuest ? game.currentQuest.name + ":" + game.currentQuest.questState : "-")
            + " smith " + game.blacksmith.level + "/" + game.blacksmith.experienceTarget
            + " stash " + string.Join(",", game.itemStash.Select(kv => kv.Key.name + kv.Key.levelRequirement + (kv.Key.currSufix ? kv.Key.currSufix.name : "") + "x" + kv.Value));
        // Players are sorted by position so dictionary order cannot change the string. Each adds
        // identity, class, level, HP/MP targets and maxima, experience target, weapon and armor
        // indices, skill points and a dead flag. It also lists equipped items with prefix names,
        // "-" for an empty slot, and each skill with its level.
        foreach (Character c in game.allPlayers.OrderBy(c => c.position))
            state += " | " + c.position + c.name + " " + c.characterClass.name + " L" + c.level + " " + c.hpTarget + "/" + c.mpTarget + " of " + c.maxHP + "/" + c.maxMP + " xp" + c.experienceTarget
                + " w" + c.weaponIndex + " a" + c.armorIndex + " sp" + c.skillPoints + (c.isDead ? " dead" : "")
                + " [" + string.Join(",", c.equippedItems.Select(i => i ? i.name + (i.currPrefix ? i.currPrefix.name : "") : "-")) + "] "
                + string.Join(",", c.skills.Select(s => s.skillName + s.level));
        return state;
    }

    [Fact]
    public void SplashShowsBothLogosThenTheTitleMenuInTheRoom()
    {
        // With splash: true the timeline is checked in two-second steps: at 2s the first logo
        // animates and the second is absent, at 4s they have swapped, and at 6s the title menu
        // appears.
        using (var play = new Play(splash: true))
        {
            play.Do("wait 2");
            Assert.True(Game.Find("UI_Root/LogoParadox").GetComponent<UISpriteAnimation>().enabled);
            Assert.Null(Game.Find("UI_Root/LogoBehold"));
            Assert.DoesNotContain("Panel-Menu", play.Screen());
            play.Do("wait 2");
            Assert.Null(Game.Find("UI_Root/LogoParadox"));
            Assert.NotNull(Game.Find("UI_Root/LogoBehold"));

            play.Do("wait 2");
            string screen = play.Screen();
            Assert.Contains("[Panel-Menu/Button-NewGame]", screen);
            Assert.DoesNotContain("[Panel-Menu/Button-Continue]", screen);   // nothing saved yet
            // Gold starts at 100. After GainGold(25) and one second, the label reads 125, so it
            // updates from GameManager without a reload.
            Assert.Contains("goldLabel: &100", screen);
            GameManager.Instance.GainGold(25);
            Assert.Contains("goldLabel: &125", play.Do("wait 1", "screen"));
            // play.Errors is also the assert message, so a failure prints the logged errors.
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void NewGameOnAnEmptySlotOfTheLoadPanelStartsTheFirstCampaign()
    {
        using (var play = new Play())
        {
            // Choosing an empty slot starts a new game in it at once. It writes SavedGame_2 and
            // sets LastPlayedGame to 2, and the first campaign starts at its initial place with
            // the initial quest pending.
            play.Do("click Panel-Menu/Button-LoadGame", "click Panel-LoadGame/Button-Slot-2", "wait 1");
            GameManager game = GameManager.Instance;
            Assert.False(game.menuScreen);
            Assert.True(Crypt.Instance.hasKey("SavedGame_2"));
            Assert.Equal(2, Crypt.Instance.getPlayerPrefsInt("LastPlayedGame"));
            Assert.Same(GameLibrary.Instance.campaigns[0], game.currentCampaign);
            Assert.Equal(game.currentCampaign.initialPlace, game.place);
            Assert.True(game.isInitialQuestNotCompleted());

            string screen = play.Screen();
            Assert.DoesNotContain("Panel-Menu", screen);
            Assert.Contains("Tap an empty chair", screen);
            Assert.DoesNotContain("[Panel-Master/", screen);
            // Seating only one player leaves the chair prompt up and the Master buttons hidden;
            // they appear with the second player.
            play.Seat(0);
            screen = play.Screen();
            Assert.Contains("Tap an empty chair", screen);   // one player is not a party yet
            Assert.DoesNotContain("[Panel-Master/", screen);
            play.Seat(1);
            Assert.Contains("[Panel-Master/Button-Quest]", play.Screen());
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void TappingAnEmptyChairSeatsTheChosenPlayerAndClassThere()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            // NextCharacter and NextClass each step once from the first entry, giving
            // playersTypes[1] and playersClass[1]. Skill-2 selects the second skill, which is
            // index 1 in cleric.skills. The expected labels are computed from the class at level
            // 1, not hard-coded.
            play.Do("click Panel-Scene/Chair3", "click Panel-NewPlayer/Button-NextCharacter", "click Panel-NewPlayer/Button-NextClass", "click Panel-NewPlayer/Button-Skill-2");
            Character hipster = GameLibrary.Instance.playersTypes[1];
            CharacterClass cleric = GameLibrary.Instance.playersClass[1];
            string screen = play.Screen();
            Assert.Contains("characterLabel: " + hipster.charName, screen);
            Assert.Contains("classLabel: " + cleric.className, screen);
            Assert.Contains("attackLabel: " + cleric.GetAttack(1, false, false), screen);
            Assert.Contains("healthLabel: " + cleric.GetMaxHP(1, false), screen);
            Assert.Contains("magicLabel: " + cleric.GetMaxMP(1, false), screen);
            Assert.Contains("skillNameLabel: " + cleric.skills[1].SkillName, screen);
            Assert.Contains("skillDescriptionLabel: " + cleric.skills[1].Description, screen);

            // Add only shows a color-tagged confirmation and leaves the party empty until Yes. The
            // new player then sits at key 3, matching Chair3, at full HP and with gold unchanged.
            // It is stored under keys prefixed with slot 0.
            screen = play.Do("click Panel-NewPlayer/Button-Add", "screen");
            Assert.Contains("[44AA44]" + hipster.charName + "[000000] the [44AA44]" + cleric.className, screen);
            Assert.Equal(0, GameManager.Instance.players.Count);   // asked first
            play.Answer("Yes");
            Character player = GameManager.Instance.players[3];
            Assert.Equal("Player-Hipster", player.name);
            Assert.Equal("Cleric", player.characterClass.name);
            Assert.Equal(1, player.level);
            Assert.Equal(player.maxHP, player.hpTarget);
            Assert.Equal(4, player.skills.Count);
            Assert.Equal(100, GameManager.Instance.gold);   // the first one is free
            Assert.Equal("Player-Hipster", Crypt.Instance.getPlayerPrefs("0player3"));
            Assert.Equal("Cleric", Crypt.Instance.getPlayerPrefs("0player3_class"));
            screen = play.Screen();
            Assert.DoesNotContain("Panel-NewPlayer", screen);
            Assert.Contains("Level: Lv.1", screen);   // the HUD shows the player
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void SaveAndExitThenContinueAfterARestartBringsTheGameBack()
    {
        using (var play = new Play())
        {
            // A slot 1 game with players at chairs 0 and 2 is altered in many fields that a save
            // must carry. These include a dead player at 0 HP, plain and prefixed equipment,
            // stacked potions, a suffixed amulet, blacksmith progress and a running quest.
            play.NewGame(1);
            play.Seat(0);
            play.Seat(2);
            GameManager game = GameManager.Instance;
            game.AddQuestCompleted(game.currentCampaign.initialQuest.name);
            game.place = "Place_Town";
            game.campaignDuration = 4;
            game.SpendGold(30);
            Character p = game.players[2];
            p.level = 3;
            p.hpTarget = 17;
            p.mpTarget = 9;
            p.experienceTarget = 420;   // the HUD bar (experience) is still counting up to it
            p.weaponIndex = 1;
            p.armorIndex = 2;
            p.skills[1].level = 2;
            p.equippedItems[1] = GameLibrary.Instance.GetItem("Boots");
            p.equippedItems[2] = GameLibrary.Instance.GetItem("Ring").NewItem(2, "Sharp", null);
            game.players[0].isDead = true;
            game.players[0].hpTarget = 0;
            game.AddItemToStash(GameLibrary.Instance.GetItem("HealthPotion"));
            game.AddItemToStash(GameLibrary.Instance.GetItem("HealthPotion"));
            game.AddItemToStash(GameLibrary.Instance.GetItem("Amulet").NewItem(3, null, "OfLife"));
            game.blacksmith.level = 2;
            game.blacksmith.experienceTarget = 30;
            // Instantiate names the copy with a "(Clone)" suffix, so the quest is renamed to its
            // library name before the snapshot.
            game.currentQuest = ((GameObject)Object.Instantiate(GameLibrary.Instance.GetQuest("Quest_Hunt").gameObject)).GetComponent<Quest>();
            game.currentQuest.name = "Quest_Hunt";
            string before = SavedState();

            // After Save and Exit, Continue is offered and the party is emptied. Restart then
            // loading slot 1 must rebuild exactly the snapshot taken before.
            SaveAndExit(play);
            Assert.Contains("[Panel-Menu/Button-Continue]", play.Screen());
            Assert.Empty(GameManager.Instance.players);
            play.Restart();
            play.Do("click Panel-Menu/Button-LoadGame", "click Panel-LoadGame/Button-Slot-1", "wait 1");
            Assert.False(GameManager.Instance.menuScreen);
            Assert.Equal(before, SavedState());
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void OverridingAUsedSlotAsksFirst()
    {
        using (var play = new Play())
        {
            // Seating one player makes slot 1 used, so the next NewGame(1) asks first. No keeps
            // the title menu and the key 1player0. Yes removes that key and starts an empty party
            // with the initial quest pending.
            play.NewGame(1);
            play.Seat(0);
            GameManager.Instance.ExitGame();

            play.NewGame(1);
            play.Answer("No");
            Assert.True(GameManager.Instance.menuScreen);
            Assert.DoesNotContain("Panel-NewGame", play.Screen());
            Assert.True(Crypt.Instance.hasKey("1player0"));

            play.NewGame(1);
            play.Answer("Yes");
            play.Do("wait 1");
            Assert.False(GameManager.Instance.menuScreen);
            Assert.Empty(GameManager.Instance.players);
            Assert.False(Crypt.Instance.hasKey("1player0"));
            Assert.True(GameManager.Instance.isInitialQuestNotCompleted());
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void GamePlusStartsTheCampaignAgainOneLevelHigher()
    {
        using (var play = new Play())
        {
            // Slot 1 is left used, and slot 0 reaches the end of its campaign with
            // gamePlusAvailable set by hand. Only slot 0 then gets a GamePlus button.
            play.NewGame(1);
            GameManager.Instance.ExitGame();
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            GameManager game = GameManager.Instance;
            game.AddQuestCompleted(game.currentCampaign.initialQuest.name);
            game.AddQuestCompleted(game.currentCampaign.endQuest.name);
            game.place = "Place_Lair";
            Crypt.Instance.setPlayerPrefs("0gamePlusAvailable", "1");
            SaveAndExit(play);

            string screen = play.Do("click Panel-Menu/Button-LoadGame", "screen");
            Assert.Contains("[Panel-LoadGame/Button-GamePlus-0]", screen);
            Assert.DoesNotContain("Button-GamePlus-1", screen);
            play.Do("click Panel-LoadGame/Button-GamePlus-0");
            Assert.True(game.menuScreen);   // asked first
            // Accepting restarts the campaign in gamePlus 1 at the initial place with no quests
            // completed. It keeps both players and removes the availability flag, so game plus
            // cannot be taken twice from that save.
            play.Answer("Yes");
            play.Do("wait 1");

            Assert.False(game.menuScreen);
            Assert.Equal(1, game.gamePlus);
            Assert.Equal(game.currentCampaign.initialPlace, game.place);
            Assert.True(game.isInitialQuestNotCompleted());
            Assert.Empty(game.questsCompleted);
            Assert.Equal(2, game.players.Count);
            Assert.False(Crypt.Instance.hasKey("0gamePlusAvailable"));
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void TheMasterMenuLaysOutThePlacesButtonsAndEachOpensItsPanel()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            GameManager game = GameManager.Instance;
            game.AddQuestCompleted(game.currentCampaign.initialQuest.name);
            game.place = "Place_Town";
            play.Do("click Panel-Scene/Master", "click Panel-Scene/Master");   // closes the menu the first quest kept open, and opens it again
            // Only lines naming a Master button are kept, trimmed and in screen order, so the
            // assert checks the town's set of buttons and their order.
            string[] buttons = play.Screen().Split('\n').Where(l => l.Contains("[Panel-Master/")).Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "[Panel-Master/Button-Map]", "[Panel-Master/Button-Inn]", "[Panel-Master/Button-Quest]", "[Panel-Master/Button-Blacksmith]",
                "[Panel-Master/Button-Enchanter]", "[Panel-Master/Button-Stash]", "[Panel-Master/Button-ResetPlayers]", "[Panel-Master/Button-System]" }, buttons);

            // Each row pairs a button with the panel it must open.
            string[,] opens =
            {
                { "Map", "Panel-Map" }, { "Inn", "Panel-Rest" }, { "Quest", "Panel-QuestCreate" }, { "Blacksmith", "Panel-Blacksmith" },
                { "Enchanter", "Panel-Enchanter" }, { "Stash", "Panel-PlayerStash" }, { "ResetPlayers", "Panel-ResetPlayers" }, { "System", "Panel-System" },
            };
            // Each button must open its panel and close Master. The panel and Panel-PlayerOptions
            // are then switched off through ScreenHelper, so pressing M reopens Master for the
            // next row.
            for (int i = 0; i < opens.GetLength(0); i++)
            {
                play.Do("click Panel-Master/Button-" + opens[i, 0]);
                Assert.NotNull(Game.Find(opens[i, 1]));
                Assert.Null(Game.Find("Panel-Master"));
                foreach (string panel in new[] { opens[i, 1], "Panel-PlayerOptions" })
                    ScreenHelper.Instance.GetScreen(panel).SetActiveRecursively(false);
                play.Do("key M");
            }
            // The tavern is reached through the Inn's Rest panel, not from Master directly.
            play.Do("click Panel-Master/Button-Inn", "click Panel-Rest/Button-Tavern");
            Assert.NotNull(Game.Find("Panel-Tavern"));
            Assert.True(play.Errors == "", play.Errors);
        }
    }

    [Fact]
    public void SlotsKeepTheirOwnSavesAndShareOnePurse()
    {
        using (var play = new Play())
        {
            // Three seats cost 9 gold in slot 0 (100 to 91). A new game in slot 2 starts with no
            // players but still has 91 gold: gold is shared across slots while player keys carry
            // the slot number.
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            play.Seat(2);
            SaveAndExit(play);
            play.NewGame(2);
            GameManager game = GameManager.Instance;
            Assert.Empty(game.players);
            Assert.Equal(91, game.gold);
            // LastPlayedGame is read back as text here, "2".
            Assert.Equal("2", Crypt.Instance.getPlayerPrefs("LastPlayedGame"));
            game.ExitGame();
            Assert.True(Crypt.Instance.hasKey("0player2"));
            Assert.False(Crypt.Instance.hasKey("2player0"));

            // Loading slot 0 brings back players 0 to 2 and the same shared 91 gold.
            play.Do("click Panel-Menu/Button-LoadGame", "click Panel-LoadGame/Button-Slot-0", "wait 1");
            Assert.Equal(new[] { 0, 1, 2 }, game.players.Keys.OrderBy(k => k));
            Assert.Equal(91, game.gold);
        }
    }

    [Fact]
    public void ShortOfGoldTheNewPlayerIsNotPaidButOffersMoreGold()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            GameManager game = GameManager.Instance;
            // Two seats were free, so 100 remains. Spending 95 leaves 5, and a failed SpendGold(6)
            // leaves it at 5.
            Assert.True(game.SpendGold(95));
            Assert.False(game.SpendGold(6));
            Assert.Equal(5, game.gold);

            play.Do("click Panel-Scene/Chair2", "click Panel-NewPlayer/Button-Add");
            // Confirming a seat it cannot pay for leaves the gold, the stored "gold" key and the
            // party size unchanged. The GetGold answer then leads to the GetGold panel.
            play.Answer("Yes");
            Assert.Equal(5, game.gold);
            Assert.Equal(2, game.players.Count);
            Assert.Equal("5", Crypt.Instance.getPlayerPrefs("gold"));
            play.Answer("GetGold");   // Panel-GetGold opens, and without Steam says so
            Assert.Contains("Label-Title: " + Language.Get("GetGold_Title", "Interface"), play.Screen());
        }
    }

    [Fact]
    public void TheCostGrowsWithThePartyAndAFourthPlayerNeedsTheFivePlayersGoodie()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            play.Seat(2);
            GameManager game = GameManager.Instance;
            Assert.Equal(91, game.gold);   // free, free, then 10 less Grandma's tenth

            // Without the goodie the fourth chair is locked. The Add button shows the locked text,
            // and pressing it brings an Ok message instead of a Yes/No choice.
            play.Do("click Panel-Scene/Chair3");
            Assert.Contains("Button-Add: " + Language.Get("NewPlayer_Locked", "Interface"), play.Screen());
            play.Do("click Panel-NewPlayer/Button-Add");
            Assert.DoesNotContain("/Button-Yes]", play.Screen());   // told, not asked
            play.Answer("Ok");
            play.Do("click Panel-NewPlayer/Button-Close");

            // With the five-player goodie active and 1000 more gold (1091), the fourth seat costs
            // 80 and the fifth is capped.
            game.goodies.Find(g => g.canHave5Players).isActive = true;
            game.GainGold(1000);
            play.Seat(3);
            Assert.Equal(1091 - 80, game.gold);
            play.Seat(4);
            Assert.Equal(1011 - 250, game.gold);   // 270, but never more than 250
            Assert.Equal(5, game.players.Count);
        }
    }

    [Fact]
    public void TheChoiceSkipsCharactersAndClassesAtTheTableInTheTavernOrLocked()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);   // the nerd warrior
            GameManager game = GameManager.Instance;
            GameLibrary library = GameLibrary.Instance;
            // The hipster cleric is created at key 1 and then moved to the tavern at position 5,
            // so that character and class are taken without sitting at the table.
            game.CreateNewPlayer(library.GetPlayerByName("Player-Hipster"), library.GetClassByName("Cleric"), 1);
            Character hipster = game.players[1];
            game.players.Remove(1);
            hipster.position = 5;
            game.tavernPlayers.Add(hipster);

            // Chair1 opens on the first free pair, Grandma and Rogue, skipping the nerd and
            // warrior at the table and the hipster and cleric in the tavern.
            string screen = play.Do("click Panel-Scene/Chair1", "screen");
            Assert.Contains("characterLabel: " + library.GetPlayerByName("Player-Grandma").charName, screen);
            Assert.Contains("classLabel: " + library.GetClassByName("Rogue").className, screen);
            // Stepping back skips the locked special guest to reach the teacher, and reaches the
            // paladin for class.
            screen = play.Do("click Panel-NewPlayer/Button-PreviousCharacter", "click Panel-NewPlayer/Button-PreviousClass", "screen");
            Assert.Contains("characterLabel: " + library.GetPlayerByName("Player-Teacher").charName, screen);   // the special guest is locked
            Assert.Contains("classLabel: " + library.GetClassByName("Paladin").className, screen);

            // Recording DLC_SpecialGuest in allTimeQuestsCompleted unlocks the guest, so Next from
            // the teacher now lands on the special guest.
            game.allTimeQuestsCompleted.Add("DLC_SpecialGuest");
            play.Do("click Panel-NewPlayer/Button-NextCharacter", "click Panel-NewPlayer/Button-Add");
            play.Answer("Yes");
            Assert.Equal("Player-SpecialGuest", game.players[1].name);
            Assert.Equal("Paladin", game.players[1].characterClass.name);
        }
    }

    [Fact]
    public void ContinueSeatsTavernPlayersInTheTavernAndHoldsTheQuestWhileTheFirstIsPending()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            GameManager game = GameManager.Instance;
            // The second player moves to the tavern at position 6, and a quest is set while the
            // first quest is still pending.
            Character second = game.players[1];
            game.players.Remove(1);
            second.position = 6;
            game.tavernPlayers.Add(second);
            game.currentQuest = ((GameObject)Object.Instantiate(GameLibrary.Instance.GetQuest("Quest_Hunt").gameObject)).GetComponent<Quest>();
            game.currentQuest.name = "Quest_Hunt";
            game.ExitGame();

            // Continue restores only player 0 at the table and the tavern player with its name and
            // position. currentQuest stays null because the first quest is not done.
            play.Do("click Panel-Menu/Button-Continue", "wait 1");
            Assert.Equal(new[] { 0 }, game.players.Keys);
            Assert.Equal(6, game.tavernPlayers.Single().position);
            Assert.Equal(second.name, game.tavernPlayers[0].name);
            Assert.Null(game.currentQuest);
        }
    }

    [Fact]
    public void TheMasterMenuFollowsThePlaceAndADeadPartyOnlyReachesTheSystem()
    {
        using (var play = new Play())
        {
            play.NewGame(0);
            play.Seat(0);
            play.Seat(1);
            GameManager game = GameManager.Instance;
            play.Do("key M");
            Assert.NotNull(Game.Find("Panel-Master"));   // held open while the first quest is pending

            // Once the first quest is done and the place is the fields, M closes and reopens
            // Master, which shows Battle, Map, Camp, Stash and System.
            game.AddQuestCompleted(game.currentCampaign.initialQuest.name);
            game.place = "Place_Fields";
            string screen = play.Do("key M", "key M", "screen");
            Assert.Equal(new[] { "Battle", "Map", "Camp", "Stash", "System" }, MasterButtons(screen));
            // With every player dead, Master offers only System.
            foreach (Character player in game.players.Values)
                player.isDead = true;
            screen = play.Do("key M", "key M", "screen");
            Assert.Equal(new[] { "System" }, MasterButtons(screen));
        }
    }

    /// <summary>
    /// Trims each Master button line, then cuts the prefix and closing bracket, so "
    /// [Panel-Master/Button-Map]" becomes "Map". The result keeps screen order.
    /// </summary>
    static string[] MasterButtons(string screen)
    {
        return screen.Split('\n').Where(l => l.Contains("[Panel-Master/Button-")).Select(l => l.Trim().Substring("[Panel-Master/Button-".Length).TrimEnd(']')).ToArray();
    }
}
