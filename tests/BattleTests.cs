// Battles through the host: choosing monsters, turns, skills, items, running, victory, defeat, resurrection,
// elites and bosses; then the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test opens its own Play session, at a given place where one is named, inside a using block
/// so it is disposed at the end. It drives the game through keys, clicks, answers and waits, as a
/// player would. Many tests change shared library objects in place (monsters, items, places) before
/// starting, and most end by asserting that play.Errors stayed empty.
/// </summary>
public class BattleTests
{
    /// <summary>Opens the master's menu and the battle screen, adds the place's monsters by their list index, fights.</summary>
    static void StartBattle(Play play, params int[] monsters)
    {
        // List item indexes follow the place's monster list. In the first test, #0 is the rat and
        // #1 the wolf, as the assertions there show.
        play.Do("key M", "click Panel-Master/Button-Battle");
        // Each click adds one monster, so repeating an index adds another of the same kind.
        foreach (int i in monsters)
            play.Do("click Panel-Battle/nest/ListItem(Clone)#" + i);
        play.Do("click Panel-Battle/Button-Fight");
    }

    /// <summary>
    /// Chairs are the keys of the players dictionary. In these tests chair 0 holds the warrior and
    /// chair 1 the cleric.
    /// </summary>
    static Character Player(int chair) { return GameManager.Instance.players[chair]; }

    static int FirstLivingMonster()
    {
        // Takes the first living monster in the dictionary's enumeration order, which need not be
        // the lowest slot. First throws if every monster is dead, so callers use it only after
        // PlayersTurn has returned true.
        return GameManager.Instance.monsters.First(m => !m.Value.isDead).Key;
    }

    /// <summary>Waits until a player has the turn (true) or the battle is over (false).</summary>
    static bool PlayersTurn(Play play)
    {
        // At most 40 polls with half-second waits, so it gives up after about 20 simulated
        // seconds. A false result therefore means either that battleMode went off or that the
        // polls ran out.
        for (int i = 0; i < 40 && MasterManager.Instance.battleMode; i++)
        {
            // The panel is checked before any wait, so a turn that is already open returns at once
            // without advancing time.
            if (Game.Find("Panel-PlayerBattle") != null)
                return true;
            play.Do("wait 0.5");
        }
        return false;
    }

    /// <summary>Every player's turn taps the first living monster, until the battle ends in a result screen.</summary>
    static void FightOut(Play play)
    {
        // During a player's turn, tapping a monster slot directly makes that player attack it,
        // without pressing Attack first.
        while (PlayersTurn(play))
            play.Do("click Panel-Scene/MonsterSlot" + FirstLivingMonster());
    }

    // Choosing the monsters
    [Fact]
    public void TheBattleScreenPutsThePlacesMonstersInSlotsAndFights()
    {
        using (Play play = Play.Party())
        {
            play.Do("key M", "click Panel-Master/Button-Battle");
            string screen = play.Screen();
            Assert.Contains(GameLibrary.Instance.GetMonster("MonsterRat").charName + " Lv.1", screen);
            Assert.Contains(GameLibrary.Instance.GetMonster("MonsterWolf").charName + " Lv.2", screen);

            // Monsters take slots 0, 1 and 2 in the order they are added.
            play.Do("click Panel-Battle/nest/ListItem(Clone)#0", "click Panel-Battle/nest/ListItem(Clone)#1", "click Panel-Battle/nest/ListItem(Clone)#1");
            Assert.Equal(new[] { "MonsterRat", "MonsterWolf", "MonsterWolf" }, GameManager.Instance.monsters.OrderBy(m => m.Key).Select(m => m.Value.name));
            // Tapping a filled slot while choosing removes that monster and leaves a gap at key 1;
            // the next monster added at 290 fills that gap rather than being appended.
            play.Do("click Panel-Scene/MonsterSlot1");
            Assert.Equal(new[] { 0, 2 }, GameManager.Instance.monsters.Keys.OrderBy(k => k));
            play.Do("click Panel-Battle/nest/ListItem(Clone)#0");
            Assert.Equal("MonsterRat", GameManager.Instance.monsters[1].name);

            play.Do("click Panel-Battle/Button-Fight");
            Assert.True(MasterManager.Instance.battleMode);
            screen = play.Screen();
            // The trailing newline matches only the line for the battle panel itself, not
            // Panel-BattleOrder or the children of Panel-Battle.
            Assert.DoesNotContain("Panel-Battle\n", screen);
            Assert.Contains("Panel-BattleOrder", screen);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void AGiantTakesTheRoomOfTwo()
    {
        using (Play play = Play.Party())
        {
            // The dragon is appended to the place's list after the rat (#0) and the wolf (#1), so
            // it becomes #2.
            GameManager.Instance.placeGO.monsters.Add("MonsterDragon");
            play.Do("key M", "click Panel-Master/Button-Battle", "click Panel-Battle/nest/ListItem(Clone)#2");
            // The dragon takes two of the five places, so only three rats fit and the fourth click
            // adds nothing.
            for (int i = 0; i < 4; i++)
                play.Do("click Panel-Battle/nest/ListItem(Clone)#0");
            Assert.Equal(4, GameManager.Instance.monsters.Count);   // the dragon and three rats fill the five places
            // Removing the dragon leaves three rats and two free places, so only two of the next
            // three rat clicks add a monster: 3 + 2 = 5.
            play.Do("click Panel-Scene/MonsterSlot0");
            play.Do("click Panel-Battle/nest/ListItem(Clone)#0", "click Panel-Battle/nest/ListItem(Clone)#0", "click Panel-Battle/nest/ListItem(Clone)#0");
            Assert.Equal(5, GameManager.Instance.monsters.Count);   // its room takes two rats
        }
    }

    // Turns: attacks, skills, items, running away
    [Fact]
    public void TurnsGoByInitiativeAndATappedMonsterIsAttacked()
    {
        using (Play play = Play.Party())
        {
            StartBattle(play, 1);
            List<Character> order = BattleManager.Instance.initiativeRoll;
            // The initiative list must already be sorted by auxInitiative, from highest to lowest.
            Assert.Equal(order.OrderByDescending(c => c.auxInitiative), order);
            string shown = string.Join(" ", ScreenHelper.Instance.GetScreen("Panel-BattleOrder").GetComponentsInChildren<UILabel>().Select(l => l.text));
            // The order panel's labels must read the same names in the same order.
            Assert.Equal(string.Join(" ", order.Select(c => c.charName)), shown);

            Assert.True(PlayersTurn(play));
            Character acting = order.Single(c => c.myTurn);
            Assert.Equal(acting.position, ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>().playerIndex);
            // The acting player's HUD background takes a fixed highlight colour.
            Assert.Equal(new Color(1.0f, 0.9254902f, 0.35686275f), Game.Find("Panel-HUD/Player" + acting.position + "/Background").GetComponent<UISprite>().color);

            Character wolf = GameManager.Instance.monsters[0];
            play.Do("click Panel-PlayerBattle/Button-Attack");
            Assert.Contains("Panel-PlayerChooseTarget", play.Screen());
            // The one-second wait lets the attack land before hpTarget is read.
            play.Do("click Panel-Scene/MonsterSlot0", "wait 1");
            Assert.True(wolf.hpTarget < wolf.maxHP);
            // The cast to float avoids integer division. The HUD slider must show the remaining
            // share of HP: for example, 15 of 20 HP gives 0.75.
            Assert.Equal((float)wolf.hpTarget / wolf.maxHP, Game.Find("Panel-HUD/Monster0/Slider-HealthCurrent").GetComponent<UISlider>().sliderValue);
            Assert.False(acting.myTurn);
            PlayerBattleScreen next = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>();
            // After the turn, the player panel is either hidden or belongs to another player.
            Assert.False(next.gameObject.active && next.playerIndex == acting.position);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ASkillListsItsCostSpendsManaAndHitsItsTargetAndNeighbours()
    {
        using (Play play = Play.Party())
        {
            Character cleric = Player(1);
            cleric.skills.ForEach(s => s.level = 1);
            // Three rats fill slots 0 to 2, so the target in slot 1 has a neighbour on each side.
            StartBattle(play, 0, 0, 0);
            while (PlayersTurn(play) && !cleric.myTurn)
                play.Do("click Panel-Scene/MonsterSlot" + FirstLivingMonster());
            // With 6 mana, skill 1 (cost 5) is affordable and skill 3 (cost 8) is not.
            cleric.mp = cleric.mpTarget = 6;
            play.Do("click Panel-PlayerBattle/Button-UseSkill");
            string screen = play.Screen();
            Assert.Contains(cleric.skills[1].SkillName + " - MP: 5", screen);
            Assert.Contains(cleric.skills[3].SkillName + " - MP: 8", screen);
            // As the tests read the screen text, a bracketed path marks an entry that can be
            // clicked; the greyed skill is listed without brackets.
            Assert.Contains("[Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#1]", screen);
            Assert.DoesNotContain("[Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#3]", screen);   // too dear: greyed
            // Multiplying a colour by 0.5 halves every channel, alpha included.
            Assert.Equal(Color.white * 0.5f, Game.Find("Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#3/Label").GetComponent<UILabel>().color);

            play.Do("click Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#1");
            Assert.Contains("Panel-PlayerChooseTarget", play.Screen());
            // Zeroing the monsters' mana lets the check at 372 catch any mana they gain from the
            // hit.
            foreach (Character m in GameManager.Instance.monsters.Values) m.mp = m.mpTarget = 0;
            play.Do("click Panel-Scene/MonsterSlot1", "wait 2");
            // 6 mana less the cost of 5 leaves 1.
            Assert.Equal(1, cleric.mpTarget);
            Assert.All(GameManager.Instance.monsters.Values, m => Assert.Equal(0, m.mpTarget));   // damage gives the targets no mana
            Assert.All(GameManager.Instance.monsters.Values, m => Assert.True(m.hpTarget < m.maxHP));   // slot 1 and both neighbours
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void AHealingSkillIsAimedAtALivingPlayerOfTheTable()
    {
        using (Play play = Play.Party())
        {
            Character warrior = Player(0), cleric = Player(1);
            cleric.skills.ForEach(s => s.level = 1);
            // Skill #0 is the heal, which costs 4 mana (checked at 393).
            StartBattle(play, 0);
            while (PlayersTurn(play) && !cleric.myTurn)
                play.Do("click Panel-Scene/MonsterSlot" + FirstLivingMonster());
            // Starting the warrior at 10 HP leaves room for the heal to show in full.
            warrior.hp = warrior.hpTarget = 10;
            int mana = cleric.mpTarget;
            play.Do("click Panel-PlayerBattle/Button-UseSkill", "click Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#0");
            // Tapping chair 0 aims the heal at the warrior.
            play.Do("click Panel-Scene/Chair0", "wait 1");
            // For example, a cleric with 50 max MP adds round(7.0) = 7, so the warrior ends at 10
            // + 12 + 7 = 29.
            Assert.Equal(10 + 12 + Mathf.RoundToInt(cleric.maxMP * 0.14f), warrior.hpTarget);   // the cleric's magic adds to the heal
            Assert.Equal(mana - 4, cleric.mpTarget);
            Assert.False(cleric.myTurn);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ATimedPotionBecomesABuffAndAScrollRaisesTheChosenDeadPlayer()
    {
        using (Play play = Play.Party())
        {
            // Single throws unless exactly one library item has that name.
            Item strength = GameLibrary.Instance.items.Single(i => i.name == "StrengthPotion");
            Item scroll = GameLibrary.Instance.items.Single(i => i.name == "ResurrectionScroll");
            GameManager.Instance.AddItemToStash(strength);
            GameManager.Instance.AddItemToStash(scroll);
            StartBattle(play, 0);
            Assert.True(PlayersTurn(play));
            // The party has two players, so exactly one holds the turn and the other waits.
            Character acting = GameManager.Instance.players.Values.Single(c => c.myTurn);
            Character other = GameManager.Instance.players.Values.Single(c => !c.myTurn);
            int attack = acting.attack;

            play.Do("click Panel-PlayerBattle/Button-UseItem");
            string screen = play.Screen();
            Assert.Contains(strength.itemName + " (x1)", screen);
            // The potion was stashed first, so it is the first list item.
            play.Do("click Panel-PlayerUseItem/Window/nest/ListItem(Clone)#0");
            play.Answer("Yes");
            play.Do("wait 1");
            // The potion becomes a buff that adds 5 to attack, and using it ends the turn.
            Assert.Equal(attack + 5, acting.attack);
            Assert.Single(acting.buffs);
            // Once the last potion is used, its key is removed from the stash, not left with a
            // count of zero.
            Assert.False(GameManager.Instance.itemStash.ContainsKey(strength));
            Assert.False(acting.myTurn);

            // The other player is killed directly so that the scroll has a dead target.
            other.hpTarget = 0;
            other.isDead = true;
            while (PlayersTurn(play) && !acting.myTurn)
                play.Do("click Panel-Scene/MonsterSlot" + FirstLivingMonster());
            // With the potion gone, the scroll is now the first list item.
            play.Do("click Panel-PlayerBattle/Button-UseItem", "click Panel-PlayerUseItem/Window/nest/ListItem(Clone)#0");
            play.Answer("Yes");
            Assert.Equal("Choose a dead target", ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>().label.text);
            // Tapping a living player's chair is ignored, so the turn stays open.
            play.Do("click Panel-Scene/Chair" + acting.position);   // alive: not a target
            Assert.True(acting.myTurn);
            play.Do("click Panel-Scene/Chair" + other.position, "wait 1");
            Assert.False(other.isDead);
            // A resurrected player comes back with 1 HP, and the scroll leaves the stash empty.
            Assert.Equal(1, other.hpTarget);
            Assert.Empty(GameManager.Instance.itemStash);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void RunningAwayEndsTheBattleWhenTheDiceAllow()
    {
        using (Play play = Play.Party())
        {
            // Two wolves keep the battle going long enough for several attempts to run.
            StartBattle(play, 1, 1);
            string seen = "";
            // Up to 10 attempts, each followed by 3.5 seconds of waiting. The screens are
            // collected so that the success line is caught even if it has gone by the end.
            for (int tries = 0; tries < 10 && PlayersTurn(play); tries++)
            {
                play.Do("click Panel-PlayerBattle/Button-Run", "wait 3.5");
                seen += play.Screen();
            }
            Assert.False(MasterManager.Instance.battleMode);
            Assert.True(MasterManager.Instance.runFromBattle);
            Assert.Contains("Chat_RunFromBattleSuccess_1".Get("Chat"), seen);
            Assert.Contains("BattleManager_RanFromBattle".Get("Interface"), play.Screen());
            // A successful run clears all monsters from the battle.
            Assert.Empty(GameManager.Instance.monsters);
            Assert.Equal("", play.Errors);
        }
    }

    // Victory
    [Fact]
    public void VictorySharesTheExperienceAddsTheGoldAndLevelsUp()
    {
        using (Play play = Play.Party())
        {
            Character warrior = Player(0), cleric = Player(1);
            // At 90 experience, the next 30 or more points take the warrior past 100.
            warrior.experience = warrior.experienceTarget = 90;
            int gold = GameManager.Instance.gold;
            StartBattle(play, 0);
            FightOut(play);
            play.Do("wait 3");
            string screen = play.Screen();
            Assert.Contains("experience: 30 ", screen);
            // The rat is level 1: half of that is 0.5, rounded up to 1.
            Assert.Contains("gold: & 1", screen);   // half the rat's level, rounded up
            // Closing the victory panel and waiting lets the rewards apply.
            play.Do("click Panel-Victory/Button-Close", "wait 5");
            Assert.Equal(gold + 1, GameManager.Instance.gold);
            Assert.Equal(2, warrior.level);
            Assert.Equal(1, warrior.skillPoints);
            // 30 plus 10% is 33, and 90 + 33 = 123. Crossing 100 raises the warrior to level 2,
            // gives one skill point and keeps the 23 that are left over.
            Assert.Equal(90 + 33 - 100, warrior.experienceTarget);   // the Nerd's passive: +10%
            // The cleric gets no bonus, so a fresh 30 is kept.
            Assert.Equal(30, cleric.experienceTarget);
            Assert.Equal("", play.Errors);
        }
    }

    // Defeat and game over
    [Fact]
    public void DefeatWithoutGoldEndsInGameOverWhoseContinueRevivesTheParty()
    {
        using (Play play = Play.Party())
        {
            foreach (Character p in GameManager.Instance.players.Values)
            {
                // One HP each against three wolves all but ensures defeat. Setting 50 experience
                // lets the test check that Continue clears it.
                p.hp = p.hpTarget = 1;
                p.experience = p.experienceTarget = 50;
            }
            // 5 gold is below the 10 a level-1 resurrection costs, as the next test shows, which
            // leads to game over.
            GameManager.Instance.gold = 5;
            StartBattle(play, 1, 1, 1);
            FightOut(play);
            play.Do("wait 2");
            Assert.Contains("Panel-Defeat", play.Screen());
            play.Do("click Panel-Defeat/Button-Close", "wait 1");
            Assert.False(MasterManager.Instance.battleMode);

            // Tapping the dead warrior's chair opens the game-over panel instead of the
            // resurrection offer.
            play.Do("click Panel-Scene/Chair0");
            Assert.Contains("[Panel-GameOver/Button-Continue]", play.Screen());
            play.Do("click Panel-GameOver/Button-Continue");
            play.Answer("Yes");
            play.Do("wait 2");
            // After Continue, every player must be alive with 1 HP and no experience, the party
            // must be back in town, and the gold must be untouched.
            Assert.All(GameManager.Instance.players.Values, p =>
            {
                Assert.False(p.isDead);
                Assert.Equal(1, p.hpTarget);
                Assert.Equal(0, p.experienceTarget);
            });
            Assert.Equal("Place_Town", GameManager.Instance.place);
            Assert.Equal(5, GameManager.Instance.gold);
            Assert.Equal("", play.Errors);
        }
    }

    // Resurrection for gold
    [Fact]
    public void TappingADeadPlayersChairResurrectsForGold()
    {
        using (Play play = Play.Party())
        {
            Character cleric = Player(1);
            cleric.isDead = true;
            cleric.hp = cleric.hpTarget = 0;
            // The wait lets the death register before the chair is tapped.
            play.Do("wait 1", "click Panel-Scene/Chair1");
            Assert.Contains("&[000000]10?", play.Screen());   // level 1: 10 gold
            play.Answer("Yes");
            play.Do("wait 1");
            Assert.False(cleric.isDead);
            Assert.Equal(1, cleric.hpTarget);
            // Paying 10 leaves 90 gold, so the party starts with 100 here.
            Assert.Equal(90, GameManager.Instance.gold);

            cleric.isDead = true;
            cleric.hp = cleric.hpTarget = 0;
            Item charm = GameLibrary.Instance.items.Single(i => i.name == "Ring");
            // This changes the library's ring itself, which halves the price: 10 becomes 5.
            charm.lessResurectCost = 0.5f;
            cleric.equippedItems[0] = charm;
            // With 4 gold against a price of 5, confirming fails. The cleric stays dead, no gold
            // is taken, and an alert offering Button-GetGold opens.
            GameManager.Instance.gold = 4;
            play.Do("wait 1", "click Panel-Scene/Chair1");
            Assert.Contains("&[000000]5?", play.Screen());   // half price
            play.Answer("Yes");
            play.Do("wait 1");
            Assert.True(cleric.isDead);
            Assert.Equal(4, GameManager.Instance.gold);
            Assert.Contains("[" + Play.OpenAlert() + "/Button-GetGold]", play.Screen());
            Assert.Equal("", play.Errors);
        }
    }

    // Elites and bosses
    [Fact]
    public void AnEliteMetOnTheRoadBringsItsMinions()
    {
        using (Play play = Play.Party())
        {
            // With the chief as the forest's only monster, any encounter there must be the elite.
            GameLibrary.Instance.GetPlace("Place_Forest").monsters = new List<string> { "MonsterGoblinChief" };
            GameManager.Instance.extraLucky = -30;   // the dice always call for an encounter
            // Opens the map, picks the forest, travels and waits out the journey; the Ok then
            // dismisses the encounter notice.
            play.Do("key M", "click Panel-Master/Button-Map", "click Panel-Map/Panel-MapScroll/Scrollable/Nest/Forest/icon", "click Panel-Map/Button-Travel", "wait 6");
            play.Answer("Ok");
            play.Do("wait 1");
            Assert.True(MasterManager.Instance.battleMode);
            List<string> names = GameManager.Instance.monsters.OrderBy(m => m.Key).Select(m => m.Value.name).ToList();
            Assert.Equal("MonsterGoblinChief", names[0]);
            // The chief takes slot 0, followed by one to three goblins.
            Assert.InRange(names.Count, 2, 4);
            Assert.All(names.Skip(1), n => Assert.Equal("MonsterGoblin", n));
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ACallingEliteSummonsAMinionIntoTheBattle()
    {
        using (Play play = Play.Party("Place_Forest"))
        {
            // These edits change the library's chief itself, and StartBattle then adds it as the
            // forest's #1.
            MonsterCharacter chief = (MonsterCharacter)GameLibrary.Instance.GetMonster("MonsterGoblinChief");
            chief.level = 10;   // lives long enough to call, and only calls
            chief.monsterSkills.RemoveAll(k => !k.summonMinion);
            GameManager.Instance.playerHP = 500;   // and the party stands it
            foreach (Character p in GameManager.Instance.players.Values)
                p.hp = p.hpTarget = p.maxHP;
            StartBattle(play, 1);
            // Up to 20 rounds, each attacking the chief in slot 0, stopping as soon as a second
            // monster appears or the battle ends.
            for (int turns = 0; turns < 20 && GameManager.Instance.monsters.Count == 1 && PlayersTurn(play); turns++)
                play.Do("click Panel-Scene/MonsterSlot0");
            Assert.Equal(2, GameManager.Instance.monsters.Count);
            // The minion takes the next free slot, 1; it joins the initiative list and its name
            // appears on the order panel.
            Character minion = GameManager.Instance.monsters[1];
            Assert.Equal("MonsterGoblin", minion.name);
            Assert.Contains(minion, BattleManager.Instance.initiativeRoll);
            Assert.Contains(minion.charName, string.Join(" ", ScreenHelper.Instance.GetScreen("Panel-BattleOrder").GetComponentsInChildren<UILabel>().Select(l => l.text)));
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ABossFightPlaysBossMusicAndItsLootGoesToTheStash()
    {
        using (Play play = Play.Party())
        {
            // As in AGiantTakesTheRoomOfTwo, the dragon becomes list item #2.
            GameManager.Instance.placeGO.monsters.Add("MonsterDragon");
            StartBattle(play, 2);
            play.Do("wait 1");
            // Some AudioSource in the scene must hold the boss clip once the fight starts.
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip.name == "music_boss");
            // With one HP left, the dragon falls to the first hit.
            GameManager.Instance.monsters[0].hpTarget = 1;
            FightOut(play);
            play.Do("wait 3");
            // Single asserts that exactly one item dropped.
            Item loot = BattleManager.Instance.itemsDropped.Single();
            Assert.Contains("itemName: x1 " + loot.itemName, play.Screen());
            Assert.True(GameManager.Instance.itemStash.ContainsKey(loot));
            Assert.Equal("", play.Errors);
        }
    }

    // The rules
    [Fact]
    public void DamageDependsOnItsTypeAndTheResistances()
    {
        using (Play play = Play.Party())
        {
            Character cleric = Player(1);
            cleric.armorIndex = 2;   // Robe_Holy: 10% against magic and divine
            GameManager.Instance.playerHP = 100;
            cleric.hp = cleric.hpTarget = cleric.maxHP;
            int full = cleric.maxHP;
            // Physical damage goes through in full: 20.
            cleric.Damage(20, DamageType.Physical);
            Assert.Equal(full - 20, cleric.hpTarget);
            // The robe cuts magical damage by 10%, so 20 becomes 18: 20 + 18 = 38.
            cleric.Damage(20, DamageType.Magical);
            Assert.Equal(full - 38, cleric.hpTarget);
            cleric.Immune(2);
            // Nature damage of 20 is halved to 10: 38 + 10 = 48.
            cleric.Damage(20, DamageType.Nature);
            Assert.Equal(full - 48, cleric.hpTarget);   // immune: half
            // Immune(0) ends the immunity before the weakness is tested.
            cleric.Immune(0);
            GameManager.Instance.playerResistNature = -0.5f;
            // A resistance of -0.5 raises 10 to 15: 48 + 15 = 63.
            cleric.Damage(10, DamageType.Nature);
            Assert.Equal(full - 63, cleric.hpTarget);   // weak against it: more
            // Damage beyond the remaining HP stops hpTarget at 0 and marks the player dead.
            cleric.Damage(full, DamageType.Physical);
            Assert.Equal(0, cleric.hpTarget);
            Assert.True(cleric.isDead);
        }
    }

    [Fact]
    public void ASleepingTargetTakesACriticalHitAndWakesUp()
    {
        using (Play play = Play.Party())
        {
            BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster("MonsterWolf"));
            Character wolf = GameManager.Instance.monsters[0], cleric = Player(1);
            // With no lucky criticals and no damage range, a plain hit deals exactly the attack
            // value.
            GameManager.Instance.playerCritical = -1;   // no lucky criticals
            cleric.dmgRange = 0;
            int full = wolf.maxHP;
            cleric.AttackTarget(wolf, 0, "", DamageType.Physical);
            Assert.Equal(full - cleric.attack, wolf.hpTarget);
            wolf.Sleep(2);
            // A sleeping target takes triple damage, and the hit wakes it: its sleeping counter
            // drops to 0.
            cleric.AttackTarget(wolf, 0, "", DamageType.Physical);
            Assert.Equal(full - 3 * cleric.attack, wolf.hpTarget);
            Assert.Equal(0, wolf.sleeping);

            Character chief = GameLibrary.Instance.GetMonster("MonsterGoblinChief");
            BattleManager.Instance.AddMonster(chief);
            // The chief is an elite; both Sleep and Stun leave its counters at 0.
            GameManager.Instance.monsters[1].Sleep(2);
            GameManager.Instance.monsters[1].Stun(2);
            Assert.Equal(0, GameManager.Instance.monsters[1].sleeping + GameManager.Instance.monsters[1].stunned);   // elites shrug it off
        }
    }

    [Fact]
    public void StunnedAndSleepingCharactersLoseTheirTurn()
    {
        using (Play play = Play.Party())
        {
            // The wolf is added straight to the battle without the battle screen, and its actions
            // are started by hand.
            BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster("MonsterWolf"));
            Character wolf = GameManager.Instance.monsters[0];
            int[] before = GameManager.Instance.players.Values.Select(p => p.hpTarget).ToArray();
            // A one-turn stun must cost the wolf exactly one action and then reset to 0.
            wolf.Stun(1);
            wolf.StartCoroutine(wolf.TakeAction());
            play.Do("wait 3");
            Assert.Equal(before, GameManager.Instance.players.Values.Select(p => p.hpTarget).ToArray());
            Assert.Equal(0, wolf.stunned);
            wolf.Sleep(1);
            wolf.StartCoroutine(wolf.TakeAction());
            play.Do("wait 3");
            Assert.Equal(before, GameManager.Instance.players.Values.Select(p => p.hpTarget).ToArray());
            // The skills are cleared before the wolf's third action; the test then expects some
            // player's HP to change.
            wolf.skills.Clear();
            wolf.StartCoroutine(wolf.TakeAction());
            play.Do("wait 3");
            Assert.NotEqual(before, GameManager.Instance.players.Values.Select(p => p.hpTarget).ToArray());   // awake, it bites
        }
    }

    [Fact]
    public void MonstersAimAtTheMostExposedPlayer()
    {
        using (Play play = Play.Party())
        {
            BattleManager.Instance.AddMonster(GameLibrary.Instance.GetMonster("MonsterWolf"));
            Character wolf = GameManager.Instance.monsters[0], warrior = Player(0), cleric = Player(1);
            wolf.skills.Clear();
            // Raising playerHP and refilling everyone keeps five bites from killing anyone.
            GameManager.Instance.playerHP = 500;
            foreach (Character p in GameManager.Instance.players.Values)
                p.hp = p.hpTarget = p.maxHP;
            Buff taunting = new GameObject("buff-Taunting").AddComponent<Buff>();
            // The huge aggro, kept for ten turns, puts the cleric far ahead as the wolf's target.
            taunting.aggro = 100000;
            taunting.timer = 10;
            taunting.Activate(cleric, null);
            // Five actions with a two-second wait each; the warrior must stay untouched while the
            // cleric is hit.
            for (int i = 0; i < 5; i++)
            {
                wolf.StartCoroutine(wolf.TakeAction());
                play.Do("wait 2");
            }
            Assert.Equal(warrior.maxHP, warrior.hpTarget);
            Assert.True(cleric.hpTarget < cleric.maxHP);
        }
    }

    [Fact]
    public void ABuffLastsItsTimerInTurnsThenGoes()
    {
        using (Play play = Play.Party("Place_Forest"))
        {
            Character warrior = Player(0);
            warrior.skills.ForEach(k => k.level = 1);
            // Raising the library goblin to level 10 keeps the battle going for all three of the
            // warrior's later turns.
            GameLibrary.Instance.GetMonster("MonsterGoblin").level = 10;
            GameManager.Instance.playerHP = 500;
            foreach (Character p in GameManager.Instance.players.Values)
                p.hp = p.hpTarget = p.maxHP;
            int attack = warrior.attack;
            StartBattle(play, 0);
            while (PlayersTurn(play) && !warrior.myTurn)
                play.Do("click Panel-Scene/MonsterSlot0");
            // Skill #2 is War Cry.
            play.Do("click Panel-PlayerBattle/Button-UseSkill", "click Panel-PlayerUseSkill/nest/ListItem-Skill(Clone)#2", "wait 1");
            Assert.Equal(attack + 3, warrior.attack);   // War Cry: 2 turns
            var seen = new List<int>();
            // Each pass attacks once, skips ahead to the warrior's next turn and records the
            // attack bonus. The bonus is there at the start of the next two turns and gone by the
            // third.
            for (int turns = 0; turns < 3; turns++)
            {
                play.Do("click Panel-Scene/MonsterSlot0");
                while (PlayersTurn(play) && !warrior.myTurn)
                    play.Do("click Panel-Scene/MonsterSlot0");
                seen.Add(warrior.attack - attack);
            }
            Assert.Equal(new[] { 3, 3, 0 }, seen);
            Assert.Empty(warrior.buffs);
            Assert.Equal("", play.Errors);
        }
    }

    [Fact]
    public void ExperienceAndGoldFallForWeakMonstersAndRiseWithTheGroup()
    {
        using (Play play = Play.Party())
        {
            // At level 6, the party is four levels above the level-2 wolves.
            foreach (Character p in GameManager.Instance.players.Values)
                p.level = 6;
            int gold = GameManager.Instance.gold;
            StartBattle(play, 1, 1);
            FightOut(play);
            play.Do("wait 3");
            string screen = play.Screen();
            // 75 less 10% is 67.5; two wolves give 135; plus 10% gives 148.5, which is shown as
            // 148.
            Assert.Contains("experience: 148 ", screen);   // 2 x (75 less 10%: four levels below the party), +10% for two
            Assert.Contains("groupBonus: +10% ", screen);
            Assert.Contains("gold: & 1", screen);
            play.Do("click Panel-Victory/Button-Close", "wait 1");
            Assert.Equal(gold + 1, GameManager.Instance.gold);
            // The cleric has no experience bonus, so it gets the shared 148 unchanged.
            Assert.Equal(148, Player(1).experienceTarget);
        }
    }
}
