// Stands in for the game's prefabs (GameLibrary's inspector lists): the plainest content the whole game runs on,
// made as prefab assets each boot. Names are the Language keys the game looks them up by.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the content prefabs that every scene shares. Build makes each prefab once and stores it in
/// these statics, and Fill gives each GameLibrary its own copies of the lists but the same prefabs.
/// Build has to run before Fill, because copying a null list throws.
/// </summary>
public static class Content
{
    /// <summary>
    /// This is the only campaign, and Build assigns it last. Places and quests have no static list
    /// of their own, so they can only be reached through it.
    /// </summary>
    public static Campaign campaign;
    /// <summary>
    /// Positions in monsters matter: Build reads monsters[4], [0], [2] and [3] by index, so
    /// reordering the initializer changes which prefab gets those settings.
    /// </summary>
    public static List<Character> monsters, players;
    public static List<CharacterClass> classes;
    public static List<Item> items;
    public static List<Goodie> goodies;

    /// <summary>
    /// Builds in dependency order: skills before the classes and monsters that hold them, items
    /// before the classes' gear, monsters before the quests' battles, and places and quests before
    /// the campaign. Each Make call creates a new prefab, so a second call replaces every list with
    /// a fresh set of objects.
    /// </summary>
    public static void Build()
    {
        // Skills: the players' passives, the classes' four each (learned with skill points), the monsters'
        Skill nerd = MakeSkill("Passive_Nerd", SkillType.Passive, 0, "", s => s.extraXP = 0.1f);
        Skill hipster = MakeSkill("Passive_Hipster", SkillType.Passive, 0, "", s => s.critical = 0.05f);
        Skill grandma = MakeSkill("Passive_Grandma", SkillType.Passive, 0, "", s => { s.extraPotionEffect = 0.25f; s.lessPlayerCost = 0.1f; });
        Skill rocker = MakeSkill("Passive_Rocker", SkillType.Passive, 0, "", s => s.aggro = 2);
        Skill teacher = MakeSkill("Passive_Teacher", SkillType.Passive, 0, "", s => s.extraSkillDuration = 1);
        Skill guest = MakeSkill("Passive_SpecialGuest", SkillType.Passive, 0, "", s => s.lucky = 2);
        // MakeSkill never sets level, so only these six passives get level 1 here; the class and
        // monster skills keep the component's default.
        foreach (Skill passive in new[] { nerd, hipster, grandma, rocker, teacher, guest }) passive.level = 1;
        // Rogue, Paladin and Mage below take skills from this list by index (0 PowerStrike, 1
        // ShieldBash, 2 WarCry, 3 Taunt), so reordering it changes their skill sets.
        List<Skill> warrior = new List<Skill>
        {
            MakeSkill("PowerStrike", SkillType.Active, 3, "attack", s => { s.performAttack = true; s.attackBonus = 0.3f; s.attackBonusPerLevel = 0.1f; s.extraAttackPerLevel = 0.1f; s.timeBetweenAttack = 0.3f; }),
            MakeSkill("ShieldBash", SkillType.Active, 4, "attack", s => { s.performAttack = true; s.stun = 1; s.stunPerLevel = 0.2f; }),
            MakeSkill("WarCry", SkillType.SelfBuff, 4, "buff", s => { s.duration = 2; s.durationPerLevel = 0.2f; s.attackStats = 3; s.attackStatsPerLevel = 1; s.aggro = 5; s.recoverMana = 1; }),
            MakeSkill("Taunt", SkillType.Active, 3, "", s => { s.confused = 1; s.confusedPerLevel = 0.2f; }),
        };
        // Also read by index further down (0 Heal, 1 Fireball, 2 Lullaby, 3 Resurrect).
        List<Skill> cleric = new List<Skill>
        {
            MakeSkill("Heal", SkillType.Active, 4, "heal", s => { s.heal = 12; s.healPerLevel = 4; s.recoverMana = 2; }),
            MakeSkill("Fireball", SkillType.Active, 5, "fire", s => { s.damage = 8; s.damagePerLevel = 3; s.range = 1; s.dmgType = DamageType.Magical; s.effectOnEveryTarget = true; s.timeBeforeDamage = 0.3f; }),
            MakeSkill("Lullaby", SkillType.Active, 4, "", s => { s.sleep = 2; s.sleepPerLevel = 0.2f; }),
            MakeSkill("Resurrect", SkillType.Active, 8, "heal", s => s.resurect = true),
        };
        // One prefab per monster skill, shared by reference: all four rats, wolves, goblins and
        // chiefs hold the same Bite object.
        Skill bite = MakeSkill("Bite", SkillType.Active, 2, "attack", s => { s.performAttack = true; s.attackBonus = 0.3f; });
        Skill howl = MakeSkill("Howl", SkillType.Active, 3, "", s => s.confused = 1);
        Skill call = MakeSkill("CallMinion", SkillType.Active, 3, "buff", s => s.summonMinion = true);
        Skill breath = MakeSkill("FireBreath", SkillType.Active, 5, "fire", s => { s.damage = 10; s.damagePerLevel = 3; s.range = 6; s.dmgType = DamageType.Magical; });

        // Item modifiers (per level of the item), items, the classes' weapons and armours
        List<ItemModifier> prefixes = new List<ItemModifier> { MakeModifier("Sharp", m => m.attack = 0.5f), MakeModifier("Sturdy", m => m.hp = 2) };
        // The name matches the Item field sufixes that the Ring and Amulet fill from this list.
        List<ItemModifier> sufixes = new List<ItemModifier> { MakeModifier("OfLife", m => m.heal = 0.3f), MakeModifier("OfMana", m => m.mp = 2) };
        // MakeItem's numbers are the level requirement and then the price, so HealthPotion needs
        // level 1 and costs 10.
        Item healthPotion = MakeItem("HealthPotion", ItemType.Usable, 1, 10, i => i.heal = 30);
        Item manaPotion = MakeItem("ManaPotion", ItemType.Usable, 1, 12, i => i.recoverMana = 20);
        Item strengthPotion = MakeItem("StrengthPotion", ItemType.Usable, 2, 25, i => { i.duration = 3; i.attack = 5; i.buffEffectName = "buff"; });
        // This is the list the library gets as items; the class weapons and armours made below are
        // not in it and are reached only through their classes.
        items = new List<Item>
        {
            healthPotion, manaPotion, strengthPotion,
            MakeItem("ResurrectionScroll", ItemType.Usable, 2, 40, i => { i.resurrect = true; i.targetable = true; }),
            MakeItem("Grindstone", ItemType.Usable, 1, 5, i => i.hideOnStore = true),
            MakeItem("RatTail", ItemType.Equipment, 1, 1, i => i.hideOnStore = true),
            MakeItem("Boots", ItemType.Equipment, 2, 35, i => i.initiative = 2),
            MakeItem("Ring", ItemType.Equipment, 1, 30, i => { i.critical = 0.02f; i.prefixes = new List<ItemModifier>(prefixes); i.sufixes = new List<ItemModifier>(sufixes); }),
            MakeItem("Amulet", ItemType.Equipment, 3, 60, i => { i.hp = 10; i.prefixes = new List<ItemModifier>(prefixes); i.sufixes = new List<ItemModifier>(sufixes); }),
        };

        // Classes: stats and growth per level; a class sits at the table once, so five of them (the last three
        // share the first two's skills and gear)
        classes = new List<CharacterClass>
        {
            MakeClass("Warrior", 6, 2, 40, 10, 10, 3, 8, 5, 0.05f, warrior,
                new[] { MakeItem("Sword_Wood", ItemType.Equipment, 1, 0, i => i.attack = 2), MakeItem("Sword_Iron", ItemType.Equipment, 1, 0, i => i.attack = 5), MakeItem("Sword_Steel", ItemType.Equipment, 2, 0, i => i.attack = 9) },
                new[] { MakeItem("Armor_Cloth", ItemType.Equipment, 1, 0, i => i.hp = 5), MakeItem("Armor_Leather", ItemType.Equipment, 1, 0, i => { i.hp = 12; i.resistPhysical = 0.05f; }), MakeItem("Armor_Chain", ItemType.Equipment, 2, 0, i => { i.hp = 20; i.resistPhysical = 0.1f; }) }),
            MakeClass("Cleric", 4, 1.5f, 30, 8, 20, 5, 4, 4, 0.03f, cleric,
                new[] { MakeItem("Staff_Wood", ItemType.Equipment, 1, 0, i => { i.attack = 1; i.mp = 5; }), MakeItem("Staff_Oak", ItemType.Equipment, 1, 0, i => { i.attack = 3; i.mp = 10; }), MakeItem("Staff_Holy", ItemType.Equipment, 2, 0, i => { i.attack = 5; i.mp = 18; i.recoverMana = 1; }) },
                new[] { MakeItem("Robe_Cloth", ItemType.Equipment, 1, 0, i => { i.hp = 4; i.mp = 4; }), MakeItem("Robe_Silk", ItemType.Equipment, 1, 0, i => { i.hp = 8; i.resistMagical = 0.05f; }), MakeItem("Robe_Holy", ItemType.Equipment, 2, 0, i => { i.hp = 14; i.resistMagical = 0.1f; i.resistDivine = 0.1f; }) }),
        };
        // Must follow the initializer because it reads classes[0] and classes[1]. The skills are
        // PowerStrike, Lullaby, Taunt and WarCry, with Warrior weapons and Cleric armours. ToArray
        // and MakeClass's copy give new lists that hold the same item prefabs.
        classes.Add(MakeClass("Rogue", 5, 2, 35, 9, 12, 3, 3, 8, 0.1f, new List<Skill> { warrior[0], cleric[2], warrior[3], warrior[2] },
            classes[0].listWeapons.ToArray(), classes[1].listArmors.ToArray()));
        // Cleric weapons and armours, with Fireball, Lullaby, Heal and Taunt.
        classes.Add(MakeClass("Mage", 3, 1, 25, 6, 30, 7, 2, 3, 0.03f, new List<Skill> { cleric[1], cleric[2], cleric[0], warrior[3] },
            classes[1].listWeapons.ToArray(), classes[1].listArmors.ToArray()));
        // Warrior gear, with ShieldBash, Heal, WarCry and Resurrect.
        classes.Add(MakeClass("Paladin", 5, 1.5f, 45, 11, 15, 4, 9, 3, 0.03f, new List<Skill> { warrior[1], cleric[0], warrior[2], cleric[3] },
            classes[0].listWeapons.ToArray(), classes[0].listArmors.ToArray()));
        // These two classes are never added to classes, so the library's playersClass lacks them;
        // monsters reach them through characterClass. Their empty skill lists leave monster skills
        // to monsterSkills.
        CharacterClass beast = MakeClass("Class_Beast", 3, 1.5f, 10, 6, 6, 2, 5, 4, 0.02f, new List<Skill>(), new Item[0], new Item[0]);
        CharacterClass boss = MakeClass("Class_Boss", 6, 2, 40, 15, 20, 5, 5, 3, 0.05f, new List<Skill>(), new Item[0], new Item[0]);
        // Set only on the boss class, which only MonsterDragon uses.
        boss.isBoss = true;

        // Players (the template of each player type) and monsters
        players = new List<Character>
        {
            MakePlayer("Player-Nerd", nerd), MakePlayer("Player-Hipster", hipster), MakePlayer("Player-Grandma", grandma),
            MakePlayer("Player-Rocker", rocker), MakePlayer("Player-Teacher", teacher),
            MakePlayer("Player-SpecialGuest", guest, "DLC_SpecialGuest"),
        };
        // The third argument is the level and the fourth isElite. MonsterGoblinChief's minionType
        // names the goblin prefab, so it must match a monster name.
        monsters = new List<Character>
        {
            MakeMonster("MonsterRat", beast, 1, false, "", bite),
            MakeMonster("MonsterWolf", beast, 2, false, "", bite, howl),
            MakeMonster("MonsterGoblin", beast, 3, false, "", bite),
            MakeMonster("MonsterGoblinChief", beast, 3, true, "MonsterGoblin", call, bite),
            MakeMonster("MonsterDragon", boss, 5, true, "", breath),
        };
        // Index 4 is MonsterDragon, the only monster with the boss class.
        monsters[4].isGiant = true;
        // These three become the quest battle lists below, so the same prefab can appear several
        // times in one battle.
        Character rat = monsters[0], chief = monsters[3], goblin = monsters[2];

        // Goodies: the five defaults (permanent, free) and some to buy; duration in minutes, -1 permanent
        goodies = new List<Goodie>
        {
            MakeGoodie("Master_ComicsGuy", GoodieType.DungeonMaster, 0, -1, new Vector3(0, 150, 0)),
            MakeGoodie("Table_Wood", GoodieType.Table, 0, -1, new Vector3(0, -60, 0)),
            MakeGoodie("Door_Default", GoodieType.Door, 0, -1, new Vector3(-300, 100, 0)),
            MakeGoodie("Rug_Normal", GoodieType.Rug, 0, -1, new Vector3(0, -150, 0)),
            MakeGoodie("Wall_Initial", GoodieType.Wall, 0, -1, new Vector3(0, 200, 0)),
            MakeGoodie("Master_Yoga", GoodieType.DungeonMaster, 100, -1, new Vector3(0, 150, 0), g => g.extraXP = 0.05f),
            MakeGoodie("Table_Big", GoodieType.Table, 200, -1, new Vector3(0, -60, 0), g => g.canHave5Players = true),
            MakeGoodie("Rug_Arena", GoodieType.Rug, 150, -1, new Vector3(0, -150, 0), g => g.canFight7Monsters = true),
            MakeGoodie("Window_Castle", GoodieType.Window, 80, -1, new Vector3(250, 150, 0), g => g.increaseTravelSpeed = 0.2f),
            MakeGoodie("Objects_PiggyBank", GoodieType.Objects, 50, -1, new Vector3(300, 0, 0), g => g.goldBonusWhenBought = 0.1f),
            MakeGoodie("Snacks_Pizza", GoodieType.Snacks, 20, 30, new Vector3(-60, -40, 0), g => g.extraXP = 0.2f),
            MakeGoodie("Drinks_Soda", GoodieType.Drinks, 15, 30, new Vector3(60, -40, 0), g => g.extraGold = 0.2f),
            MakeGoodie("Drinks_Beer", GoodieType.Drinks, 10, 20, new Vector3(90, -40, 0), g => { g.attack = 2; g.causeConfusion = true; }),
            MakeGoodie("Left_Tardis", GoodieType.FurnitureLeft, 500, -1, new Vector3(-350, 0, 0), g => g.lessBlacksmithCost = 0.1f),
            MakeGoodie("Books_ImprobabilityDrive", GoodieType.Books, 500, -1, new Vector3(-250, 0, 0), g => { g.lucky = 1; g.extraMiningChance = 0.1f; }),
            MakeGoodie("Pet_Johnny5", GoodieType.Pet, 500, -1, new Vector3(250, -100, 0), g => g.increaseItemFind = 0.05f),
            MakeGoodie("Wall_Future", GoodieType.Wall, 500, -1, new Vector3(0, 200, 0), g => g.experienceOnQuests = 0.1f),
        };

        // Places: the room (start), a town, wild places, a dungeon, a lair off the map, the DLC farm
        PlaceMusic village = PlaceMusic.Village, open = PlaceMusic.OpenPlaces, closed = PlaceMusic.ClosedPlaces;
        // Nearby places and monsters are name strings, not references, so each must match a prefab
        // name made here or above. Indexes 0 room, 4 cave, 5 lair and 6 farmville are used below.
        // No place lists Place_Lair as nearby.
        List<Place> places = new List<Place>
        {
            MakePlace<Place>("Place_Room", "place_room", closed, 1, 0, 0.2f, 0.5f, new[] { "Place_Town" }, new string[0], e => { e.canBattle = e.canRest = e.canTravel = false; }),
            MakePlace<Place>("Place_Town", "place_town", village, 1, 5, 0.2f, 0.5f, new[] { "Place_Fields", "Place_Farmville" }, new string[0],
                e => { e.haveInn = e.haveBlacksmith = e.haveEnchanter = e.haveStrangeGuy = true; e.canBattle = false; }),
            MakePlace<Place>("Place_Fields", "place_fields", open, 1, 5, 0.4f, 0.4f, new[] { "Place_Town", "Place_Forest" }, new[] { "MonsterRat", "MonsterWolf" }, e => e.haveMiningSpots = true),
            MakePlace<Place>("Place_Forest", "place_forest", open, 3, 10, 0.6f, 0.5f, new[] { "Place_Fields", "Place_Cave" }, new[] { "MonsterGoblin", "MonsterGoblinChief" }, null),
            MakePlace<Dungeon>("Place_Cave", "place_cave", closed, 4, 15, 0.8f, 0.4f, new[] { "Place_Forest" }, new[] { "MonsterWolf", "MonsterGoblin" },
                e => { e.isDungeon = true; e.canBattle = e.canRest = e.canTravel = false; }),
            MakePlace<Place>("Place_Lair", "place_lair", closed, 5, 0, 0.8f, 0.7f, new[] { "Place_Forest" }, new string[0], e => { e.canBattle = e.canRest = false; }),
            MakePlace<Place>("Place_Farmville", "place_farmville", village, 1, 10, 0.2f, 0.8f, new[] { "Place_Town" }, new[] { "MonsterRat" }, e => e.haveInn = true),
        };
        // The room (0) and the lair (5) are left off the map.
        places[0].showOnMap = places[5].showOnMap = false;
        places[6].showOnlyAfterVisit = true;
        // The cast holds only while index 4 is the entry made with MakePlace<Dungeon>; moving it
        // throws InvalidCastException.
        Dungeon cave = (Dungeon)places[4];
        cave.dungeonMap = "dungeon_cave";
        // These are the same potion prefabs the store list holds, not copies.
        cave.vendorItems = new List<Item> { healthPotion, manaPotion, strengthPotion };
        // Rooms: 0 entrance (known), 2 vendor, 5 healing, 3 the key (out of reach at first), 6 the boss
        cave.rooms = new List<DungeonRoom>
        {
            Room(0.1f, 0.5f, 3, 1, 2), Room(0.3f, 0.3f, 0, 0, 3), Room(0.3f, 0.7f, 5, 0, 4), Room(0.55f, 0.3f, 0, 1, 4),
            Room(0.55f, 0.7f, 0, 2, 3, 5), Room(0.75f, 0.5f, 6, 4, 6), Room(0.9f, 0.5f, 0, 5),
        };
        // Each link between rooms is listed on both ends; for example, room 4 lists 2, 3 and 5,
        // and each of those lists 4. The boss name below must match a monster prefab name.
        cave.rooms[3].isKey = true;
        cave.rooms[6].bossName = "MonsterDragon";

        // Quests: one of every type (Slay twice: a given monster, any of the place), a follow-up (Scout then Ambush), the initial and the end quest
        Quest initial = MakeQuest("Quest_Initial", QuestType.Battle, "Place_Room", "Place_Town", "Place_Town", "", 0, rat, rat);
        initial.isCampaignQuest = true;
        initial.prizeItem = healthPotion;
        // With no battle arguments, the quest gets an empty battle list rather than null.
        Quest scout = MakeQuest("Quest_Scout", QuestType.Travel, "Place_Town", "Place_Forest", "Place_Forest");
        Quest ambush = MakeQuest("Quest_Ambush", QuestType.Battle, "Place_Forest", "Place_Forest", "Place_Forest", "", 0, chief, goblin);
        // The chain is linked in both directions, and ambush also lists scout as its prerequisite.
        scout.followUp = ambush;
        ambush.isFollowUp = true;
        ambush.previousQuest = scout;
        ambush.preRequisites = new List<Quest> { scout };
        // "RatTail" matches the hidden item's name, and MonsterRat matches the monster that drops
        // it; two are needed.
        Quest collect = MakeQuest("Quest_Collect", QuestType.Collect, "Place_Town", "Place_Fields", "Place_Town", "RatTail", 2);
        collect.monstersThatDrop = new List<string> { "MonsterRat" };
        // A three-monster fight: one chief and the same goblin prefab twice.
        Quest end = MakeQuest("Quest_End", QuestType.Battle, "Place_Town", "Place_Lair", "Place_Lair", "", 0, chief, goblin, goblin);
        end.isCampaignQuest = true;
        // The global:: prefix is needed because inside Content the plain name Build resolves to
        // the Content.Build method, not the Build class.
        end.cinematicsPrefab = global::Build.Prefab("Cinematics_End", go => { go.AddComponent<UISprite>().spriteName = "cinematics_end"; go.AddComponent<DestroyOnTime>().time = 3; });

        // Made last because it only gathers objects built above; the callback runs before Make
        // returns.
        campaign = Make<Campaign>("Campaign1", c =>
        {
            c.places = places;
            c.initialPlace = "Place_Room";
            c.gameOverPlace = "Place_Town";
            c.initialQuest = initial;
            c.endQuest = end;
            // The five quests built above plus five made inline. Only the inline Slay quest leaves
            // what empty, so it has no fixed monster.
            c.quests = new List<Quest>
            {
                initial, scout, ambush, collect, end,
                MakeQuest("Quest_Hunt", QuestType.Slay, "Place_Town", "Place_Fields", "Place_Town", "MonsterWolf", 2),
                MakeQuest("Quest_Slay", QuestType.Slay, "Place_Town", "Place_Fields", "Place_Town", "", 3),   // any monster of the fields: the one chosen
                MakeQuest("Quest_Deliver", QuestType.Deliver, "Place_Town", "Place_Fields", "Place_Fields", "Letter"),
                MakeQuest("Quest_Escort", QuestType.Escort, "Place_Town", "Place_Forest", "Place_Town", "Merchant"),
                MakeQuest("Quest_Rescue", QuestType.Rescue, "Place_Town", "Place_Fields", "Place_Town", "Farmer"),
            };
        });
    }

    /// <summary>GameLibrary's inspector lists, fresh each scene.</summary>
    public static void Fill(GameLibrary library)
    {
        // Each list is a new copy, so a scene that adds or removes entries leaves the statics
        // unchanged; the prefabs inside are still shared.
        library.campaigns = new List<Campaign> { campaign };
        library.monstersTypes = new List<Character>(monsters);
        library.playersTypes = new List<Character>(players);
        library.playersClass = new List<CharacterClass>(classes);
        library.items = new List<Item>(items);
        library.goodies = new List<Goodie>(goodies);
    }

    /// <summary>
    /// Build.Prefab runs the callback before it returns, so component is set when read here.
    /// Anything setup adds, such as character sprites, is created while the prefab flag is on too.
    /// </summary>
    static T Make<T>(string name, Action<T> setup) where T : Component
    {
        T component = null;
        global::Build.Prefab(name, go => { component = go.AddComponent<T>(); setup(component); });
        return component;
    }

    /// <summary>
    /// setup runs last, so it can override any default set here.
    /// </summary>
    static Skill MakeSkill(string name, SkillType type, int manaCost, string effect, Action<Skill> setup)
    {
        return Make<Skill>(name, s =>
        {
            s.skillName = name;
            s.image = name;
            s.skillType = type;
            s.manaCost = manaCost;
            // Every skill that costs mana gains 0.5 per level; for example, PowerStrike costs 3
            // and gets 0.5, while the free passives get 0.
            s.manaCostPerLevel = manaCost > 0 ? 0.5f : 0;
            s.effect = effect;
            // Only passives get no sound.
            s.audioEffect = type == SkillType.Passive ? "" : "effect_attack";
            setup(s);
        });
    }

    static ItemModifier MakeModifier(string name, Action<ItemModifier> setup)
    {
        return Make<ItemModifier>(name, setup);
    }

    /// <summary>
    /// The image is the item's own name, so each item needs a sprite of that name.
    /// </summary>
    static Item MakeItem(string name, ItemType type, int level, int price, Action<Item> setup)
    {
        return Make<Item>(name, i => { i.itemType = type; i.levelRequirement = level; i.price = price; i.image = name; setup(i); });
    }

    /// <summary>
    /// setup is optional here, unlike MakeItem; the five default goodies pass none.
    /// </summary>
    static Goodie MakeGoodie(string name, GoodieType type, int price, int duration, Vector3 position, Action<Goodie> setup = null)
    {
        return Make<Goodie>(name, g =>
        {
            g.goodieType = type;
            g.price = price;
            g.duration = duration;
            g.position = position;
            g.image = name;
            setup?.Invoke(g);
        });
    }

    static CharacterClass MakeClass(string name, int attack, float attackPerLevel, int hp, float hpPerLevel, int mp, float mpPerLevel,
        int aggro, int initiative, float critical, List<Skill> skills, Item[] weapons, Item[] armors)
    {
        return Make<CharacterClass>(name, c =>
        {
            // The name is lowercased into the pose sprite, so "Warrior" becomes "warrior" and
            // "Class_Beast" becomes "class_beast".
            c.poseSprite = name.ToLower();
            c.baseAttack = attack;
            c.attackPerLevel = attackPerLevel;
            c.baseHP = hp;
            c.hpPerLevel = hpPerLevel;
            c.baseMP = mp;
            c.mpPerLevel = mpPerLevel;
            c.aggro = aggro;
            c.initiative = initiative;
            c.critical = critical;
            // The skills list is stored as passed, so Warrior and Cleric keep the very lists held
            // by the locals, while the copies below give each class its own gear lists.
            c.skills = skills;
            c.listWeapons = new List<Item>(weapons);
            c.listArmors = new List<Item>(armors);
        });
    }

    // A character prefab: the script and its "sprite" (first UISprite: the character), players also their "ClassSprite"
    static T MakeCharacter<T>(string name, int level, Action<T> setup) where T : Character
    {
        // The "sprite" child is added before setup runs, which keeps it the first UISprite even
        // after MakePlayer adds "ClassSprite".
        return Make<T>(name, c =>
        {
            global::Build.Add<UISprite>("sprite", c.transform).spriteName = name;
            // The sprite's name is the prefab name itself, so "Player-Nerd" shows the sprite
            // "Player-Nerd".
            c.spriteName = name;
            c.level = level;
            setup(c);
        });
    }

    /// <summary>
    /// Only SpecialGuest passes a prerequisite name; the others get an empty list.
    /// </summary>
    static Character MakePlayer(string name, Skill passive, params string[] questPreRequesite)
    {
        return MakeCharacter<PlayerCharacter>(name, 1, p =>
        {
            // Added with no sprite name.
            global::Build.Add<UISprite>("ClassSprite", p.transform);
            p.isPlayer = true;
            p.passiveSkill = passive;
            p.hatOffset = new Vector3(0, 0.1f, 0);
            p.questPreRequesite = new List<string>(questPreRequesite);
        });
    }

    static Character MakeMonster(string name, CharacterClass characterClass, int level, bool isElite, string minionType, params Skill[] skills)
    {
        return MakeCharacter<MonsterCharacter>(name, level, m =>
        {
            m.characterClass = characterClass;
            m.isElite = isElite;
            m.minionType = minionType;
            // Copies the params array into a new list.
            m.monsterSkills = new List<Skill>(skills);
        });
    }

    /// <summary>
    /// T picks the component, but the result is typed Place, so a Dungeon has to be cast back, as
    /// the cave is.
    /// </summary>
    static Place MakePlace<T>(string name, string background, PlaceMusic music, int level, int travelPrice, float x, float y,
        string[] nearby, string[] monsterNames, Action<PlaceElements> elements) where T : Place
    {
        return Make<T>(name, p =>
        {
            p.backgroundImage = background;
            // The icon is derived from the background, so "place_town" gives "icon-place_town".
            p.icon = "icon-" + background;
            p.placeMusic = music;
            p.level = level;
            p.travelPrice = travelPrice;
            p.position = new Vector2(x, y);
            p.nearbyPlaces = new List<string>(nearby);
            p.monsters = new List<string>(monsterNames);
            // Each place gets its own new elements object; Place_Forest passes null and keeps the
            // defaults.
            p.elements = new PlaceElements();
            elements?.Invoke(p.elements);
        });
    }

    /// <summary>
    /// Rooms are plain objects, not prefabs. Nearby values are indexes into the cave's rooms list,
    /// so reordering that list breaks the links.
    /// </summary>
    static DungeonRoom Room(float x, float y, int roomType, params int[] nearby)
    {
        return new DungeonRoom { positionOnMap = new Vector2(x, y), roomType = roomType, nearbyRooms = new List<int>(nearby) };
    }

    /// <summary>
    /// By default, what is empty, howMany is 0 and the battle list is empty.
    /// </summary>
    static Quest MakeQuest(string name, QuestType type, string origin, string where, string delivery, string what = "", int howMany = 0, params Character[] battle)
    {
        return Make<Quest>(name, q =>
        {
            q.questType = type;
            q.questName = name;
            q.originPlaceName = origin;
            q.wherePlaceName = where;
            q.deliveryPlaceName = delivery;
            q.what = what;
            q.howMany = howMany;
            // Copies the params array, so passing the same monster twice gives two entries.
            q.battle = new List<Character>(battle);
        });
    }
}
