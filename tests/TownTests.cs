/*
 * Drives the town's services end to end through the Play host. Each test builds a party with Town,
 * or a bare main menu with new Play. It then clicks panels by path with Do, answers alerts with
 * Answer, and checks both the text dump from Screen and the GameManager singleton. Gold, the
 * blacksmith's level and experience, the stash, the goodies and the table and tavern rosters all
 * live on that singleton, so each test sets the fields it relies on (gold, extraLucky, levels,
 * indexes) before it clicks. Prices are read as the "&[000000]" amount the screen renders, and
 * several tests end by asserting that play.Errors is empty.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The town's services through the host: the blacksmith, the enchanter, the room shop, the tavern and the strange guy.
public class TownTests
{
    /// <summary>A new game in the town: a warrior (chair 0) and a cleric (chair 1), more players up to chair 4, 1000 gold, the master's menu open.</summary>
    static Play Town(int players = 2)
    {
        // Enumerable.Range gives the chair numbers 0 to players-1, so Town(3) seats chairs 0, 1
        // and 2 in the town place.
        Play play = Play.Party("Place_Town", Enumerable.Range(0, players).ToArray());
        // Set after the party is made, so every test starts from the same 1000 that the price
        // checks below subtract from.
        Game.gold = 1000;
        // With the master's menu already open, tests can click Panel-Master buttons without
        // opening it first.
        play.Do("key M");
        return play;
    }

    /// <summary>
    /// Reads GameManager.Instance again on every access, so it never holds on to an earlier
    /// instance.
    /// </summary>
    static GameManager Game { get { return GameManager.Instance; } }

    /// <summary>A text as the language files give it (or its MISSING LANG stand-in).</summary>
    static string T(string key, string sheet = "Interface") { return Language.Get(key, sheet); }

    /// <summary>Whether a chat balloon on the screen says a line of that category.</summary>
    static bool Says(string screen, ChatCategory category)
    {
        // The screen dump renders a label as "textLabel: " followed by its text, so this is true
        // when the text of any chat in the category shows on some label; a category with no chats
        // gives false.
        return ChatManager.Instance.chatMap[category].Exists(chat => screen.Contains("textLabel: " + chat.Text));
    }

    /// <summary>
    /// List.Find returns null when no goodie has the name, so a misspelled name surfaces as a
    /// NullReferenceException in the test rather than as a failed assertion.
    /// </summary>
    static Goodie Goodie(string name) { return Game.goodies.Find(g => g.name == name); }

    // The blacksmith -------------------------------------------------------------------------------------------

    [Fact]
    public void BlacksmithCraftsTheNextWeaponAndGainsExperience()
    {
        // Walks one full craft for the warrior at blacksmith level 1: the weapon page, a paid and
        // rolled craft, the delivered alert, and then paging through armor and players.
        using var play = Town();
        Game.extraLucky = 20;   // the roll always succeeds
        play.Do("click Panel-Master/Button-Blacksmith");
        string screen = play.Screen();
        // At level 1 the page shows a 50% chance and the next weapon, the Iron Sword, priced at
        // 150.
        Assert.Contains("bsLevelLabel: Lv. 1", screen);
        Assert.Contains("50%", screen);
        Assert.Contains(T("Item_Name_Sword_Iron", "Items"), screen);
        Assert.Contains("&[000000]150", screen);

        play.Do("click Panel-Blacksmith/Button-Craft");
        play.Answer("Yes");
        // The dice panel shows the passing range, which at level 1 is a roll of 10 to 20.
        Assert.Contains("labelChance: 10-20", play.Screen());
        // The roll and the delivery take several seconds of game time; waiting 8 lets both finish
        // before the state is read.
        play.Do("wait 8");

        Character warrior = Game.players[0];
        Assert.Equal(1, warrior.weaponIndex);
        // 1000 - 150 = 850: the price is taken once the craft is confirmed.
        Assert.Equal(850, Game.gold);
        // One level 1 craft leaves the blacksmith 50 experience, the same value that fills the bar
        // checked below.
        Assert.Equal(50, Game.blacksmith.experienceTarget);
        screen = play.Screen();
        Assert.Contains(T("Blacksmith_ItemDelivered"), screen);
        Assert.Contains("itemName: " + T("Blacksmith_Locked"), screen);   // Sword_Steel needs a level 2 blacksmith
        Assert.True(ScreenHelper.Instance.GetScreen("Panel-Blacksmith").GetComponent<BlacksmithScreen>().bsExperienceBar.sliderValue > 0);
        play.Answer("Ok");

        // Armor keeps the warrior selected and NextPlayer moves to the cleric, whose next armor is
        // the silk robe; PreviousPlayer goes back to the warrior's leather armor.
        play.Do("click Panel-Blacksmith/Button-Armor", "click Panel-Blacksmith/Button-NextPlayer");
        screen = play.Screen();
        Assert.Contains(T("Item_Name_Robe_Silk", "Items"), screen);
        play.Do("click Panel-Blacksmith/Button-PreviousPlayer");
        Assert.Contains(T("Item_Name_Armor_Leather", "Items"), play.Screen());
        play.Do("click Panel-Blacksmith/Button-Close");
        // The panel's name missing from the dump shows that Close removed the screen.
        Assert.DoesNotContain("Panel-Blacksmith", play.Screen());
        Assert.Empty(play.Errors);
    }

    [Fact]
    public void CraftCostFallsWithTheGoodieAndThePlayersDiscounts()
    {
        // Checks that the goodie's 10% and a player's own 20% add up rather than multiply: the
        // cleric pays 150 x (1 - 0.1 - 0.2) = 105, where multiplying would give 108.
        using var play = Town();
        Goodie("Left_Tardis").Activate();                         // 10% off
        Game.players[1].passiveSkill.lessBlacksmithCost = 0.2f;   // and 20% more for the cleric
        // With weaponIndex 1 the warrior's next weapon is the second one, whose base price is 2 x
        // 150 = 300; only the goodie's 10% applies to the warrior, giving 270.
        Game.players[0].weaponIndex = 1;
        Game.extraLucky = 20;
        play.Do("click Panel-Master/Button-Blacksmith");
        Assert.Contains("Button-Craft: " + T("Blacksmith_CraftFor") + " [F0D209]&[000000]270", play.Screen());   // 2 x 150 x 0.9
        play.Do("click Panel-Blacksmith/Button-NextPlayer");
        Assert.Contains("&[000000]105", play.Screen());   // 150 x 0.7

        // The craft is for the player on screen, the cleric after NextPlayer, so gold goes 1000 -
        // 105 = 895.
        play.Do("click Panel-Blacksmith/Button-Craft");
        play.Answer("Yes");
        play.Do("wait 8");
        Assert.Equal(895, Game.gold);
    }

    [Fact]
    public void FailedCraftOffersAnotherTryAndTheThresholdFallsWithTheLevel()
    {
        using var play = Town();
        Game.extraLucky = -20;   // the roll always fails
        play.Do("click Panel-Master/Button-Blacksmith", "click Panel-Blacksmith/Button-Craft");
        play.Answer("Yes");
        play.Do("wait 4");
        // A failed roll opens the failed alert; the weapon stays at index 0 while the 150 is still
        // paid, 1000 - 150 = 850.
        Assert.Contains(T("Blacksmith_Failed_Title"), play.Screen());
        Assert.Equal(0, Game.players[0].weaponIndex);
        Assert.Equal(850, Game.gold);

        play.Answer("Yes");   // another try, paid again
        // Yes charges the price again as soon as it is answered, before the new roll: 850 - 150 =
        // 700.
        Assert.Equal(700, Game.gold);
        play.Do("wait 4");
        // No closes the retry alert and leaves the blacksmith screen open for the next Craft
        // click.
        play.Answer("No");

        Game.blacksmith.level = 16;   // 95%: the threshold stops at 2
        Game.extraLucky = 20;
        play.Do("click Panel-Blacksmith/Button-Craft");
        play.Answer("Yes");
        // The label shows that the lowest passing roll stops at 2 even at 95%.
        Assert.Contains("labelChance: 2-20", play.Screen());
        play.Do("wait 8");
        // This time the roll passes, so the weapon goes from index 0 to 1.
        Assert.Equal(1, Game.players[0].weaponIndex);
    }

    [Fact]
    public void GrindstonesLevelTheBlacksmithUp()
    {
        using var play = Town();
        play.Do("click Panel-Master/Button-Blacksmith", "click Panel-Blacksmith/Button-Improve");
        // With no grindstones in the stash, Improve only shows this alert and changes nothing.
        Assert.Contains(T("Blacksmith_Improve_Title"), play.Screen());
        play.Answer("Ok");   // an alert: nothing to improve

        // Nine grindstones go into the stash, and a single Improve uses all of them.
        for (int i = 0; i < 9; i++)
            Game.AddItemToStash(GameLibrary.Instance.GetItem("Grindstone"));
        play.Do("click Panel-Blacksmith/Button-Improve");
        play.Answer("Yes");
        // Zero left shows that Improve consumed every grindstone, not just enough to reach the
        // next level.
        Assert.Equal(0, Play.InStash("Grindstone"));
        Assert.Equal(2, Game.blacksmith.level);           // 9 x 12 = 108, 100 to level 2
        // The 8 left over from 108 - 100 carry into level 2 as its experience.
        Assert.Equal(8, Game.blacksmith.experienceTarget);

        // weaponIndex 1 makes the next weapon Sword_Steel, which the first test shows locked at
        // level 1.
        Game.players[0].weaponIndex = 1;
        // Armor and then Weapon re-render the weapon page, so the new level, chance and item are
        // read fresh.
        play.Do("click Panel-Blacksmith/Button-Armor", "click Panel-Blacksmith/Button-Weapon");
        string screen = play.Screen();
        Assert.Contains("bsLevelLabel: Lv. 2", screen);
        // Level 2 raises the chance from 50% to 53%.
        Assert.Contains("53%", screen);
        Assert.Contains(T("Item_Name_Sword_Steel", "Items"), screen);   // unlocked
    }

    [Fact]
    public void NoCraftAtMaxLevelNorWithoutGold()
    {
        using var play = Town();
        // weaponIndex 2 gives the max level text for the warrior, and Craft then opens no alert at
        // all.
        Game.players[0].weaponIndex = 2;
        play.Do("click Panel-Master/Button-Blacksmith");
        Assert.Contains("itemName: " + T("Blacksmith_MaxLevel"), play.Screen());
        play.Do("click Panel-Blacksmith/Button-Craft");
        Assert.DoesNotContain("Alert-", play.Screen());

        // 100 gold is below the armor's price, so confirming opens the get-gold alert, and both
        // gold and armorIndex stay unchanged.
        Game.gold = 100;
        play.Do("click Panel-Blacksmith/Button-Armor", "click Panel-Blacksmith/Button-Craft");
        play.Answer("Yes");
        Assert.Contains("Button-GetGold", play.Screen());
        Assert.Equal(100, Game.gold);
        Assert.Equal(0, Game.players[0].armorIndex);
        play.Answer("Close");
    }

    // The enchanter --------------------------------------------------------------------------------------------

    [Fact]
    public void EnchanterSellsAnItemIntoTheStash()
    {
        using var play = Town();
        // The wait lets the store list fill before the screen is read.
        play.Do("click Panel-Master/Button-Enchanter", "wait 1");
        string screen = play.Screen();
        Assert.Contains(T("Item_Name_HealthPotion", "Items"), screen);
        Assert.DoesNotContain(T("Item_Name_Grindstone", "Items"), screen);   // hidden on the store
        Assert.DoesNotContain(T("Item_Name_Ring", "Items"), screen);

        // Tab 1 holds leveled items, with the Ring as its first list entry; RatTail is not listed
        // there either.
        play.Do("click Panel-Enchanter/subwindow/Button-Tab-1", "wait 1");
        screen = play.Screen();
        Assert.Contains("itemLevel: Lv.1", screen);
        Assert.Contains("itemLevel: [DD2222]Lv.2", screen);   // above the party's level
        Assert.DoesNotContain(T("Item_Name_RatTail", "Items"), screen);
        play.Do("click Panel-Enchanter/subwindow/listPanel/nest/EnchanterListItem(Clone)#0");   // the Ring, with random magic properties
        play.Answer("Yes");
        // Single passes only if the stash held nothing before and now holds exactly the one ring.
        Item ring = Game.itemStash.Keys.Single();
        Assert.True(ring.currPrefix || ring.currSufix);   // rolled as it enters the stash

        // Back on tab 0 the first entry is the health potion, and clicking it opens the buy
        // confirmation.
        play.Do("click Panel-Enchanter/subwindow/Button-Tab-0", "wait 1",
            "click Panel-Enchanter/subwindow/listPanel/nest/EnchanterListItem(Clone)#0");
        Assert.Contains("Label-Title: Buy item", play.Screen());
        play.Answer("Yes");
        // 960 is the gold after both purchases, so the ring and the potion together cost 40.
        Assert.Equal(960, Game.gold);
        Assert.Equal(1, Play.InStash("HealthPotion"));

        play.Do("click Panel-Enchanter/subwindow/Button-Close");
        screen = play.Screen();
        Assert.DoesNotContain("Panel-Enchanter", screen);
        // Leaving after buying something makes the host say an exit line.
        Assert.True(Says(screen, ChatCategory.ExitEnchanterAfterBuying));
        Assert.Empty(play.Errors);
    }

    [Fact]
    public void EnchanterRefusesAFullStashAndAnEmptyPurse()
    {
        using var play = Town();
        // Each level gives NewItem a separate stash key, so the loop makes twenty entries, which
        // the enchanter treats as a full stash.
        Item amulet = GameLibrary.Instance.GetItem("Amulet");
        for (int level = 1; level <= 20; level++)
            Game.itemStash.Add(amulet.NewItem(level, null, null), 1);
        play.Do("click Panel-Master/Button-Enchanter", "wait 1", "click Panel-Enchanter/subwindow/listPanel/nest/EnchanterListItem(Clone)#0");
        Assert.Contains(T("Stash_Full"), play.Screen());
        play.Answer("Ok");
        // Gold is unchanged, so the purchase was refused before any payment.
        Assert.Equal(1000, Game.gold);

        // Emptying the stash leaves the gold as the only reason for the next refusal.
        Game.itemStash.Clear();
        Game.gold = 5;
        play.Do("click Panel-Enchanter/subwindow/listPanel/nest/EnchanterListItem(Clone)#0");
        Assert.Contains(T("Enchanter_OutOfGold"), play.Screen());
        play.Answer("Close");
        // The out-of-gold refusal adds nothing to the stash.
        Assert.Empty(Game.itemStash);

        play.Do("click Panel-Enchanter/subwindow/Button-Close", "wait 1");
        Assert.DoesNotContain("ChatBaloon", play.Screen());   // nothing bought, nothing said
    }

    // The room shop --------------------------------------------------------------------------------------------

    [Fact]
    public void ShopFromTheGameBuysAGoodieAndGoesBackToTheGame()
    {
        // Opening the shop from the status bar saves and leaves the running game; closing it
        // brings the game back.
        using var play = Town();
        play.Do("click Panel-StatusBar/Button-Shop", "wait 1");
        string screen = play.Screen();
        Assert.Contains(T("Goodies_Type_Master", "Items"), screen);
        Assert.DoesNotContain("Panel-Menu", screen);
        Assert.Empty(Game.players);   // the game is saved and left meanwhile

        // Next, Previous and Next again land one category after Master, on Table.
        play.Do("click Panel-Shop/Button-NextCategory", "click Panel-Shop/Button-PreviousCategory", "click Panel-Shop/Button-NextCategory");
        Assert.Contains(T("Goodies_Type_Table", "Items"), play.Screen());
        play.Do("click Panel-Shop/Button-Goodie-1");
        screen = play.Screen();
        Assert.Contains(T("Item_Name_Table_Big", "Items"), screen);
        Assert.Contains("&[000000]200", screen);
        // The preview is a SceneGoodieShine object under Panel-Scene that shows the selected
        // goodie's sprite.
        Transform preview = ScreenHelper.Instance.GetScreen("Panel-Scene").transform.Find("SceneGoodieShine(Clone)");
        Assert.Equal("Table_Big", preview.Find("Panel-Sprite/Sprite").GetComponent<UISprite>().spriteName);

        play.Do("click Panel-Shop/Button-Buy");
        // 1000 - 200 = 800 for the big table.
        Assert.Equal(800, Game.gold);
        Assert.True(Goodie("Table_Big").isActive && Goodie("Table_Big").bought);
        Assert.False(Goodie("Table_Wood").isActive);
        // Buying the big table turns on the fifth player slot.
        Assert.True(MasterManager.Instance.canHave5Players);
        // A destroyed Unity object compares as false, so this checks that the preview was removed
        // after buying.
        Assert.False(preview);
        // The scene's Table object now draws the big table's sprite.
        Assert.Equal("Table_Big", Game.sceneGoodies.Find(g => g.name == "Table").GetComponentInChildren<UISprite>().spriteName);

        play.Do("click Panel-Shop/Button-Close", "wait 1");
        screen = play.Screen();
        Assert.DoesNotContain("Panel-Shop", screen);
        Assert.DoesNotContain("Panel-Menu", screen);
        // menuScreen false and two players seated again: closing went back into the game, not to
        // the main menu.
        Assert.False(Game.menuScreen);
        Assert.Equal(2, Game.players.Count);
        Assert.Empty(play.Errors);
    }

    [Fact]
    public void OneGoodieOfAnExcludableKindAndAPermanentOneComesBackFree()
    {
        // A Play with no party starts at the main menu, so this shop runs without a game in
        // progress.
        using var play = new Play();
        Game.gold = 1000;
        // In the Master category Goodie-1 is Master_Yoga.
        play.Do("click Panel-Menu/Button-Shop", "wait 1", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy");
        Assert.True(Goodie("Master_Yoga").isActive);
        Assert.False(Goodie("Master_ComicsGuy").isActive);
        // Yoga's XP bonus, compared to 3 decimals because it is a float.
        Assert.Equal(0.05f, Game.extraXP, 3);
        Assert.True(Says(play.Screen(), ChatCategory.Master_Yoga));   // the new master speaks

        // Goodie-0 is Master_ComicsGuy; it counts as owned already, so the page offers
        // reactivation.
        play.Do("wait 3", "click Panel-Shop/Button-Goodie-0");
        Assert.Contains(T("Shop_Reactivate"), play.Screen());
        play.Do("click Panel-Shop/Button-Buy");
        Assert.True(Goodie("Master_ComicsGuy").isActive);
        Assert.False(Goodie("Master_Yoga").isActive);
        // Only Yoga's 100 was paid; reactivating ComicsGuy cost nothing.
        Assert.Equal(900, Game.gold);
        // Yoga's bonus goes away with Yoga.
        Assert.Equal(0, Game.extraXP);

        // Drinks are not exclusive: both stay, and both give
        play.Do("click Panel-Shop/Button-PreviousCategory", "click Panel-Shop/Button-PreviousCategory");
        // Two steps back from Master is the Drinks category.
        Assert.Contains(T("Goodies_Type_Drinks", "Items"), play.Screen());
        play.Do("click Panel-Shop/Button-Goodie-0", "click Panel-Shop/Button-Buy", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy");
        Assert.True(Goodie("Drinks_Soda").isActive && Goodie("Drinks_Beer").isActive);
        // The effects of both drinks apply together: extra gold, attack and confusion.
        Assert.Equal(0.2f, Game.extraGold, 3);
        Assert.Equal(2, Game.playerAttack);
        Assert.True(Game.partyConfused);

        play.Do("click Panel-Shop/Button-Close", "wait 1");
        // A shop opened from the menu returns to the main menu when closed.
        Assert.Contains("[Panel-Menu/Button-NewGame]", play.Screen());
    }

    [Fact]
    public void TimedGoodiesRunOut()
    {
        using var play = new Play();
        // One step back from Master is the Snacks category.
        play.Do("click Panel-Menu/Button-Shop", "wait 1", "click Panel-Shop/Button-PreviousCategory");
        Assert.Contains(T("Goodies_Type_Snacks", "Items"), play.Screen());
        play.Do("click Panel-Shop/Button-Goodie-0");
        // The page fills the [X] of Shop_Duration with 30, which marks pizza as a timed goodie.
        Assert.Contains(T("Shop_Duration").Replace("[X]", "30"), play.Screen());
        play.Do("click Panel-Shop/Button-Buy");
        Goodie pizza = Goodie("Snacks_Pizza");
        Assert.True(pizza.isActive);
        // Pizza costs 20 here: the second purchase below takes gold from 80 to 60.
        Assert.Equal(80, Game.gold);
        Assert.Equal(0.2f, Game.extraXP, 3);
        // The hourglass on button 0 shows the timed goodie is running.
        Assert.True(ScreenHelper.Instance.GetScreen("Panel-Shop").GetComponent<ShopScreen>().btns[0].hourglassPanel.activeSelf);
        Assert.Contains(Game.sceneGoodies, g => g.name == "Snacks");

        // Moving the end time a minute into the past makes the next update expire it, which the
        // wait then lets happen.
        pizza.whenDeactivate = DateTime.Now.AddMinutes(-1);
        play.Do("wait 1");
        Assert.False(pizza.isActive);
        Assert.Equal(0, Game.extraXP);
        Assert.DoesNotContain(Game.sceneGoodies, g => g.name == "Snacks");
        Assert.False(ScreenHelper.Instance.GetScreen("Panel-Shop").GetComponent<ShopScreen>().btns[0].hourglassPanel.activeSelf);

        play.Do("click Panel-Shop/Button-Goodie-0", "click Panel-Shop/Button-Buy");   // bought again, paid again
        Assert.True(pizza.isActive);
        // 80 - 20 = 60.
        Assert.Equal(60, Game.gold);

        play.Do("click Panel-Shop/Button-NextCategory", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy");
        Assert.Contains(T("Shop_OutOfGold"), play.Screen());   // Master_Yoga: 100
        Assert.False(Goodie("Master_Yoga").isActive);
        play.Answer("Close");
    }

    // The tavern -----------------------------------------------------------------------------------------------

    [Fact]
    public void TavernSendsAPlayerAwayAndBringsThemBack()
    {
        // Town(3) adds a third player; grandma is chair 2 and nerd is chair 0.
        using var play = Town(3);
        Character grandma = Game.players[2], nerd = Game.players[0];
        // Remove-2 sends chair 2 to the tavern, and the selected window then describes that
        // player.
        play.Do("click Panel-Master/Button-Inn", "click Panel-Rest/Button-Tavern", "click Panel-Tavern/Button-Remove-2");
        Assert.Contains("playerDescription: " + grandma.charName + ", " + grandma.characterClass.className + ", Lvl 1", play.Screen());
        Assert.Equal(2, Game.players.Count);
        // The tavern player's position reads 5, outside the table's chairs 0 to 4.
        Assert.Equal(5, Game.tavernPlayers[0].position);

        // Chair 0 goes to the tavern too, then two slots are clicked in turn; the last selection
        // is the nerd, and AddToGroup seats whoever is selected.
        play.Do("click Panel-Tavern/Button-Remove-0", "click Panel-Tavern/slotNest/TavernSlot(Clone)#1", "click Panel-Tavern/slotNest/TavernSlot(Clone)#0");
        Assert.Contains("playerDescription: " + nerd.charName, play.Screen());
        play.Do("click Panel-Tavern/selectedWindow/Button-AddToGroup");
        // The nerd comes back to chair 0 itself.
        Assert.Same(nerd, Game.players[0]);
        Assert.Same(grandma, Game.tavernPlayers.Single());

        play.Do("click Panel-Tavern/Button-Close");
        string screen = play.Screen();
        Assert.DoesNotContain("Panel-Tavern", screen);
        // Closing after the seating changed makes a table chat.
        Assert.True(Says(screen, ChatCategory.TableChangedPosition));
        Assert.Empty(play.Errors);
    }

    [Fact]
    public void TavernKeepsTwoToFivePlayersAndAsksBeforeDeleting()
    {
        using var play = Town(5);
        play.Do("click Panel-Master/Button-Inn", "click Panel-Rest/Button-Tavern", "click Panel-Tavern/Button-Remove-4");
        // CreateNewPlayer fills chair 4 again, so the table holds five while one player waits in
        // the tavern.
        Game.CreateNewPlayer(GameLibrary.Instance.playersTypes[0], GameLibrary.Instance.playersClass[1], 4);
        play.Do("click Panel-Tavern/selectedWindow/Button-AddToGroup");
        // The table is already at five, so the tavern player is refused.
        Assert.Contains(T("Tavern_Max"), play.Screen());
        play.Answer("Ok");
        Assert.Single(Game.tavernPlayers);

        // Deleting asks first; No keeps the player.
        play.Do("click Panel-Tavern/selectedWindow/Button-DeletePlayer");
        play.Answer("No");
        Assert.Single(Game.tavernPlayers);
        play.Do("click Panel-Tavern/selectedWindow/Button-DeletePlayer");
        play.Answer("Yes");
        Assert.Empty(Game.tavernPlayers);
        Assert.True(Says(play.Screen(), ChatCategory.DeletePlayer));

        // Removing chairs 4, 3, 2 and 1 leaves only chair 0 at the table and four players in the
        // tavern.
        foreach (int chair in new[] { 4, 3, 2, 1 })
            play.Do("click Panel-Tavern/Button-Remove-" + chair);
        play.Do("click Panel-Tavern/Button-Close");
        Assert.Contains(T("Tavern_Min"), play.Screen());   // one at the table
        play.Answer("Ok");
        // Three deletions leave one tavern player and one seated player.
        for (int i = 0; i < 3; i++)
        {
            play.Do("click Panel-Tavern/selectedWindow/Button-DeletePlayer");
            play.Answer("Yes");
        }
        play.Do("click Panel-Tavern/selectedWindow/Button-DeletePlayer");
        Assert.Contains(T("Tavern_Min"), play.Screen());   // two players left in all
        play.Answer("Ok");
        Assert.Equal(2, Game.allPlayers.Count);
    }

    [Fact]
    public void TavernResetsSkillsForFiftyAndOpensTheSheet()
    {
        using var play = Town(3);
        Character grandma = Game.players[2];
        // Levels 2 + 1 mean 3 skill points are spent.
        grandma.skills[0].level = 2;
        grandma.skills[1].level = 1;
        play.Do("click Panel-Master/Button-Inn", "click Panel-Rest/Button-Tavern", "click Panel-Tavern/Button-Remove-2",
            "click Panel-Tavern/selectedWindow/Button-ResetSkills");
        // No changes nothing, gold included.
        play.Answer("No");
        Assert.Equal(1000, Game.gold);
        play.Do("click Panel-Tavern/selectedWindow/Button-ResetSkills");
        play.Answer("Yes");
        // The reset costs 50: 1000 - 50 = 950.
        Assert.Equal(950, Game.gold);
        // All three spent points come back as skillPoints.
        Assert.Equal(3, grandma.skillPoints);
        Assert.All(grandma.skills, s => Assert.Equal(0, s.level));

        // 10 is below the 50 the reset costs.
        Game.gold = 10;
        play.Do("click Panel-Tavern/selectedWindow/Button-ResetSkills");
        play.Answer("Yes");
        Assert.Contains(T("ResetPlayer_NotEnoughGold"), play.Screen());
        play.Answer("Close");

        // OpenSheet opens the player options for the selected tavern player.
        play.Do("click Panel-Tavern/selectedWindow/Button-OpenSheet");
        Assert.Contains("Panel-PlayerOptions", play.Screen());
        Assert.Same(grandma, PlayerOptions.Instance.playerSelectedGO);
        Assert.Empty(play.Errors);   // "no" sends the tavern a Cancel it does not have
    }

    // The strange guy ------------------------------------------------------------------------------------------

    [Fact]
    public void StrangeGuyResetsSkillsAndRemovesAPlayer()
    {
        using var play = Town(3);
        Character cleric = Game.players[1];
        // Level 2 in one skill means two points will come back.
        cleric.skills[2].level = 2;
        play.Do("click Panel-Master/Button-ResetPlayers", "click Panel-ResetPlayers/Button-ResetSkills");
        // The strange guy charges 150 for a reset.
        Assert.Contains(T("ResetPlayer_Skills") + " [F0D209]&[000000]150.", play.Screen());
        // Clicking Chair1 picks the player seated there, the cleric, and asks for confirmation.
        play.Do("click Panel-Scene/Chair1");
        Assert.Contains(cleric.charName + ", " + cleric.characterClass.className, play.Screen());
        play.Answer("Yes");
        // 1000 - 150 = 850.
        Assert.Equal(850, Game.gold);
        Assert.Equal(2, cleric.skillPoints);
        Assert.Equal(0, cleric.skills[2].level);
        Assert.DoesNotContain("Panel-ResetPlayers", play.Screen());

        // key M reopens the master's menu, which closed after the reset; Chair2 picks the third
        // player.
        play.Do("key M", "click Panel-Master/Button-ResetPlayers", "click Panel-ResetPlayers/Button-RemovePlayer", "click Panel-Scene/Chair2");
        Assert.Contains(T("ResetPlayer_ConfirmRemoving"), play.Screen());
        play.Answer("Yes");
        // Only chairs 0 and 1 remain.
        Assert.Equal(new[] { 0, 1 }, Game.players.Keys.OrderBy(k => k));
        Assert.Empty(play.Errors);
    }

    [Fact]
    public void StrangeGuyKeepsTwoPlayersAndWantsHisGold()
    {
        using var play = Town();
        play.Do("click Panel-Master/Button-ResetPlayers", "click Panel-ResetPlayers/Button-RemovePlayer");
        // With only two players the strange guy refuses to remove anyone.
        Assert.Contains(T("ResetPlayer_ErrorRemoving"), play.Screen());
        play.Answer("Ok");

        // 100 is below the 150 the reset costs.
        Game.gold = 100;
        // Cancel backs out of choosing a player and shows the intro text again.
        play.Do("click Panel-ResetPlayers/Button-ResetSkills", "click Panel-ResetPlayers/Button-Cancel");
        Assert.Contains(T("ResetPlayer_Intro"), play.Screen());
        play.Do("click Panel-ResetPlayers/Button-ResetSkills", "click Panel-Scene/Chair0");
        play.Answer("Yes");
        Assert.Contains(T("ResetPlayer_NotEnoughGold"), play.Screen());
        Assert.Equal(100, Game.gold);
        play.Answer("Close");
        Assert.Equal(2, Game.players.Count);
    }
}
