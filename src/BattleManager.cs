/*
 * Runs turn-based battles as a scene singleton. Monsters are placed into numbered slots by
 * AddMonster. A fight starts either directly through StartBattle or through RandomEncounter, which
 * first fills the slots from the current place. The BattleMode coroutine then rolls a turn order
 * into initiativeRoll, moves currentTurn forward with NextTurn, and waits for each living
 * character's TakeAction coroutine. It settles the outcome as a retreat, a victory with
 * experience, gold and item rewards, or a defeat. Shared state lives in GameManager (players,
 * monsters, monsterSlots) and MasterManager (battleMode, runFromBattle, isAvailable), so taps and
 * additions behave differently while battleMode is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Turn order for the current battle, sorted by descending auxInitiative in RollInitiative;
    /// monsters added mid-battle are appended at the end without a roll.
    /// </summary>
    public List<Character> initiativeRoll;

    /// <summary>
    /// Items granted at the end of a victory, both quest items and random prizes; recreated empty
    /// at the start of each BattleMode run and handed to the victory screen.
    /// </summary>
    public List<Item> itemsDropped;

    /// <summary>
    /// Index into initiativeRoll of the character acting now; BattleMode sets it to -1 so that the
    /// first NextTurn lands on index 0.
    /// </summary>
    private int currentTurn = 0;

    public static BattleManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Set in Awake, so Instance is null until this component has awoken, and a later-awakened
    /// instance replaces an earlier one.
    /// </summary>
    private static BattleManager instance;
    void Awake()
    {
        BattleManager.instance = this;
    }
    public void StartBattle()
    {
        // Fights whatever monsters are already in GameManager.monsters; unlike
        // StartRandomEncounter, it neither clears nor adds monsters.
        StartCoroutine(BattleMode());
    }
    void EndBattle()
    {
        MasterManager.Instance.battleMode = false;
    }
    /// <summary>
    /// Builds the order from all players and monsters, dead or alive, and scales each initiative by
    /// a random integer from 0 to 99. Example: initiative 5 with roll 40 gives 200, while
    /// initiative 3 with roll 90 gives 270, so the second character acts first; the comparator
    /// subtracts c1 from c2 to sort highest first.
    /// </summary>
    void RollInitiative()
    {
        initiativeRoll = new List<Character>();
        initiativeRoll.AddRange(GameManager.Instance.players.Values);
        initiativeRoll.AddRange(GameManager.Instance.monsters.Values);
        initiativeRoll.ForEach((c1) =>
        {
            c1.auxInitiative = c1.initiative * Random.Range(0, 100);
        }
        );
        initiativeRoll.Sort((Character c1, Character c2) => { return c2.auxInitiative - c1.auxInitiative; });
    }
    void NextTurn()
    {
        // Advances with wraparound: with 4 entries, currentTurn 3 becomes Repeat(4, 4) = 0, and -1
        // becomes 0; the loop below skips dead entries and stops only on a living one.
        currentTurn = Mathf.RoundToInt(Mathf.Repeat(currentTurn + 1, initiativeRoll.Count));
        while (initiativeRoll[currentTurn].isDead)
        {
            currentTurn = Mathf.RoundToInt(Mathf.Repeat(currentTurn + 1, initiativeRoll.Count));
        }

    }
    public void AddMonster(Character character)
    {
        // Places the monster in the slot chosen by Helper.AvailableMonsterSlot.
        AddMonster(character, Helper.AvailableMonsterSlot());
    }
    public void AddMonster(Character monsterChar, int position)
    {
        if (monsterChar == null)
        {
            return;
        }
        // At most 7 monsters when canFight7Monsters is set, otherwise 5; a monster beyond the cap
        // is silently not added.
        int monsterMaxCount = MasterManager.Instance.canFight7Monsters ? 7 : 5;
        if (GameManager.Instance.monsters.Count < monsterMaxCount)
        {
            Character newMonster = ((GameObject)Instantiate(monsterChar.gameObject)).GetComponent<Character>();
            // Each monster is a fresh copy of the template, renamed to the template's object name
            // so the clone suffix Unity appends is dropped.
            newMonster.name = monsterChar.gameObject.name;
            newMonster.position = position;
            newMonster.isDead = false;
            UISprite sprite = newMonster.GetComponentInChildren<UISprite>();
            sprite.spriteName = newMonster.spriteName + "-idle-1";
            sprite.MakePixelPerfect();
            // position is both the dictionary key and the index into monsterSlots; Dictionary.Add
            // throws if that key is already present.
            GameManager.Instance.monsters.Add(position, newMonster);
            newMonster.transform.parent = GameManager.Instance.monsterSlots[newMonster.position].transform.parent;
            newMonster.transform.localScale = Vector3.one * 3;
            // Drawn at three times scale, 96 units below its slot and 2 units along negative z.
            newMonster.transform.localPosition = GameManager.Instance.monsterSlots[newMonster.position].transform.localPosition + (Vector3.down * 96) + (Vector3.back * 2);
            GameManager.Instance.monsterSlots[newMonster.position].gameObject.SetActiveRecursively(true);
            GameManager.Instance.monsterSlots[newMonster.position].GetComponent<UISprite>().enabled = true;
            // During a battle the newcomer joins the end of the current order and the order panel
            // is told to refresh; outside a battle it is picked up by the next RollInitiative.
            if (MasterManager.Instance.battleMode)
            {
                initiativeRoll.Add(newMonster);
                ScreenHelper.Instance.GetScreen("Panel-BattleOrder").SendMessage("UpdateOrder");
            }



        }
    }
    /// <summary>
    /// Destroys every monster object, empties the dictionary and hides all slot sprites; BattleMode
    /// and RandomEncounter both call it, so any code that reads monster counts must run before it.
    /// </summary>
    public void ClearMonsters()
    {
        foreach (Character m in GameManager.Instance.monsters.Values)
        {
            if (m.gameObject)
            {
                Object.Destroy(m.gameObject);
            }
        }
        GameManager.Instance.monsters.Clear();
        GameManager.Instance.monsterSlots.ForEach((obj) =>
        {
            obj.GetComponent<UISprite>().enabled = false;
        });

    }
    /// <summary>
    /// In battle, tapping a living monster starts target choice through MessageChooseMonster.
    /// Outside battle, the tap removes that monster; isGiant is read before the object is destroyed
    /// so the battle panel can be told what kind was removed.
    /// </summary>
    public void MonsterTap(int index)
    {
        if (MasterManager.Instance.battleMode)
        {
            if (!GameManager.Instance.monsters[index].isDead)
            {
                new MessageChooseMonster(index);
            }
        }
        else
        {
            bool isGiant = GameManager.Instance.monsters[index].isGiant;
            Object.Destroy(GameManager.Instance.monsters[index].gameObject);
            GameManager.Instance.monsters.Remove(index);
            ScreenHelper.Instance.GetScreen("Panel-Battle").SendMessage("RemovedMonster", isGiant);
        }
    }
    public void PlayerTap(int index)
    {
        // Outside battle mode, player taps do nothing.
        if (MasterManager.Instance.battleMode)
        {
            new MessageChoosePlayer(index);
        }
    }

    public void StartRandomEncounter(string arrivingAt)
    {
        StartCoroutine(RandomEncounter(arrivingAt));
    }
    /// <summary>
    /// Keeps MasterManager unavailable for the whole encounter, from clearing old monsters to the
    /// end of BattleMode. Only after that does it report arrival to the current quest, and only
    /// when arrivingAt is non-empty.
    /// </summary>
    public IEnumerator RandomEncounter(string arrivingAt)
    {
        ClearMonsters();
        MasterManager.Instance.isAvailable = false;
        yield return new WaitForSeconds(1f);
        List<Character> monsterList = GameLibrary.Instance.GetCurrentPlace().GetMonsters();
        // Random.Range with integer bounds excludes the upper bound, so every drawn index is
        // inside the list.
        Character monsterToPut = monsterList[UnityEngine.Random.Range(0, monsterList.Count)];
        // An elite is placed once, and then its minions fill the group if minionType names one; an
        // elite without minions fights alone.
        if (monsterToPut.isElite)
        {
            Instance.AddMonster(monsterToPut);
            string minionType = monsterToPut.GetComponent<MonsterCharacter>().minionType;
            if (minionType.Length > 0)
            {
                monsterToPut = GameLibrary.Instance.GetMonster(minionType);
            }
            else
            {
                monsterToPut = null;
            }
        }
        if (monsterToPut != null)
        {
            // Range(1, 4) yields 1, 2 or 3 copies, and the cap in AddMonster can still reject some
            // of them.
            for (int i = 0, count = Random.Range(1, 4); i < count; i++)
            {
                Instance.AddMonster(monsterToPut);
            }
        }
        yield return StartCoroutine(Instance.BattleMode());

        if (GameManager.Instance.currentQuest != null && arrivingAt.Length > 0)
        {
            GameManager.Instance.currentQuest.ArrivingAt(arrivingAt);
        }
        MasterManager.Instance.isAvailable = true;
    }
    public IEnumerator BattleMode()
    {
        MasterManager.Instance.runFromBattle = false;
        MasterManager.Instance.battleMode = true;
        // Status effects and end-of-battle markers on players are reset first so that nothing
        // carries over from a previous fight.
        foreach (Character p in GameManager.Instance.players.Values)
        {
            p.Stun(0);
            p.Immune(0);
            p.Sleep(0);
            p.Confused(0);
            p.levelUpNotice = false;
            p.deathMark = false;
        }
        // The flag is set when any monster's class is a boss, when slot 0 holds the current
        // quest's elite battle target, or when the current dungeon room names a boss. The same
        // flag later doubles rewards and forces an equipment prize.
        bool isBoss = new List<Character>(GameManager.Instance.monsters.Values).Exists((obj) => { return obj.characterClass.isBoss; });
        if (GameManager.Instance.currentQuest != null && GameManager.Instance.currentQuest.battle.Count > 0 && GameManager.Instance.currentQuest.battle[0] != null && GameManager.Instance.currentQuest.battle[0].isElite && GameManager.Instance.monsters.ContainsKey(0) && GameManager.Instance.monsters[0].charName == GameManager.Instance.currentQuest.battle[0].charName)
        {
            // We have a "boss" in the escort mission, so we are gonna play boss battle music
            isBoss = true;
        }
        else if (GameLibrary.Instance.GetCurrentPlace().elements.isDungeon && GameLibrary.Instance.GetCurrentPlace().GetComponent<Dungeon>().currentRoom.bossName.Length > 0)
        {
            isBoss = true;
        }

        if (isBoss)
        {
            MediaLibrary.Instance.PlayMusic("music_boss");
        }
        else
        {
            MediaLibrary.Instance.PlayMusic("music_battle");
        }
        RollInitiative();
        itemsDropped = new List<Item>();
        ScreenHelper.Instance.GetScreen("Panel-BattleOrder").SetActiveRecursively(true);
        // -1 makes the first NextTurn pick index 0, the highest roll.
        currentTurn = -1;
        // Rechecked after every finished action: the fight ends when either side has no one alive
        // or when runFromBattle is set.
        while (GameManager.Instance.MonstersAlive() > 0 && GameManager.Instance.PlayersAlive() > 0 && !MasterManager.Instance.runFromBattle)
        {
            if (AlertWindow.alertCount <= 0)
            {
                NextTurn();
                // Each turn waits for the acting character's own TakeAction coroutine to finish
                // before the loop condition is checked again.
                yield return StartCoroutine(initiativeRoll[currentTurn].TakeAction());
            }
            else
            {
                // While an alert is being shown, we wait
                yield return 1;
            }
        }
        ScreenHelper.Instance.GetScreen("Panel-BattleOrder").SetActiveRecursively(false);
        // This way we make sure we won't have "phantom" characters after battle mode.
        foreach (Character player in GameManager.Instance.players.Values)
        {
            if (player.deathMark)
            {
                player.isDead = true;
                player.hpTarget = 0;
                player.deathMark = false;
            }
        }
        ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").SetActiveRecursively(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").SetActiveRecursively(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").SetActiveRecursively(false);
        ScreenHelper.Instance.GetScreen("Panel-PlayerUseSkill").SetActiveRecursively(false);
        // Exactly one outcome runs. Retreat takes priority even with everyone alive; otherwise it
        // is a victory while any player lives, and a defeat if none does.
        if (MasterManager.Instance.runFromBattle)
        {
            Helper.Alert("BattleManager_RanFromBattle_Title".Get("Interface"), "BattleManager_RanFromBattle".Get("Interface"));
        }
        // If players are alive, a victory
        else if (GameManager.Instance.PlayersAlive() > 0)
        {
            yield return new WaitForSeconds(2f);
            float expGained, goldGained;
            expGained = 0f;
            goldGained = 0;
            int treasure = 0;
            int monsterLevelAvg = 0;

            foreach (Character monster in GameManager.Instance.monsters.Values)
            {
                float monsterExp = 0;
                float monsterGold = 0;

                monsterLevelAvg += monster.Level;
                // Monsters more than 2 levels below the party average lose 10% of their exp per
                // levelDiff point. Example: party average 10 and monster level 5 give (10-5-2)*0.6
                // = 1.8, which rounds to levelDiff 2. Exp 30+4*45 = 210 then drops by 42 to 168,
                // and gold is ceil(2.5-2) = 1.
                int levelDiff = Mathf.Max(Mathf.RoundToInt((GameManager.Instance.levelAvg - monster.Level - 2) * 0.6f), 0);

                monsterExp += 30 + ((monster.Level - 1) * 45);
                // Decrease the exp should the monster have levelDiff less level than your party.
                monsterExp = Mathf.Max(monsterExp - (monsterExp * levelDiff * 0.1f), 1);
                monsterGold += Mathf.Max(Mathf.CeilToInt(monster.Level * 0.5f - levelDiff), 0);

                // Elites double exp and gold. A 20% chance then adds treasure from level/2 up to
                // 2*level-1; it is added after the doubling and also shown separately on the
                // victory screen.
                if (monster.isElite)
                {
                    monsterExp *= 2;
                    monsterGold *= 2;
                    if (Random.Range(0f, 1f) < 0.2f)
                    {
                        int found = Random.Range(monster.Level / 2, monster.Level * 2);
                        treasure += found;
                        monsterGold += found;
                    }
                    Achievement.report("knightspp.achievement.elitekill");
                }

                Quest currQuest = GameManager.Instance.currentQuest;

                // A kill of the quest's target monster, in the quest's place while the quest is
                // started, scales rewards by the quest bonus and counts toward CurrentHowMany.
                if (currQuest != null && currQuest.hasMonster && currQuest.monster != null && currQuest.monster.charName == monster.charName && currQuest.questState == QuestState.Started && currQuest.wherePlaceName == GameManager.Instance.place)
                {
                    monsterExp *= 1 + GameManager.Instance.currentQuest.increaseExperience;
                    monsterGold *= 1 + GameManager.Instance.currentQuest.increaseGold;

                    GameManager.Instance.currentQuest.CurrentHowMany++;
                }

                if (currQuest != null && currQuest.hasItem && currQuest.monstersThatDrop.Contains(monster.name)
                    && currQuest.questState == QuestState.Started && currQuest.wherePlaceName == GameManager.Instance.place)
                {
                    // Every time we kill a monster that drops that item, we have a random chance of it dropping. This chance doesn't apply in the last dungeon.
                    if (Random.Range(0f, 1f) < 0.7f || GameLibrary.Instance.GetCurrentPlace().elements.isDungeon)
                    {
                        GameManager.Instance.AddItemToStash(currQuest.item);
                        itemsDropped.Add(currQuest.item);
                    }

                }

                expGained += monsterExp;
                goldGained += monsterGold;
                if (monster.gameObject.name.Contains("Dragon"))
                {
                    Achievement.report("knightspp.achievement.dragon");
                }
            }
            // Integer average over all monsters in the dictionary, used only as the level for
            // random prize items.
            monsterLevelAvg /= GameManager.Instance.monsters.Count;
            if (isBoss)
            {
                goldGained *= 2;
                expGained *= 2;
            }
            // Group bonus of 10% per monster beyond the first: 4 monsters give x1.3, matching the
            // (count-1)*10 percentage sent to the victory screen. Gold then gains
            // RoundToInt(count/2), which is 2 for 4 monsters.
            expGained *= 1 + (GameManager.Instance.monsters.Count - 1) * 0.1f;
            goldGained *= 1 + (GameManager.Instance.monsters.Count - 1) * 0.1f;

            goldGained += Mathf.RoundToInt(GameManager.Instance.monsters.Count / 2f);

            expGained *= 1 + GameManager.Instance.extraXP;
            goldGained *= 1 + GameManager.Instance.extraGold;

            // Random prizes are rolled only when no quest item dropped, and a single draw r
            // decides. With 3 monsters and no item-find bonus, r < 0.3 gives equipment (always,
            // for a boss), 0.3 <= r < 0.6 gives a usable, and anything higher gives nothing.
            if (itemsDropped.Count == 0)
            {
                // Random items
                float r = Random.Range(0f, 1f);
                if (r < (0.1f + GameManager.Instance.increaseItemFind) * GameManager.Instance.monsters.Count || isBoss)
                {
                    Item newEquip = GameManager.Instance.RandomPrizeItem(ItemType.Equipment, monsterLevelAvg);
                    // The result is tested as a Unity object, so when no item comes back, nothing
                    // is added.
                    if (newEquip)
                    {
                        itemsDropped.Add(newEquip);
                    }
                }
                else if (r < (0.2f + GameManager.Instance.increaseItemFind) * GameManager.Instance.monsters.Count)
                {
                    Item newUsable = GameManager.Instance.RandomPrizeItem(ItemType.Usable, monsterLevelAvg);
                    if (newUsable)
                    {
                        itemsDropped.Add(newUsable);
                    }
                }
            }

            MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
            ScreenHelper.Instance.GetScreen("Panel-Victory").GetComponent<VictoryScreen>()
            .SetScreen(Mathf.FloorToInt(expGained).ToString(), ((GameManager.Instance.monsters.Count - 1) * 10).ToString("0"),
                                Mathf.FloorToInt(goldGained), treasure, itemsDropped);
            // Rewards are applied only after the victory panel is closed; until then the loop
            // yields one frame at a time.
            while (ScreenHelper.Instance.GetScreen("Panel-Victory").active)
            {
                yield return 1;
            }
            GameManager.Instance.DistributeExp(Mathf.FloorToInt(expGained));
            GameManager.Instance.GainGold(Mathf.FloorToInt(goldGained));
            ChatManager.Instance.RandomChat(ChatCategory.BattleEnded, 0.2f);
            if (GameManager.Instance.monsters.Count == 7)
            {
                Achievement.report("knightspp.achievement.monsters7");
            }
        }
        // Ops, game over
        else
        {

            yield return new WaitForSeconds(1f);
            MediaLibrary.Instance.PlayMusic("music_defeat", false);
            ScreenHelper.Instance.GetScreen("Panel-Defeat").SetActiveRecursively(true);
            // Waits frame by frame until the defeat panel is closed.
            while (ScreenHelper.Instance.GetScreen("Panel-Defeat").active)
            {
                yield return 1;
            }
            if (GameManager.Instance.isInitialQuestNotCompleted())
            {
                Achievement.report("knightspp.achievement.rats");
            }
        }
        // Teardown shared by all three outcomes: it restores the place music, advances the
        // campaign duration, and clears turn state, statuses and buffs on every player.
        MediaLibrary.Instance.PlayMusicFromPlace(true);
        GameManager.Instance.IncreaseCampaignDuration(1);
        foreach (Character c in GameManager.Instance.players.Values)
        {
            c.SendMessage("StopCover");
            c.myTurn = false;
            c.Stun(0);
            c.Immune(0);
            c.Sleep(0);
            c.Confused(0);
            // Buffs are deactivated from a copy so the loop stays valid even if Deactivate removes
            // the buff from c.buffs.
            var bs = new List<Buff>(c.buffs);
            foreach (Buff b in bs)
            {
                b.Deactivate();
            }
        }
        // Counted before ClearMonsters empties the dictionary; after a retreat, only monsters
        // already dead are counted.
        int monstersKilled = GameManager.Instance.monsters.Count - GameManager.Instance.MonstersAlive();
        if (monstersKilled > 0)
        {
            Score.reportAdd("knightspp.leaderboard.monsters", monstersKilled);
        }
        ClearMonsters();
        // Some tired dude
        if (GameManager.Instance.players.Count > GameManager.Instance.PlayersAlive())
        {
            // Chats when at least one player ended the battle dead.
            ChatManager.Instance.RandomChat(ChatCategory.TooTired, 0.2f);
        }
        // Characters are saved before EndBattle turns battleMode off.
        SaveManager.Instance.SaveCharacters();
        EndBattle();
    }
}
