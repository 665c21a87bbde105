// The party: the player sheet and its skills, the stash and the equipment, using items outside battle.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PartyTests
{
    /// <summary>
    /// Path prefixes for the sheet, the stash and the equip slots. Equip is followed by a slot
    /// index, as in Equip + "0/Sprite" for equippedItems[0].
    /// </summary>
    const string Sheet = "Panel-PlayerOptions/Panel-PlayerSheet/", Stash = "Panel-PlayerStash/", Equip = "Panel-PlayerStash/playerSpecific/Equip-";

    /// <summary>A new game in the room with a Warrior at chair 1 and a Cleric at chair 3, the master's menu open.</summary>
    static Play Party(string place = "Place_Room")
    {
        // The drag flag is static, so a drag left open by an earlier test would carry into this
        // one.
        StashItemDrag.isDragging = false;
        Play play = Play.Party(place, 1, 3);
        play.Do("key M");   // the stash and the inn are on it
        return play;
    }

    static Item Library(string name, int level = 0, string prefix = null, string sufix = null)
    {
        // Looks up the library template by name. Without a level, the template itself is returned,
        // so two calls give the same object.
        Item item = GameLibrary.Instance.items.Find(i => i.name == name);
        // A level above zero makes a new item through NewItem with the given prefix and suffix
        // names.
        return level > 0 ? item.NewItem(level, prefix, sufix) : item;
    }

    static void Stock(params Item[] items)
    {
        // Adds in order. Equal items stack on one stash entry, so stash slots follow the first
        // appearance of each distinct item.
        foreach (Item item in items)
            GameManager.Instance.AddItemToStash(item);
    }

    [Fact]
    public void SheetShowsThePlayerAndSpendsSkillPointsOnSkills()
    {
        using var play = Party();
        Character warrior = GameManager.Instance.players[1];
        // Two skill points allow one upgrade from level 0 and a second one after a question. HP 9
        // and experience 50 give round bar values.
        warrior.skillPoints = 2;
        warrior.hp = warrior.hpTarget = 9;
        warrior.experience = warrior.experienceTarget = 50;
        play.Do("click Panel-Scene/Chair1", "click " + Sheet + "Button-Skill-1");
        PlayerSheet sheet = ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").GetComponent<PlayerSheet>();
        Assert.Equal(0.2f, sheet.barHealth.sliderValue, 3);       // 9 of 45
        Assert.Equal(0.5f, sheet.barExperience.sliderValue, 3);   // 50 of the 100 to level 2
        Assert.Equal(1f, sheet.barMagic.sliderValue, 3);
        string screen = play.Screen();
        Assert.Contains("levelLabel: Lv.1", screen);
        Assert.Contains("attackLabel: 7-9", screen);        // 6 + the wooden sword's 2, +-10%
        Assert.Contains("healthLabel: 45", screen);         // 40 + the cloth armour's 5
        Assert.Contains("magicLabel: 10", screen);
        Assert.Contains("aggroLabel: 8 (67%)", screen);     // 8 of the party's 8 + 4
        Assert.Contains("initiativeLabel: 5", screen);
        Assert.Contains("criticalLabel: 5%", screen);
        Assert.Contains("skillNameLabel: " + warrior.skills[0].SkillName, screen);
        Assert.Contains("skillLevelLabel: Level 0", screen);
        Assert.Contains("availableSkillPointsLabel: 2 pts", screen);

        play.Do("click " + Sheet + "Button-UpgradeSkill");             // level 0: no question
        Assert.Equal(1, warrior.skills[0].level);
        Assert.DoesNotContain("Alert-", play.Screen());
        play.Do("click " + Sheet + "Button-UpgradeSkill");             // it has a level: a question first
        Assert.Equal(1, warrior.skills[0].level);
        play.Answer("Yes");
        Assert.Equal(2, warrior.skills[0].level);
        // Both points are spent, so the upgrade button disappears.
        Assert.Equal(0, warrior.skillPoints);
        screen = play.Screen();
        Assert.Contains("skillLevelLabel: Level 2", screen);
        Assert.DoesNotContain("Button-UpgradeSkill", screen);

        // Chair 2 is empty, so Next goes from the warrior at chair 1 to the cleric at chair 3.
        play.Do("click " + Sheet + "Button-NextPlayer");
        Assert.Equal(3, PlayerOptions.Instance.playerSelected);
        Assert.Contains("magicLabel: 29", play.Screen());                  // the cleric: 20 + staff 5 + robe 4
        play.Do("click " + Sheet + "Button-PreviousPlayer");
        Assert.Contains("magicLabel: 10", play.Screen());
        Assert.Equal("", play.Errors);
    }

    [Fact]
    public void TavernPlayersSheetHasNoArrows()
    {
        using var play = Party("Place_Town");
        Character cleric = GameManager.Instance.players[3];
        // Removing the cleric sends him to the tavern, whose selected window can open his sheet.
        play.Do("click Panel-Master/Button-Inn", "click Panel-Rest/Button-Tavern", "click Panel-Tavern/Button-Remove-3",
            "click Panel-Tavern/selectedWindow/Button-OpenSheet");
        string screen = play.Screen();
        Assert.Contains("magicLabel: 29", screen);
        // The sheet still lists the skills up to Skill-4.
        Assert.Contains("[" + Sheet + "Button-Skill-4]", screen);
        // A tavern player's sheet has no navigation arrows.
        Assert.DoesNotContain("Button-NextPlayer", screen);
        Assert.DoesNotContain("Button-PreviousPlayer", screen);
        // Tavern players are selected as 5 plus their index in tavernPlayers, so playerSelected 5
        // means tavernPlayers[0].
        Assert.Same(cleric, GameManager.Instance.tavernPlayers[PlayerOptions.Instance.playerSelected - 5]);
        Assert.Equal("", play.Errors);
    }

    [Fact]
    public void StashEquipsSwapsMovesUnequipsAndTrashes()
    {
        using var play = Party();
        Character warrior = GameManager.Instance.players[1];
        // The ring and the amulet are kept to check identity once equipped. A second, separately
        // made Sharp ring equals the first and stacks with it.
        Item ring = Library("Ring", 1, "Sharp"), amulet = Library("Amulet", 1, null, "OfLife");
        Stock(Library("HealthPotion"), Library("HealthPotion"), Library("Boots"), ring, Library("Ring", 1, "Sharp"), amulet);

        // Slot order follows Stock: potions 0, boots 1, rings 2, amulet 3.
        play.Do("click Panel-Master/Button-Stash", "click " + Stash + "Slot-2/Sprite");
        Assert.Equal(1, PlayerOptions.Instance.playerSelected);       // the first player
        string screen = play.Screen();
        Assert.Equal(2, Regex.Matches(screen, "Count: x2").Count);  // the potions and the two equal rings
        // The description names the selected ring.
        Assert.Contains("itemDescription: [44AA11]" + ring.itemName, screen);

        play.Do("doubleclick " + Stash + "Slot-2/Sprite");             // double tap: into the first free slot
        Assert.Same(ring, warrior.equippedItems[0]);
        // One of the two rings is left in the stash.
        Assert.Equal(1, Play.InStash("Ring"));

        // The weapon button shows the class's first weapon.
        play.Do("click " + Stash + "playerSpecific/Button-Weapon");
        Assert.Contains("itemDescription: [44AA11]" + warrior.characterClass.listWeapons[0].itemName, play.Screen());

        play.Do("click " + Stash + "Slot-1/Sprite", "doubleclick " + Stash + "Slot-1/Sprite");   // the boots need level 2
        Assert.Contains("Alert-", play.Screen());
        Assert.Equal(1, Play.InStash("Boots"));
        // The alert is dismissed before the next drag.
        play.Answer("Ok");

        play.Do("drag " + Stash + "Slot-3/Sprite " + Equip + "0/Sprite");   // the amulet onto the ring: swapped
        Assert.Same(amulet, warrior.equippedItems[0]);
        // The ring goes back to the stash, so there are two again, and the amulet leaves it.
        Assert.Equal(2, Play.InStash("Ring"));
        Assert.Equal(0, Play.InStash("Amulet"));

        play.Do("drag " + Equip + "0/Sprite " + Equip + "3/Sprite");   // moved between slots
        Assert.Null(warrior.equippedItems[0]);
        Assert.Same(amulet, warrior.equippedItems[3]);

        play.Do("click " + Equip + "3/Sprite", "doubleclick " + Equip + "3/Sprite");   // double tap: back to the stash
        Assert.Null(warrior.equippedItems[3]);
        Assert.Equal(1, Play.InStash("Amulet"));

        // Dragging onto the trash asks before removing anything.
        play.Do("drag " + Stash + "Slot-0/Sprite " + Stash + "Trash");
        Assert.Equal(2, Play.InStash("HealthPotion"));                      // a question first
        play.Answer("Yes");
        Assert.Equal(1, Play.InStash("HealthPotion"));
        Assert.Equal(100, GameManager.Instance.gold);                 // no enchanter in the room: deleted
        Assert.Equal("", play.Errors);
    }

    [Fact]
    public void StashSellsForHalfWhereAnEnchanterIs()
    {
        using var play = Party("Place_Town");
        Stock(Library("HealthPotion"), Library("HealthPotion"));
        play.Do("click Panel-Master/Button-Stash");
        // In town the trash can turns into a sell icon.
        Assert.Equal("icon-sell", ScreenHelper.Instance.GetScreen("Panel-PlayerStash").GetComponent<PlayerStash>().trashCan.spriteName);
        play.Do("drag " + Stash + "Slot-0/Sprite " + Stash + "Trash");
        // The confirmation shows a sale price of 5. After Yes, gold goes from 100 to 105 and one
        // potion remains.
        Assert.Contains("[F0D209]&[000000]5", play.Screen());
        play.Answer("Yes");
        Assert.Equal(105, GameManager.Instance.gold);
        Assert.Equal(1, Play.InStash("HealthPotion"));
    }

    [Fact]
    public void StashRefusesWhatCannotGoThere()
    {
        using var play = Party();
        Character warrior = GameManager.Instance.players[1];
        Item amulet = Library("Amulet", 1, "Sturdy");
        // Equipped directly, not through the stash, so the stash keeps its 20 entries.
        warrior.equippedItems[0] = amulet;
        Stock(Library("HealthPotion"));
        for (int level = 1; level < 20; level++)
            Stock(Library("Ring", level, "Sharp"));                  // twenty different items: full
        // Opened from the warrior's own options, so the warrior is the selected player.
        play.Do("click Panel-Scene/Chair1", "click Panel-PlayerOptions/Button-Stash");

        play.Do("drag " + Stash + "Slot-0/Sprite " + Equip + "1/Sprite");   // a potion is no equipment
        Assert.Null(warrior.equippedItems[1]);
        // Each refusal raises an alert, which is dismissed before the next try.
        play.Answer("Ok");

        play.Do("click " + Equip + "0/Sprite", "doubleclick " + Equip + "0/Sprite");   // no room to unequip
        Assert.Same(amulet, warrior.equippedItems[0]);
        play.Answer("Ok");
        // Dragging onto a stash slot is also refused while the stash is full: the amulet stays
        // equipped and the stash keeps 20 entries.
        play.Do("drag " + Equip + "0/Sprite " + Stash + "Slot-4/Sprite");
        Assert.Same(amulet, warrior.equippedItems[0]);
        Assert.Equal(20, GameManager.Instance.itemStash.Count);
    }

    [Fact]
    public void StashCountsEqualItemsTogether()
    {
        using var play = Party();
        // Seven adds make four entries. The two level-4 Sharp rings stack, the level-5 Sharp ring
        // and the level-4 OfLife ring stand alone, and the three potions stack.
        Stock(Library("Ring", 4, "Sharp"), Library("Ring", 4, "Sharp"), Library("Ring", 5, "Sharp"), Library("Ring", 4, null, "OfLife"),
            Library("HealthPotion"), Library("HealthPotion"), Library("HealthPotion"));
        Assert.Equal(4, GameManager.Instance.itemStash.Count);
        play.Do("click Panel-Master/Button-Stash");
        string[] counts = Regex.Matches(play.Screen(), "Count: (x\\d+)").Select(m => m.Groups[1].Value).ToArray();
        // Only stacks above one show a count: x2 for the rings, x3 for the potions.
        Assert.Equal(new[] { "x2", "x3" }, counts);
        GameManager.Instance.RemoveItemFromStash(Library("Ring", 4, "Sharp"));   // an equal item removes one of them
        // The rings drop from 4 to 3 (2+1+1 to 1+1+1). The entry count stays 4, since that stack
        // still holds one.
        Assert.Equal(3, Play.InStash("Ring"));
        Assert.Equal(4, GameManager.Instance.itemStash.Count);
    }

    [Fact]
    public void ModifiersGrowWithTheItemsLevel()
    {
        using var play = Party();
        Stock(Library("Ring", 4, "Sharp"), Library("Amulet", 2, "Sturdy", "OfMana"), Library("Amulet", 5, "Sturdy", "OfMana"));
        play.Do("click Panel-Master/Button-Stash", "click " + Stash + "Slot-0/Sprite");
        Assert.Matches(@"\+2 .*\(Lv\.4\)", play.Screen());                // 0.5 attack a level
        play.Do("click " + Stash + "Slot-1/Sprite");
        Assert.Matches(@"\+14 .*\+4 .*\(Lv\.2\)", play.Screen());          // 10 hp + 2 a level, 2 mp a level
        play.Do("click " + Stash + "Slot-2/Sprite");
        // Level 5: 10 + 2×5 = 20 HP and 2×5 = 10 MP.
        Assert.Matches(@"\+20 .*\+10 .*\(Lv\.5\)", play.Screen());
    }

    [Fact]
    public void SheetSumsClassGearItemsSkillsAndGoodies()
    {
        using var play = Party();
        Character warrior = GameManager.Instance.players[1];
        warrior.level = 5;                                          // 14 attack, 80 hp, 22 mp
        warrior.weaponIndex = 1;                                    // iron sword: 5 attack
        warrior.armorIndex = 2;                                     // chain armour: 20 hp
        warrior.equippedItems[0] = Library("Ring", 4, "Sharp");     // 2 attack, 2% critical
        warrior.equippedItems[2] = Library("Amulet", 5, "Sturdy", "OfMana");   // 20 hp, 10 mp
        // Three kinds of skill are tested for what the sheet counts: a learned passive, an
        // unlearned passive and a learned non-passive.
        Skill learned = warrior.skills[0], unlearned = warrior.skills[1], buff = warrior.skills[2];
        learned.skillType = SkillType.Passive;
        learned.level = 1;
        learned.hp = 7;
        learned.initiative = 1;
        unlearned.skillType = SkillType.Passive;
        unlearned.hp = 100;                                         // level 0: nothing
        buff.level = 1;                                             // not passive: its aggro waits for battle
        GameManager.Instance.goodies.Find(g => g.name == "Drinks_Beer").Activate();   // 2 attack
        // Sums shown below: attack 14 + 5 + 2 + 2 = 23; health 80 + 20 + 20 + 7 = 127; magic 22 +
        // 10 = 32; critical 5% + 2% = 7%. Initiative 6 includes the learned passive's 1. The
        // unlearned passive's 100 HP and the buff's aggro are left out.
        play.Do("click Panel-Scene/Chair1");
        string screen = play.Screen();
        Assert.Contains("attackLabel: 21-25", screen);             // 23 +-10%
        Assert.Contains("healthLabel: 127", screen);
        Assert.Contains("magicLabel: 32", screen);
        Assert.Contains("aggroLabel: 8 (67%)", screen);
        Assert.Contains("initiativeLabel: 6", screen);
        Assert.Contains("criticalLabel: 7%", screen);
    }

    [Fact]
    public void PotionHealsThePlayerAndLeavesTheStash()
    {
        using var play = Party();
        Character warrior = GameManager.Instance.players[1];
        Stock(Library("HealthPotion"), Library("HealthPotion"), Library("StrengthPotion"), Library("Grindstone"));
        // 10 of the warrior's 45 HP, so the potion's healing shows.
        warrior.hp = warrior.hpTarget = 10;
        play.Do("click Panel-Scene/Chair1", "click Panel-PlayerOptions/Button-UseItem");
        string screen = play.Screen();
        // The two equal health potions form one list entry.
        Assert.Contains("(x2)", screen);
        Assert.DoesNotContain("ListItem(Clone)#1", screen);          // not the grindstone, not a timed potion
        play.Do("click Panel-PlayerUseItem/Window/nest/ListItem(Clone)");
        Assert.Equal(2, Play.InStash("HealthPotion"));                     // a question first
        play.Answer("Yes");
        // After the wait, HP has risen from 10 to 40.
        play.Do("wait 2");
        Assert.Equal(40, warrior.hp);
        Assert.Equal(1, Play.InStash("HealthPotion"));
        Assert.Contains("[" + Sheet + "Button-Skill-0]", play.Screen());   // back on the sheet
        Assert.Equal("", play.Errors);
    }

    [Fact]
    public void ResurrectionScrollWaitsForADeadTarget()
    {
        using var play = Party();
        Character cleric = GameManager.Instance.players[3];
        // The dead cleric at chair 3 is the only valid target for the scroll.
        cleric.hp = cleric.hpTarget = 0;
        cleric.isDead = true;
        Stock(Library("ResurrectionScroll"));
        play.Do("click Panel-Scene/Chair1", "click Panel-PlayerOptions/Button-UseItem", "click Panel-PlayerUseItem/Window/nest/ListItem(Clone)");
        play.Answer("Yes");
        // After Yes, the target chooser is open.
        Assert.Contains("[Panel-PlayerChooseTarget/Button-Cancel]", play.Screen());
        play.Do("click Panel-Scene/Chair1");                        // alive: still choosing
        Assert.Equal(1, Play.InStash("ResurrectionScroll"));
        // Clicking the dead cleric uses the scroll.
        play.Do("click Panel-Scene/Chair3", "wait 1");
        Assert.False(cleric.isDead);
        // Revived with 1 HP; the scroll is used up and no gold is spent.
        Assert.Equal(1, cleric.hp);
        Assert.Equal(0, Play.InStash("ResurrectionScroll"));
        Assert.Equal(100, GameManager.Instance.gold);
        string screen = play.Screen();
        Assert.DoesNotContain("Alert-", screen);                    // the necromancer was not asked
        Assert.DoesNotContain("Panel-PlayerChooseTarget", screen);
    }

    [Fact]
    public void UseItemButtonIsGreyedWithoutUsableItems()
    {
        using var play = Party();
        // Nothing here can be used from the list: a timed strength potion, a grindstone and a
        // ring.
        Stock(Library("StrengthPotion"), Library("Grindstone"), Library("Ring", 1, "Sharp"));
        // The click is reported as not clickable, and no item list opens.
        Assert.Contains("not clickable", play.Do("click Panel-Scene/Chair1", "click Panel-PlayerOptions/Button-UseItem"));
        Assert.Equal(0.5f, ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").transform.Find("Button-UseItem/Sprite").GetComponent<UISprite>().color.a);
        Assert.DoesNotContain("Panel-PlayerUseItem", play.Screen());
    }
}
