/*
 * Drives a whole game, headless, through Play's command lines, and checks the quest system from
 * the table's side. NewGame and InTown build a starting party, and they write GameManager's
 * singleton fields directly wherever playing the steps would only be slow. Quest, CreateQuest,
 * TravelTo, Settle, Battle and Deliver chain by leaving one panel open for the next helper.
 * TravelTo expects Panel-Quest, Deliver expects the delivery place, and Battle expects
 * Panel-Battle. The static battles count is shared between Settle and the asserts that follow a
 * TravelTo, so these facts rely on the assembly running tests one at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every fact opens its own Play in a using block, and disposing it quits the game and deletes that
/// run's prefs file, so saves never leak from one fact into the next.
/// </summary>
public class QuestTests
{
    // A new game in slot 0 with two players at the table; the initial quest still to do
    static Play NewGame()
    {
        // Play's constructor points the game at a fresh prefs file and fixes Random's seed at 7
        // before booting, so a new game always starts from empty saves.
        var play = new Play();
        play.NewGame();
        // Seat answers the new player's Yes alert and then waits five seconds for the player's
        // chat line, so the second seat begins only after the first player is fully added.
        play.Seat(0);
        play.Seat(1);
        return play;
    }

    // Past the initial quest, in town, with a party strong enough for every battle
    static Play InTown()
    {
        Play play = NewGame();
        // Marking the initial quest done directly skips its whole chat and rat battle, which
        // InitialQuestChats plays out by hand instead.
        GameManager.Instance.AddQuestCompleted("Quest_Initial");
        GameManager.Instance.place = "Place_Town";
        foreach (Character player in GameManager.Instance.players.Values)
        {
            // Level 15 with 14 skill points is what makes every battle below winnable just by
            // tapping the first monster.
            player.level = 15;
            player.skillPoints = 14;
            // Both the displayed target and the current value are set to the maximum, so no refill
            // is still animating when the first battle starts.
            player.hpTarget = player.hp = player.maxHP;
            player.mpTarget = player.mp = player.maxMP;
        }
        // The master's menu opens by itself while the initial quest is pending, so this single M
        // press closes it instead of opening it.
        play.Do("key M", "wait 1");   // the master's menu, open for the initial quest, closes
        return play;
    }

    // The master menu's quest button, once the master is free (his menu opened first)
    static void Quest(Play play)
    {
        // A tenth of a second lets one frame run, so isAvailable reflects the state the previous
        // command left behind.
        play.Do("wait 0.1");
        // This waits at most ten seconds for the master to be free; if he never is, Master still
        // presses M up to twenty times and then taps the button regardless.
        for (int i = 0; i < 10 && !MasterManager.Instance.isAvailable; i++) play.Do("wait 1");
        play.Master("Quest");
    }

    // Panel-QuestCreate on the quest type of that name, then its Create
    static void CreateQuest(Play play, string type)
    {
        Quest(play);
        // The comparison uses the localized type name, because the label shows text and not a key.
        // At most eight taps are made, one more than the seven types, so a type that never shows
        // leaves whichever type is current to be created.
        for (int i = 0; i < 8 && Label("Panel-QuestCreate/typeLabel") != Language.Get("Quest_Name_" + type, "DynamicDescriptions"); i++)
            play.Do("click Panel-QuestCreate/Button-TypeNext");
        play.Do("click Panel-QuestCreate/Button-Create", "wait 1");
    }

    static string Label(string path)
    {
        // Null means the object is not on screen at all, which callers use to tell a closed panel
        // from an empty label.
        GameObject label = Game.Find(path);
        return label == null ? null : label.GetComponent<UILabel>().text;
    }

    // The chat balloons on screen: "Master: text", "Monster: text", "Player 1: text" or "<NPC panel> <sprite>: text"
    static string[] Balloons()
    {
        // The speaker is chosen in order: a playerIndex of 0 or more names the player, a zero
        // target means the master, and anything else is a monster. NPC balloons give their prefab
        // name without "(Clone)" and their sprite, and plain balloons always come before NPC ones.
        // Hidden balloons are left out, so a chat that has moved on leaves no trace.
        return Object.FindObjectsOfType<ChatBaloon>().Where(b => b.gameObject.activeInHierarchy)
            .Select(b => (b.playerIndex >= 0 ? "Player " + b.playerIndex : b.target.Equals(Vector3.zero) ? "Master" : "Monster") + ": " + b.textLabel.text)
            .Concat(Object.FindObjectsOfType<ChatBaloonNPC>().Where(b => b.gameObject.activeInHierarchy)
                .Select(b => b.name.Replace("(Clone)", "") + " " + b.sprite.spriteName + ": " + b.textLabel.text)).ToArray();
    }

    // Taps the chat's next button until the chat is over
    static void Chat(Play play)
    {
        // Each tap shows the next balloon, and the panel disappears after the last one. The cap of
        // twenty taps stops a chat that never ends from hanging the run.
        for (int i = 0; i < 20 && Game.Find("Panel-GoToNextChat") != null; i++) play.Do("click Panel-GoToNextChat/Button-Next");
        play.Do("wait 1");
    }

    // Taps the first living monster whenever a player has to act, until the battle is over
    static void Fight(Play play)
    {
        for (int i = 0; i < 200 && MasterManager.Instance.battleMode; i++)
        {
            // This takes the key of the first living monster, or -1 once all of them are dead,
            // which can happen for a moment before battleMode turns off.
            int target = GameManager.Instance.monsters.Where(m => !m.Value.isDead).Select(m => m.Key).DefaultIfEmpty(-1).First();
            // Tapping only while Panel-PlayerBattle is shown means a player's turn is being asked
            // for. Otherwise one second passes, so the monsters' turns and the animations play out
            // between the party's taps.
            play.Do(Game.Find("Panel-PlayerBattle") != null && target >= 0 ? "click Panel-Scene/MonsterSlot" + target : "wait 1");
        }
    }

    // Runs from the battle, player after player, until it is over
    static void RunAway(Play play)
    {
        // Every player in turn taps Run, because the battle goes on until the whole party has left
        // it.
        for (int i = 0; i < 200 && MasterManager.Instance.battleMode; i++)
            play.Do(Game.Find("Panel-PlayerBattle") != null ? "click Panel-PlayerBattle/Button-Run" : "wait 1");
        // Leaving the battle raises an alert, which is answered with Ok after one second.
        play.Do("wait 1");
        play.Answer("Ok");
    }

    // Panel-Battle with these of the place's monsters (by their row), fought to the victory, which is closed
    static void Battle(Play play, params int[] rows)
    {
        // Tapping the same row again adds another of that monster, so Battle(play, 0, 0, 1) sets
        // up two of row 0 and one of row 1.
        foreach (int row in rows) play.Do("click Panel-Battle/nest/ListItem(Clone)#" + row);
        play.Do("click Panel-Battle/Button-Fight", "wait 2");
        Fight(play);
        // The victory panel needs two seconds before its close button takes effect, and closing it
        // returns control to the quest.
        play.Do("wait 2", "click Panel-Victory/Button-Close", "wait 1");
    }

    // From Panel-Quest's travel button: picks the place on the map and travels there
    static void TravelTo(Play play, string placeName)
    {
        // The place name is the node name under the map's scroll nest, for example Forest, and not
        // the Place_ key.
        play.Do("click Panel-Quest/Button-Travel", "click Panel-Map/Panel-MapScroll/Scrollable/Nest/" + placeName + "/icon", "click Panel-Map/Button-Travel");
        Settle(play);
    }

    /// <summary>
    /// This count is reset at the start of each Settle, so after a TravelTo it holds only the
    /// battles fought on that journey.
    /// </summary>
    static int battles;   // fought during the last Settle

    // Plays on (alerts answered, battles fought and counted, their victory closed) until nothing happens for three seconds
    static void Settle(Play play)
    {
        battles = 0;
        // A pass counts as idle unless it answered an alert, fought, closed a victory or saw the
        // map still open. The loop stops after three idle passes in a row or after 100 passes. For
        // example, an alert in pass 1 sets idle to 0, and quiet passes 2, 3 and 4 raise it to 1, 2
        // and 3, which stops the loop after four seconds of waiting.
        for (int i = 0, idle = 0; i < 100 && idle < 3; i++)
        {
            idle++;
            if (AlertWindow.alertCount > 0) { play.Answer("Ok"); idle = 0; }
            if (MasterManager.Instance.battleMode) { Fight(play); idle = 0; battles++; }
            if (Game.Find("Panel-Victory") != null) { play.Do("wait 2", "click Panel-Victory/Button-Close"); idle = 0; }
            // An open map means the journey is still moving, so the loop keeps playing even though
            // nothing needs answering.
            if (Game.Find("Panel-Map") != null) idle = 0;
            play.Do("wait 1");
        }
    }

    // At the delivery place: the quest button delivers, QuestDone shows; returns its labels, then closes it
    static string Deliver(Play play)
    {
        // Pressing Quest at the delivery place starts the end chat, and QuestDone appears only
        // after that chat and three more seconds.
        Quest(play);
        Chat(play);
        play.Do("wait 3");
        // string.Join writes a label that is absent or null as an empty piece. A prize without an
        // item therefore ends in " | ", which the Travel chain's assert expects.
        string done = string.Join(" | ", new[] { "experience", "gold", "itemName" }.Select(l => Label("Panel-QuestDone/" + l)));
        play.Do("click Panel-QuestDone/Button-Close", "wait 1");
        return done;
    }

    static void SaveAndContinue(Play play)
    {
        play.Master("System");
        // Save-and-exit writes the slot before Restart. Restart boots again on the same prefs
        // file, because the environment variable set by Play is unchanged.
        play.Do("click Panel-System/Button-SaveAndExit", "wait 1");
        play.Restart(splash: false);
        // Continue loads the slot that was just saved, so the asserts that follow compare a state
        // rebuilt from prefs rather than the one kept in memory.
        play.Do("click Panel-Menu/Button-Continue", "wait 2");
    }

    // The music playing (MediaLibrary keeps it private)
    static string Music()
    {
        // The private music field is read through reflection on the MediaLibrary singleton, and a
        // null means no music is playing, which gives "".
        var music = (GameObject)typeof(MediaLibrary).GetField("music", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MediaLibrary.Instance);
        return music == null ? "" : music.name;
    }

    static string Saved(string key)
    {
        // Every saved key is prefixed with the current slot's key, so "Quest" reads the quest
        // saved for the slot in play.
        return Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + key);
    }

    [Fact]
    public void InitialQuestChatsTeleportsFightsAndUnlocksTheMasterMenu()
    {
        using (var play = NewGame())
        {
            GameManager game = GameManager.Instance;
            Assert.True(game.isInitialQuestNotCompleted());
            // The map button stays out of the master's menu until the initial quest is done, which
            // the final assert checks again after delivery.
            Assert.Null(Game.Find("Panel-Master/Button-Map"));

            // Its chat, balloon by balloon from Campaign1's lines (AA the speaker, AB the balloon, AS the teleport)
            play.Do("click Panel-Master/Button-Quest");
            // The master's menu is already open here because the initial quest is pending, so its
            // Quest button can be tapped without pressing M.
            Assert.Equal("Quest_Initial", game.currentQuest.name);
            Assert.Equal(new[] { "Master: Welcome to the table, adventurers! Your story begins in a quiet town..." }, Balloons());
            Assert.NotNull(Game.Find("Panel-GoToNextChat/Button-Next"));
            play.Do("click Panel-GoToNextChat/Button-Next");
            Assert.Equal(new[] { "ChatBaloonNPCLeft npc_innkeeper: Help! Rats are eating all the cheese of my tavern!" }, Balloons());
            // The innkeeper's balloon moves the party to Place_Room, and the next tap moves it
            // back to town, so teleports happen per balloon and not at the end of the chat.
            Assert.Equal("Place_Room", game.place);
            play.Do("click Panel-GoToNextChat/Button-Next");
            Assert.Equal("Place_Town", game.place);
            // The pattern accepts either player, because the line may come from player 0 or player
            // 1.
            Assert.Matches("^Player [01]: Leave it to us!$", Balloons().Single());

            // Then its battle: the two rats
            play.Do("click Panel-GoToNextChat/Button-Next", "wait 1");
            // Once the chat ends, its balloons are gone and an alert has to be answered with Ok
            // before the rats appear.
            Assert.Empty(Balloons());
            play.Answer("Ok");
            play.Do("wait 2");
            Assert.Equal(new[] { "MonsterRat", "MonsterRat" }, game.monsters.Values.Select(m => m.name));
            Fight(play);
            play.Do("wait 2", "click Panel-Victory/Button-Close", "wait 1");
            // Winning the battle moves the quest to Delivered, but it is completed only when the
            // master is asked again.
            Assert.Equal(QuestState.Delivered, game.currentQuest.questState);

            // Delivering: the end chat, then QuestDone with the prize
            Quest(play);
            Assert.Equal(new[] { "ChatBaloonNPCRight npc_innkeeper: Thank you, heroes! The town is in your debt." }, Balloons());
            Chat(play);
            play.Do("wait 2");
            Assert.Equal("The tavern is free of rats. The town welcomes its new heroes.", Label("Panel-QuestDone/questText"));
            Assert.Equal("x1 " + GameLibrary.Instance.GetItem("HealthPotion").itemName, Label("Panel-QuestDone/itemName"));
            play.Do("click Panel-QuestDone/Button-Close", "wait 1");

            Assert.False(game.isInitialQuestNotCompleted());
            Assert.Null(game.currentQuest);
            Assert.Contains("Quest_Initial", game.questsCompleted);
            Assert.Equal(1, Play.InStash("HealthPotion"));
            // The master's menu may already have opened by itself, and pressing M again would
            // close it, so M is pressed only when the menu is absent.
            if (Game.Find("Panel-Master") == null) play.Do("key M");
            Assert.NotNull(Game.Find("Panel-Master/Button-Map"));
            Assert.DoesNotContain("Exception", play.Errors);
        }
    }

    [Fact]
    public void QuestCreateShowsThePlacesQuestTypesAndCreatesOneOfTheChosen()
    {
        using (var play = InTown())
        {
            Quest(play);
            // Travel appears twice, so eight taps go through all seven types and show that the
            // list wraps back to its first type.
            string[] types = { "Travel", "Collect", "Battle", "Slay", "Deliver", "Escort", "Rescue", "Travel" };
            var shown = new System.Collections.Generic.List<string>();
            foreach (string type in types)
            {
                // A star is added when the WithStar marker is shown, and "<>" is added when
                // WhatNext is shown, which happens when that type has more than one target to
                // cycle through.
                shown.Add(Label("Panel-QuestCreate/typeLabel") + " / " + Label("Panel-QuestCreate/descriptionLabel") + " / " + Label("Panel-QuestCreate/whatLabel")
                    + (Game.Find("Panel-QuestCreate/WithStar") != null ? " *" : "") + (Game.Find("Panel-QuestCreate/Button-WhatNext") != null ? " <>" : ""));
                play.Do("click Panel-QuestCreate/Button-TypeNext");
            }
            string Name(string monster) { return GameLibrary.Instance.GetMonster(monster).charName; }
            // The expected line for each type is its localized name and description followed by
            // that type's target text, paired by position with what was shown.
            Assert.Equal(types.Select(t => Language.Get("Quest_Name_" + t, "DynamicDescriptions") + " / " + Language.Get("Quest_Description_" + t, "DynamicDescriptions") + " / ")
                .Zip(new[] { "Forest (Lv. 3)", GameLibrary.Instance.GetItem("RatTail").itemName + " (Lv. 1)", Name("MonsterGoblinChief") + " (Lv. 3) *",
                    Name("MonsterRat") + " (Lv. 1) <>", "Letter (Lv. 2)", "Merchant (Lv. 3)", "Farmer (Lv. 2)", "Forest (Lv. 3)" }, (a, b) => a + b), shown);

            // Back two types (past Travel to Rescue); on Slay, every monster of the fields and the wolf of Quest_Hunt
            play.Do("click Panel-QuestCreate/Button-TypePrevious", "click Panel-QuestCreate/Button-TypePrevious");
            Assert.Equal("Farmer (Lv. 2)", Label("Panel-QuestCreate/whatLabel"));
            // Three more taps back go from Rescue through Escort and Deliver to Slay. Its targets
            // then cycle rat, wolf, rat, so the Slay type has exactly two targets, and stepping
            // back twice returns to the rat.
            play.Do("click Panel-QuestCreate/Button-TypePrevious", "click Panel-QuestCreate/Button-TypePrevious", "click Panel-QuestCreate/Button-TypePrevious",
                "click Panel-QuestCreate/Button-WhatNext");
            Assert.Equal(Name("MonsterWolf") + " (Lv. 2)", Label("Panel-QuestCreate/whatLabel"));
            play.Do("click Panel-QuestCreate/Button-WhatNext");
            Assert.Equal(Name("MonsterRat") + " (Lv. 1)", Label("Panel-QuestCreate/whatLabel"));
            play.Do("click Panel-QuestCreate/Button-WhatPrevious", "click Panel-QuestCreate/Button-WhatPrevious");
            Assert.Equal(Name("MonsterRat") + " (Lv. 1)", Label("Panel-QuestCreate/whatLabel"));

            // Rats: only the quest on any monster of the fields, for the rat
            play.Do("click Panel-QuestCreate/Button-Create", "wait 1");
            // Creating a quest closes Panel-QuestCreate and opens Panel-Quest. The quest starts
            // with the chosen target and is written to the slot's prefs at once.
            Quest quest = GameManager.Instance.currentQuest;
            Assert.Equal("Quest_Slay", quest.name);
            Assert.Equal("MonsterRat", quest.monster.name);
            Assert.Equal(QuestState.Started, quest.questState);
            Assert.Null(Game.Find("Panel-QuestCreate"));
            Assert.Equal("Pest Control", Label("Panel-Quest/titleLabel"));
            Assert.Equal("Travel to [00CC00]Fields[000000].", Label("Panel-Quest/dynamicDescriptionLabel"));
            Assert.Equal("Quest_Slay", Saved("Quest"));
            Assert.Equal("MonsterRat", Saved("QuestMonster"));
        }
    }

    [Fact]
    public void TheBattleTypeStepsThroughThePlacesBattles()
    {
        using (var play = InTown())
        {
            Quest ambush = GameManager.Instance.currentCampaign.quests.Find(q => q.name == "Quest_Ambush");
            // Only the campaign data held in memory is changed. Moving Ambush to town with no
            // prerequisites gives the town's Battle type a second target, the wolf.
            ambush.originPlaceName = "Place_Town";   // a second battle in town, against a wolf
            ambush.preRequisites.Clear();
            ambush.battle = new System.Collections.Generic.List<Character> { GameLibrary.Instance.GetMonster("MonsterWolf") };
            Quest(play);
            for (int i = 0; i < 8 && Label("Panel-QuestCreate/typeLabel") != Language.Get("Quest_Name_Battle", "DynamicDescriptions"); i++)
                play.Do("click Panel-QuestCreate/Button-TypeNext");
            // The added wolf battle is listed before the goblin chief's, and WhatNext steps to the
            // goblin chief.
            Assert.Equal(GameLibrary.Instance.GetMonster("MonsterWolf").charName + " (Lv. 2)", Label("Panel-QuestCreate/whatLabel"));
            play.Do("click Panel-QuestCreate/Button-WhatNext");
            Assert.Equal(GameLibrary.Instance.GetMonster("MonsterGoblinChief").charName + " (Lv. 3)", Label("Panel-QuestCreate/whatLabel"));
            play.Do("click Panel-QuestCreate/Button-Create", "wait 1");
            // The goblin chief's target belongs to Quest_End, so creating it must pick the quest
            // behind the target shown, not the first battle in the list.
            Assert.Equal("Quest_End", GameManager.Instance.currentQuest.name);   // the battle shown is the one made
        }
    }

    [Fact]
    public void PrerequisitesHideAQuestUntilCompleted()
    {
        using (var play = InTown())
        {
            // The forest's only quest (Ambush) needs Scout: no quest button, and the panel closes on nothing to offer
            GameManager.Instance.place = "Place_Forest";
            // The master's menu may already be open, so it is closed first and then opened fresh,
            // which makes it show the forest's buttons.
            if (Game.Find("Panel-Master") != null) play.Do("key M");
            play.Do("key M");
            Assert.NotNull(Game.Find("Panel-Master/Button-Map"));
            Assert.Null(Game.Find("Panel-Master/Button-Quest"));
            play.Do("key M");
            // The panel is forced open. After one frame it closes itself, because the forest has
            // nothing to offer.
            ScreenHelper.Instance.GetScreen("Panel-QuestCreate").SetActiveRecursively(true);
            play.Do("wait 0.1");
            Assert.Null(Game.Find("Panel-QuestCreate"));

            GameManager.Instance.AddQuestCompleted("Quest_Scout");
            Quest(play);
            Assert.Equal(Language.Get("Quest_Name_Battle", "DynamicDescriptions"), Label("Panel-QuestCreate/typeLabel"));
            // With Scout done, Battle is the only type offered, so no button for stepping through
            // types is shown.
            Assert.Null(Game.Find("Panel-QuestCreate/Button-TypeNext"));
            play.Do("click Panel-QuestCreate/Button-Create", "wait 1");
            Assert.Equal("Quest_Ambush", GameManager.Instance.currentQuest.name);
        }
    }

    [Fact]
    public void TravelQuestStartsItsFollowUpBattleWhichCanBeRestartedAndQuestDoneSumsTheChain()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Travel");
            Assert.Equal("Quest_Scout", game.currentQuest.name);
            // Reaching the forest delivers Scout at once, through Settle, without a battle being
            // needed.
            TravelTo(play, "Forest");
            Assert.Equal(QuestState.Delivered, game.currentQuest.questState);

            // The follow-up starts by itself, its goblin chief talking, then its preset battle
            Quest(play);
            Assert.Equal("Quest_Ambush", game.currentQuest.name);
            Assert.Contains("Quest_Scout", game.questsCompleted);
            Assert.Equal(new[] { "Monster: Humans in our forest! Get them!" }, Balloons());
            Chat(play);
            play.Do("wait 1");
            play.Answer("Ok");
            play.Do("wait 2");
            Assert.Equal(new[] { "MonsterGoblinChief", "MonsterGoblin" }, game.monsters.Values.Select(m => m.name));

            // Running away fails it: only a close button, which keeps the follow-up to restart
            RunAway(play);
            // Running away sets the quest to Failed and saves that state as the string "Failed".
            Assert.Equal(QuestState.Failed, game.currentQuest.questState);
            Assert.Equal("Failed", Saved("QuestState"));
            Quest(play);
            Chat(play);
            Assert.Equal("The quest failed.", Label("Panel-Quest/dynamicDescriptionLabel"));
            Assert.Equal("Close", Label("Panel-Quest/Button-Complete/Label"));
            // A failed quest's panel has only the close button, and pressing it moves the quest to
            // Restart instead of dropping it.
            Assert.Equal(new[] { "Button-Complete" }, Game.Find("Panel-Quest").GetComponentsInChildren<GUIButton>().Select(b => b.name));
            play.Do("click Panel-Quest/Button-Complete");
            Assert.Equal(QuestState.Restart, game.currentQuest.questState);
            Assert.Equal("Restart", Saved("QuestState"));
            Quest(play);
            // Restart begins the follow-up again from its chat, then its alert and its preset
            // battle.
            play.Do("click Panel-Quest/Button-Restart", "wait 1");
            Assert.Equal(QuestState.Started, game.currentQuest.questState);
            Chat(play);
            play.Do("wait 1");
            play.Answer("Ok");
            play.Do("wait 2");
            Fight(play);
            play.Do("wait 2", "click Panel-Victory/Button-Close", "wait 1");

            // QuestDone: the chain's experience and gold summed (Scout's and Ambush's)
            int exp = game.currentQuest.experienceGained, gold = game.currentQuest.goldGained;
            // The expected sum is double Ambush's amounts, which holds only while Scout gives the
            // same experience and gold. If Ambush gave 30 experience and 10 gold, the labels would
            // read "60 …", "& 20" and an empty item.
            Assert.Equal(2 * exp + " " + Language.Get("Victory_XpForParty", "Interface") + " | & " + 2 * gold + " | ", Deliver(play));
            Assert.Contains("Quest_Ambush", game.questsCompleted);
            Assert.Null(game.currentQuest);
        }
    }

    [Fact]
    public void SlayQuestCountsKillsOfItsMonsterAtItsPlaceUpToHowManyAndSurvivesSaveAndContinue()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Slay");
            TravelTo(play, "Fields");
            Quest(play);
            Chat(play);
            string rat = GameLibrary.Instance.GetMonster("MonsterRat").charName;
            // A new Slay quest asks for three rats, and the count in the text goes down as rats
            // are killed.
            Assert.Equal("Slay [00CC00]3[000000] more [00CC00]" + rat + "[000000].", Label("Panel-Quest/dynamicDescriptionLabel"));

            // Two rats and a wolf: the rats count
            play.Do("click Panel-Quest/Button-Battle");
            // Rows 0, 0 and 1 set up two rats and a wolf. Only the rats are the quest's monster,
            // so the count becomes 2.
            Battle(play, 0, 0, 1);
            Assert.Equal(2, game.currentQuest.currentHowMany);
            Assert.Equal(QuestState.Started, game.currentQuest.questState);
            Quest(play);
            Chat(play);
            Assert.Equal("Slay [00CC00]1[000000] more [00CC00]" + rat + "[000000].", Label("Panel-Quest/dynamicDescriptionLabel"));

            // Two more rats: three at most, and done
            play.Do("click Panel-Quest/Button-Battle");
            // Two more rats would make 4, but the count is capped at 3, the quest's how-many, and
            // reaching it completes the quest.
            Battle(play, 0, 0);
            Assert.Equal(3, game.currentQuest.currentHowMany);
            Assert.Equal(QuestState.Completed, game.currentQuest.questState);
            Assert.Equal("3", Saved("QuestCurrHowMany"));

            SaveAndContinue(play);
            Quest quest = GameManager.Instance.currentQuest;
            // After save and continue, the quest's name, state, count and monster all come back
            // from the slot's prefs.
            Assert.Equal("Quest_Slay " + QuestState.Completed + " 3 MonsterRat", quest.name + " " + quest.questState + " " + quest.currentHowMany + " " + quest.monster.name);
            Quest(play);
            Chat(play);
            Assert.Equal("Done! Go back to [00CC00]Town[000000].", Label("Panel-Quest/dynamicDescriptionLabel"));
            TravelTo(play, "Town");
            // Only the experience at the start of the QuestDone text is checked, because the rest
            // depends on the prize.
            Assert.StartsWith(quest.experienceGained + " ", Deliver(play));
            Assert.Contains("Quest_Slay", GameManager.Instance.questsCompleted);
        }
    }

    [Fact]
    public void CollectQuestCountsItsDropsInTheStashAndDeliveringTakesThem()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Collect");
            TravelTo(play, "Fields");
            // Rat tails drop at random, so up to six battles of three rats are fought until the
            // quest stops being Started.
            for (int i = 0; i < 6 && game.currentQuest.questState == QuestState.Started; i++)
            {
                Quest(play);
                Chat(play);
                play.Do("click Panel-Quest/Button-Battle");
                Battle(play, 0, 0, 0);
                // The count follows the tails in the stash and is capped at 2. For example, 3
                // tails held still show 2.
                Assert.Equal(Mathf.Min(Play.InStash("RatTail"), 2), game.currentQuest.currentHowMany);
            }
            Assert.Equal(QuestState.Completed, game.currentQuest.questState);
            int tails = Play.InStash("RatTail");

            Quest(play);
            Chat(play);
            TravelTo(play, "Town");
            Deliver(play);
            // Delivering takes exactly the two tails the quest asked for and leaves any extra
            // tails in the stash.
            Assert.Equal(tails - 2, Play.InStash("RatTail"));
            Assert.Contains("Quest_Collect", game.questsCompleted);
        }
    }

    [Fact]
    public void EscortQuestFightsOnTheWayThereAndIsDeliveredBackWithAnEquipmentPrize()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Escort");
            Chat(play);
            // Creating an Escort marks its destination as visited, which is what lets the forest
            // be picked on the map.
            Assert.True(game.IsPlaceVisited("Place_Forest"));   // the quest's place shows on the map

            // Town to the forest through the fields: attacked in the fields, where the journey stops
            TravelTo(play, "Forest");
            // The journey from town to the forest passes the fields, and the fight there stops it:
            // one battle, with the party still in Place_Fields.
            Assert.Equal("Place_Fields " + QuestState.Started + " 1", game.place + " " + game.currentQuest.questState + " " + battles);
            Quest(play);
            Chat(play);
            // The second leg from the fields reaches the forest after one more battle, and
            // arriving completes the escort.
            TravelTo(play, "Forest");
            Assert.Equal("Place_Forest " + QuestState.Completed + " 1", game.place + " " + game.currentQuest.questState + " " + battles);

            Quest(play);
            Chat(play);
            TravelTo(play, "Town");
            // Keys are captured before delivery, so the prize is the only kind of item that is new
            // in the stash afterwards.
            var before = game.itemStash.Keys.ToList();
            string done = Deliver(play);
            Item prize = game.itemStash.Keys.Single(i => !before.Contains(i));
            Assert.Equal(ItemType.Equipment, prize.itemType);
            Assert.EndsWith(" | x1 " + prize.itemName, done);
            Assert.Contains("Quest_Escort", game.questsCompleted);
        }
    }

    [Fact]
    public void DeliverQuestFightsAtItsPlaceAndGivesAUsablePrize()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Deliver");
            // A Deliver quest's single battle happens at the fields on arrival, and winning it
            // completes the quest.
            TravelTo(play, "Fields");
            Assert.Equal(1, battles);
            Assert.Equal(QuestState.Completed, game.currentQuest.questState);

            var before = game.itemStash.Keys.ToList();
            Deliver(play);
            Assert.Equal(ItemType.Usable, game.itemStash.Keys.Single(i => !before.Contains(i)).itemType);
            Assert.Contains("Quest_Deliver", game.questsCompleted);
        }
    }

    [Fact]
    public void RescueQuestFightsEachMonsterOfItsPlaceInTurn()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Rescue");
            // Travel is started by hand rather than through TravelTo, so this loop can record each
            // battle's monsters before fighting them.
            play.Do("click Panel-Quest/Button-Travel", "click Panel-Map/Panel-MapScroll/Scrollable/Nest/Fields/icon", "click Panel-Map/Button-Travel");
            var fought = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 60 && game.currentQuest.questState == QuestState.Started; i++)
            {
                if (AlertWindow.alertCount > 0) play.Answer("Ok");
                if (MasterManager.Instance.battleMode)
                {
                    // Distinct collapses repeats, so a battle with several rats is recorded as one
                    // "MonsterRat" entry.
                    fought.Add(string.Join(",", game.monsters.Values.Select(m => m.name).Distinct()));
                    Fight(play);
                }
                if (Game.Find("Panel-Victory") != null) play.Do("wait 2", "click Panel-Victory/Button-Close");
                play.Do("wait 1");
            }
            // The fields' two monster kinds are fought one after the other, in two separate
            // battles.
            Assert.Equal(new[] { "MonsterRat", "MonsterWolf" }, fought);
            Assert.Equal(QuestState.Delivered, game.currentQuest.questState);

            var before = game.itemStash.Keys.ToList();
            Deliver(play);
            Assert.Equal(ItemType.Usable, game.itemStash.Keys.Single(i => !before.Contains(i)).itemType);
            Assert.Contains("Quest_Rescue", game.questsCompleted);
        }
    }

    [Fact]
    public void AbandonAsksFirstAndForgetsTheChainAlsoAfterSaveAndContinue()
    {
        using (var play = InTown())
        {
            // Scout done, its follow-up Ambush failed in the forest, waiting to be restarted
            GameManager game = GameManager.Instance;
            // Completing Scout directly makes Ambush the forest's only quest, which Create then
            // starts.
            game.AddQuestCompleted("Quest_Scout");
            game.place = "Place_Forest";
            Quest(play);
            play.Do("click Panel-QuestCreate/Button-Create", "wait 1");
            Chat(play);
            play.Do("wait 1");
            play.Answer("Ok");
            play.Do("wait 2");
            RunAway(play);
            Quest(play);
            Chat(play);
            // Closing the failed quest leaves it in Restart, the state that save and continue must
            // keep.
            play.Do("click Panel-Quest/Button-Complete");

            SaveAndContinue(play);
            game = GameManager.Instance;
            Assert.Equal(QuestState.Restart, game.currentQuest.questState);
            Quest(play);
            // A quest waiting in Restart offers three buttons in this order: close, abandon and
            // restart.
            Assert.Equal(new[] { "Button-Close", "Button-Abandon", "Button-Restart" }, Game.Find("Panel-Quest").GetComponentsInChildren<GUIButton>().Select(b => b.name));
            play.Do("click Panel-Quest/Button-Abandon");
            // Answering No to the abandon alert keeps the quest exactly as it was.
            play.Answer("No");
            Assert.Equal("Quest_Ambush", game.currentQuest.name);
            Quest(play);
            play.Do("click Panel-Quest/Button-Abandon");
            play.Answer("Yes");
            Assert.Null(game.currentQuest);
            // Abandoning also takes Scout out of the completed list, in memory and in the saved
            // list, so the whole chain can be played again.
            Assert.DoesNotContain("Quest_Scout", game.questsCompleted);
            Assert.Equal("", Saved("Quest"));
            Assert.DoesNotContain("Quest_Scout", Saved("QuestsCompleted"));
        }
    }

    [Fact]
    public void FailedQuestChatTeleportsAndClosingItDropsTheQuest()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            CreateQuest(play, "Battle");
            Assert.Equal(new[] { "ChatBaloonNPCLeft npc_mayor: The goblins raid our roads every night. Find their lair and stop them!" }, Balloons());
            Chat(play);
            // The lair has no node on the map, so the travel button moves the party straight to
            // Place_Lair.
            play.Do("click Panel-Quest/Button-Travel");   // the lair is off the map: straight there
            Assert.Equal("Place_Lair", game.place);
            Quest(play);
            play.Answer("Ok");
            play.Do("wait 2");
            RunAway(play);
            Assert.Equal(QuestState.Failed, game.currentQuest.questState);

            // Its failed chat: a player's line, after which the party is back in town
            Quest(play);
            // The failed chat is a single player line, and tapping past it moves the party back to
            // town.
            Assert.Matches("^Player [01]: Run back to town!$", Balloons().Single());
            play.Do("click Panel-GoToNextChat/Button-Next", "wait 1");
            Assert.Equal("Place_Town", game.place);
            play.Do("click Panel-Quest/Button-Complete", "wait 1");
            Assert.Null(game.currentQuest);
            // Closing a failed quest drops it without marking it completed, and it clears the
            // slot's saved quest.
            Assert.DoesNotContain("Quest_End", game.questsCompleted);
            Assert.Equal("", Saved("Quest"));
        }
    }

    [Fact]
    public void EndQuestPlaysItsCinematicsThenCompletesTheCampaignWithGamePlus()
    {
        using (var play = InTown())
        {
            GameManager game = GameManager.Instance;
            // The duration is set before the battle so that the days shown and reported can be
            // compared with a known value.
            game.campaignDuration = 40;
            CreateQuest(play, "Battle");
            Chat(play);
            play.Do("click Panel-Quest/Button-Travel");
            Quest(play);
            play.Answer("Ok");
            play.Do("wait 2");
            Fight(play);
            play.Do("wait 2", "click Panel-Victory/Button-Close", "wait 1");

            // Delivered: its end chat, then the cinematics to the boss music, then QuestDone
            Quest(play);
            Assert.Equal(new[] { "Master: And so the heroes saved the land. The end!" }, Balloons());
            play.Do("click Panel-GoToNextChat/Button-Next");
            // The end chat's last tap starts the cinematics with the boss music, and QuestDone
            // stays hidden until they finish about three seconds later.
            Assert.NotNull(Game.Find("Panel-Cinematics/Cinematics_End(Clone)"));
            Assert.Equal("music_boss", Music());
            Assert.Null(Game.Find("Panel-QuestDone"));
            play.Do("wait 3");
            Assert.Null(Game.Find("Panel-Cinematics"));
            Assert.NotNull(Game.Find("Panel-QuestDone"));
            play.Do("wait 3", "click Panel-QuestDone/Button-Close", "wait 1");

            // CampaignComplete: the days taken, the place's music again, the campaign reported
            int days = game.campaignDuration;
            Assert.Equal(days + " days", Label("Panel-CampaignComplete/congratulationsLabel"));
            Assert.Equal("music_closed-places", Music());
            // The days are reported as a long score under the campaign's leaderboard key, along
            // with the campaign's achievement.
            Assert.Contains(new System.Collections.Generic.KeyValuePair<string, long>("knightspp.leaderboard.campaign1", days), GameCenterBinding.reportedScores);
            Assert.Contains(GameCenterBinding.reportedAchievements, a => a.Key == "knightspp.achievement.campaign1");
            play.Do("wait 2", "click Panel-CampaignComplete/Button-Close", "wait 1");

            // The credits lead back to the title menu; game plus is offered for the slot
            Assert.Equal("1", Crypt.Instance.getPlayerPrefs("0gamePlusAvailable"));
            play.Do("click Panel-Menu/Button-LoadGame");
            // Game plus is offered only for slot 0, the slot whose campaign was completed.
            Assert.NotNull(Game.Find("Panel-LoadGame/Button-GamePlus-0"));
            Assert.Null(Game.Find("Panel-LoadGame/Button-GamePlus-1"));
        }
    }

    [Fact]
    public void RandomChatsOfTheCodeComeFromTheChatSheetOneBalloonAtATime()
    {
        using (var play = InTown())
        {
            // Resting when nobody needs it, the master says so; a level-up line meanwhile waits its turn
            play.Do("key M", "click Panel-Master/Button-Inn", "click Panel-Rest/Button-Rest");
            Assert.Equal(new[] { "Master: Nobody here needed to rest." }, Balloons());
            // A level-up line queued while another balloon is showing waits until that balloon is
            // gone, so only one balloon shows at a time.
            ChatManager.Instance.RandomChat(ChatCategory.LevelUp, 1f, 1);
            play.Do("wait 1");
            Assert.Equal(new[] { "Master: Nobody here needed to rest." }, Balloons());
            play.Do("wait 1");
            Assert.Equal(new[] { "Player 1: Level up! I feel stronger." }, Balloons());
            // Random chats show no next button, and their balloons go away by themselves after a
            // few seconds.
            Assert.Null(Game.Find("Panel-GoToNextChat"));
            play.Do("wait 3");
            Assert.Empty(Balloons());
        }
    }
}
