using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The class of a character (player or monster): base stats and their growth per level,
/// the skills it teaches and the weapons and armors the blacksmith upgrades along.
/// </summary>
public class CharacterClass : MonoBehaviour
{
    public string poseSprite;
    public bool isBoss;

    public int baseAttack;
    public float attackPerLevel;
    public int baseHP;
    public float hpPerLevel;
    public int baseMP;
    public float mpPerLevel;

    public int aggro;
    public int initiative;
    public float critical;

    public List<Skill> skills;                  //Skills a player of this class can learn
    public List<Item> listWeapons;              //Indexed by Character.weaponIndex, each one an upgrade of the previous
    public List<Item> listArmors;               //Indexed by Character.armorIndex, each one an upgrade of the previous
    public List<string> questPreRequesite;      //ALL of these quests must be completed (ever) before this class can be chosen

    public string className { get { return Language.Get(name, "Classes"); } }
    public float exposure { get { return Helper.Exposure(aggro, true); } }

    public int GetAttack(int level, bool isElite, bool isMonster)
    {
        return Mathf.RoundToInt((baseAttack + attackPerLevel * (level - 1)) * EliteBonus(isElite, isMonster));
    }

    public int GetMaxHP(int level, bool isElite, bool isMonster = false)
    {
        return Mathf.RoundToInt((baseHP + hpPerLevel * (level - 1)) * EliteBonus(isElite, isMonster));
    }

    public int GetMaxMP(int level, bool isElite)
    {
        return Mathf.RoundToInt((baseMP + mpPerLevel * (level - 1)) * EliteBonus(isElite, false));
    }

    // Elites are stronger, elite monsters even more
    float EliteBonus(bool isElite, bool isMonster)
    {
        if (!isElite)
            return 1f;
        return isMonster ? 2f : 1.5f;
    }
}
