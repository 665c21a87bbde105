/*
 * Holds the game's inspector-set catalogs and answers lookups by name. Awake sorts items and
 * goodies by price and monster types by level, then indexes items and monsters by name. Places,
 * players, classes, quests and skills are searched in their lists. Place, item, monster, player
 * and class lookups log an error or pick a fallback instead of returning null, while GetQuest and
 * GetSkill return null on a miss. Place lookups use GameManager's current campaign, or the first
 * campaign when none is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameLibrary : MonoBehaviour
{
    private static GameLibrary instance;
    
    public List<Campaign> campaigns;
    // Monsters
    public List<Character> monstersTypes;
    /// <summary>
    /// Filled in Awake keyed by monster name; Dictionary.Add throws on a repeated key, so names
    /// must be unique.
    /// </summary>
    public Dictionary<string, Character> dicMonster;

    // Players
    public List<Character> playersTypes;

    // Classes
    public List<CharacterClass> playersClass;

    // Items
    public List<Item> items;
    public List<Goodie> goodies;

    // Places
    public Dictionary<string, Place> dicPlace;
    /// <summary>
    /// Filled in Awake keyed by item name, so item names must be unique in the same way.
    /// </summary>
    public Dictionary<string, Item> dicItem;

    // Quests
    private Dictionary<string, string> questTexts;
    public bool isLoadingQuestsTexts;

    public static GameLibrary Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Returns an empty list before GameManager exists, otherwise the current campaign's places or,
    /// with no campaign set, those of campaigns[0].
    /// </summary>
    public List<Place> places
    {
        get
        {
            if (GameManager.Instance == null)
                return new List<Place>();

            return GameManager.Instance.currentCampaign != null ?
                GameManager.Instance.currentCampaign.places :
                GameLibrary.Instance.campaigns[0].places;
        }
    }

    public Place GetCurrentPlace()
    {
        return GameManager.Instance.placeGO;
    }
    
    void Awake()
    {
        instance = this;
        // Price subtraction sorts cheapest first; items are then indexed by name in that order.
        items.Sort(delegate (Item x, Item y) { return x.Price - y.Price; } );
        dicItem = new Dictionary<string, Item>();
        foreach (Item i in items)
        {
            dicItem.Add ( i.name, i );
        }
        dicMonster = new Dictionary<string, Character>();
        // Sorted by ascending level.
        monstersTypes.Sort(delegate(Character m1, Character m2) { return m1.level - m2.level; });
        foreach (Character c in monstersTypes)
        {
            dicMonster.Add ( c.name, c );
        }
        goodies.Sort(delegate (Goodie x, Goodie y) { return x.Price - y.Price; });
    }

    /// <summary>
    /// On a miss it logs and retries with the active campaign's initialPlace.
    /// </summary>
    public Place GetPlace ( string name )
    {
        Place p = places.Find(obj => obj.name == name);
        if (p != null)
        {
            return p;
        }

        Debug.LogError("PLACE NOT FOUND! " + name);
        return GetPlace(GameManager.Instance.currentCampaign != null ? GameManager.Instance.currentCampaign.initialPlace : campaigns[0].initialPlace);
    }

    public bool PlaceIsValid(string name)
    {
        Place p = places.Find(obj => obj.name == name);
        return (p != null);
    }

    /// <summary>
    /// Searches campaigns in list order and returns the first match; on a miss it returns the first
    /// campaign's initial place.
    /// </summary>
    public Place GetPlaceFromAllCampaigns(string name)
    {
        foreach (Campaign c in campaigns)
        {
            Place p = c.places.Find(obj => obj.name == name);
            if (p != null)
            {
                return p;
            }
        }

        Debug.LogError("PLACE NOT FOUND! " + name);
        return campaigns[0].places.Find(obj => obj.name == campaigns[0].initialPlace);
    }

    public Item GetItem ( string name )
    {
        if (dicItem.ContainsKey(name))
            return dicItem[name];

        Debug.LogError("ITEM NOT FOUND! " + name);
        // Falls back to HealthPotion, which must be in items for unknown names to resolve.
        return dicItem["HealthPotion"];
    }

    public Character GetMonster ( string name )
    {
        if (dicMonster.ContainsKey(name))
            return dicMonster[name];

        Debug.LogError("MONSTER NOT FOUND! " + name);
        // Falls back to MonsterRat, which must be among monstersTypes.
        return dicMonster["MonsterRat"];
    }

    public Character GetPlayerByName( string name )
    {
        Character c = playersTypes.Find(obj => obj.name == name);
        // An unknown name yields a random player type rather than null.
        return c != null ? c : playersTypes[UnityEngine.Random.Range(0, playersTypes.Count)];
    }

    public CharacterClass GetClassByName(string name)
    {
        CharacterClass c = playersClass.Find(obj => obj.name == name);
        return c != null ? c : playersClass[UnityEngine.Random.Range(0, playersClass.Count)];
    }

    public Quest GetQuest(string name)
    {
        // Requires currentCampaign to be set; List.Find returns null when no quest matches.
        return GameManager.Instance.currentCampaign.quests.Find(obj => obj.name == name);
    }

    public Skill GetSkill(string name)
    {
        // Gathers every class's skills into one list, so the first class in playersClass wins when
        // skill names repeat.
        List<Skill> skills = new List<Skill>();
        foreach (CharacterClass c in playersClass)
        {
            foreach (Skill s in c.skills)
                skills.Add(s);
        }
        return skills.Find(obj => obj.name == name);
    }
}
