/*
 * Describes one game item as a Unity component: its base stats, an optional prefix and suffix
 * modifier drawn from per-item pools, and the localized name and description built from them. Many
 * stat properties add each chosen modifier's value times levelRequirement to the base field.
 * NewItem therefore clones a template, picks modifiers and sets the level that scales them.
 * UseItem applies a usable item to a player from GameManager (healing, mana, experience, revival
 * and, in battle, a timed Buff) and removes it from the stash. Other item types only add their
 * heal and mana values to the player's acuHeal and acuRecoverMana. Equality compares name, both
 * modifiers and levelRequirement.
 */
using UnityEngine;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
    public bool hideOnStore;

    #region Attributes

    /// <summary>
    /// Besides being the level requirement, this value multiplies every prefix and suffix bonus in
    /// the scaled stat properties below; NewItem overwrites it on each clone, and == compares it.
    /// </summary>
    public int levelRequirement;
    public string image;
    /// <summary>
    /// Usable items are consumed by UseItem and describe Heal and RecoverMana as restored amounts;
    /// any other type only adds them to the player's acuHeal and acuRecoverMana and describes them
    /// with the Regen label.
    /// </summary>
    public ItemType itemType;
    public int attack;
    public int hp;
    public float hpPercentage;
    public int mp;
    public float mpPercentage;
    public int heal;
    public int recoverMana;
    public int aggro;
    public int initiative;
    public float critical;
    public float hpSteal;
    public float mpSteal;
    public float resistPhysical;
    public float resistMagical;
    public float resistNature;
    public float resistDivine;
    public bool causeConfusion;
    public bool causeImmunity;
    /// <summary>
    /// Read directly in UseItem to decide whether a battle buff is created; the Duration property
    /// returns the same value unscaled, so both agree.
    /// </summary>
    public int duration;
    public string buffEffectName;
    public int xpPoints;
    public float extraXP;
    public float extraPotionEffect;
    public float lessResurectCost;
    public int extraGoodieDuration;
    public float lessTravelCost;
    public float increaseTravelSpeed;
    public float increaseRest;
    public float goldBonusWhenBought;
    public float extraGold;
    public bool canFight7Monsters;
    public bool canHave5Players;
    public float increaseItemFind;
    public float lessBlacksmithCost;
    public float extraCraftingChance;
    public float extraMiningChance;
    public float extraGatheringChance;
    public int extraSkillDuration;
    public int lucky;
    public float dmgRange;
    public float experienceOnQuests;
    public int increaseAllSkills;
    /// <summary>
    /// Skill name passed to GameLibrary.GetSkill by DynamicDescription, which looks it up only when
    /// IncreaseOneSkillAmount is nonzero.
    /// </summary>
    public string increaseOneSkill;
    public int increaseOneSkillAmount;
    public bool resurrect;
    public bool targetable;
    #endregion

    #region new variables
    /// <summary>
    /// Returned unchanged by Price; neither price nor quantity takes part in == or !=.
    /// </summary>
    public int price = 1;
    public int quantity = 1;
    /// <summary>
    /// Chosen from prefixes by NewItem; null means no prefix, which adds nothing to the stats and
    /// no word to itemName.
    /// </summary>
    public ItemModifier currPrefix = null;
    /// <summary>
    /// Candidate pools for NewItem; when both are empty the item never gets modifiers and NewItem
    /// hands back the template itself.
    /// </summary>
    public List<ItemModifier> prefixes;
    public ItemModifier currSufix = null;
    public List<ItemModifier> sufixes;
    #endregion

    #region Properties
	public string itemName {
		get {
			// Joins the optional prefix name, the localized text for key Item_Name_ plus the
			// GameObject name, and the optional suffix name with single spaces; NewItem restores
			// clone names so this key stays the same for copies.
			return (currPrefix != null ? currPrefix.modifierName + " " : string.Empty) + Language.Get("Item_Name_" + name, "Items") + (currSufix != null ? " " + currSufix.modifierName : string.Empty);
		}
	}
	public string Description {
		get {
			// A localized text containing MISSING LANG is treated as absent, so only the generated
			// stat text is shown; otherwise Trim removes the leading space that every generated
			// fragment starts with.
			string desc = Language.Get("Item_Description_" + name, "Items");
			if (desc.Contains("MISSING LANG")) {
				return DynamicDescription();
			} else {
				return (desc + " " + DynamicDescription()).Trim();
			}
		}
	}
    public int Price { get { return price; } }
    public string Image { get { return image; } }
    /// <summary>
    /// Properties of this form add each present modifier's value times levelRequirement to the base
    /// field, e.g. attack 5 with a suffix attack of 2 at level 10 gives 5 + 20 = 25; a missing
    /// modifier adds 0. Integer stats are rounded with Mathf.RoundToInt, float stats are returned
    /// unrounded.
    /// </summary>
    public int Attack { get { return Mathf.RoundToInt(attack + (currSufix ? currSufix.attack * levelRequirement : 0) + (currPrefix ? currPrefix.attack * levelRequirement : 0)); } }
    public int Hp { get { return Mathf.RoundToInt(hp + (currSufix ? currSufix.hp * levelRequirement : 0) + (currPrefix ? currPrefix.hp * levelRequirement : 0)); } }
    /// <summary>
    /// Properties that just return the field, like this one, ignore modifiers and level entirely.
    /// </summary>
    public float HpPercentage { get { return hpPercentage; } }
    public int Mp { get { return Mathf.RoundToInt(mp + (currSufix ? currSufix.mp * levelRequirement : 0) + (currPrefix ? currPrefix.mp * levelRequirement : 0)); } }
    public float MpPercentage { get { return mpPercentage; } }
    public int Heal { get { return Mathf.RoundToInt(heal + (currSufix ? currSufix.heal * levelRequirement : 0) + (currPrefix ? currPrefix.heal * levelRequirement : 0)); } }
    public int RecoverMana { get { return Mathf.RoundToInt(recoverMana + (currSufix ? currSufix.recoverMana * levelRequirement : 0) + (currPrefix ? currPrefix.recoverMana * levelRequirement : 0)); } }
    public int Aggro { get { return Mathf.RoundToInt(aggro + (currSufix ? currSufix.aggro * levelRequirement : 0) + (currPrefix ? currPrefix.aggro * levelRequirement : 0)); } }
    public int Initiative { get { return Mathf.RoundToInt(initiative + (currSufix ? currSufix.initiative * levelRequirement : 0) + (currPrefix ? currPrefix.initiative * levelRequirement : 0)); } }
    public float Critical { get { return critical + (currSufix ? currSufix.critical * levelRequirement : 0) + (currPrefix ? currPrefix.critical * levelRequirement : 0); } }
    public float HpSteal { get { return hpSteal + (currSufix ? currSufix.hpSteal * levelRequirement : 0) + (currPrefix ? currPrefix.hpSteal * levelRequirement : 0); } }
    public float MpSteal { get { return mpSteal + (currSufix ? currSufix.mpSteal * levelRequirement : 0) + (currPrefix ? currPrefix.mpSteal * levelRequirement : 0); } }
    public float ResistPhysical { get { return resistPhysical + (currSufix ? currSufix.resistPhysical * levelRequirement : 0) + (currPrefix ? currPrefix.resistPhysical * levelRequirement : 0); } }
    public float ResistMagical { get { return resistMagical + (currSufix ? currSufix.resistMagical * levelRequirement : 0) + (currPrefix ? currPrefix.resistMagical * levelRequirement : 0); } }
    public float ResistNature { get { return resistNature + (currSufix ? currSufix.resistNature * levelRequirement : 0) + (currPrefix ? currPrefix.resistNature * levelRequirement : 0); } }
    public float ResistDivine { get { return resistDivine + (currSufix ? currSufix.resistDivine * levelRequirement : 0) + (currPrefix ? currPrefix.resistDivine * levelRequirement : 0); } }
    public bool CauseConfusion { get { return causeConfusion; } }
    public bool CauseImmunity { get { return causeImmunity; } }
    public int Duration { get { return duration; } }
    public string BuffEffectName { get { return buffEffectName; } }
    public int XpPoints { get { return xpPoints; } }
    public float ExtraXP { get { return extraXP + (currSufix ? currSufix.extraXP * levelRequirement : 0) + (currPrefix ? currPrefix.extraXP * levelRequirement : 0); } }
    public float ExtraPotionEffect { get { return extraPotionEffect + (currSufix ? currSufix.extraPotionEffect * levelRequirement : 0) + (currPrefix ? currPrefix.extraPotionEffect * levelRequirement : 0); } }
    public float LessResurectCost { get { return lessResurectCost; } }
    public int ExtraGoodieDuration { get { return extraGoodieDuration; } }
    public float LessTravelCost { get { return lessTravelCost; } }
    public float IncreaseTravelSpeed { get { return increaseTravelSpeed; } }
    public float IncreaseRest { get { return increaseRest; } }
    public float GoldBonusWhenBought { get { return goldBonusWhenBought; } }
    public float ExtraGold { get { return extraGold + (currSufix ? currSufix.extraGold * levelRequirement : 0) + (currPrefix ? currPrefix.extraGold * levelRequirement : 0); } }
    public bool CanFight7Monsters { get { return canFight7Monsters; } }
    public bool CanHave5Players { get { return canHave5Players; } }
    public float IncreaseItemFind { get { return increaseItemFind + (currSufix ? currSufix.increaseItemFind * levelRequirement : 0) + (currPrefix ? currPrefix.increaseItemFind * levelRequirement : 0); } }
    public float LessBlacksmithCost { get { return lessBlacksmithCost; } }
    public float ExtraCraftingChance { get { return extraCraftingChance; } }
    public float ExtraMiningChance { get { return extraMiningChance; } }
    public float ExtraGatheringChance { get { return extraGatheringChance; } }
    public int ExtraSkillDuration { get { return extraSkillDuration; } }
    public int Lucky { get { return Mathf.RoundToInt(lucky + (currSufix ? currSufix.lucky * levelRequirement : 0) + (currPrefix ? currPrefix.lucky * levelRequirement : 0)); } }
    public float DmgRange { get { return dmgRange; } }
    public float ExperienceOnQuests { get { return experienceOnQuests; } }
    public int IncreaseAllSkills { get { return increaseAllSkills; } }
    public string IncreaseOneSkill { get { return increaseOneSkill; } }
    public int IncreaseOneSkillAmount { get { return increaseOneSkillAmount; } }
    public bool Resurrect { get { return resurrect; } }
    public bool Targetable { get { return targetable; } }
    /// <summary>
    /// True when the template has at least one modifier to pick from.
    /// </summary>
    public bool HasRandomModifiers { get { return prefixes.Count > 0 || sufixes.Count > 0; } }
    /// <summary>
    /// True for an item with modifier pools where neither modifier has been chosen, such as a
    /// template not yet passed through NewItem.
    /// </summary>
    public bool NotYetRandomized { get { return HasRandomModifiers && currPrefix == null && currSufix == null; } }
    #endregion

    #region Methods
    public Item NewItem()
    {
        // Picks a level around levelRequirement; Random.Range on ints excludes the upper bound, so
        // level 10 gives Range(8, 12), i.e. 8 to 11, and level 1 gives Range(1, 1), i.e. 1. Max
        // lifts a level 0 template to 1. The null names normally leave both lookups empty, so the
        // random branch runs.
        return NewItem(Mathf.Max(1, Random.Range(Mathf.RoundToInt(levelRequirement * 0.8f), Mathf.RoundToInt(levelRequirement * 1.2f))), null, null);
    }
    // create a new object from this object
    // prefixName and sufixName paremeters will be used if they are not null
    public Item NewItem(int level, string prefixName, string sufixName)
    {
        // A name that matches no modifier leaves that side null; only when both lookups fail does
        // the random branch run, so asking for an unknown prefix with a known suffix yields just
        // the suffix.
        ItemModifier prefix = prefixes.Find(delegate(ItemModifier obj) { return obj.name == prefixName; });
        ItemModifier sufix = sufixes.Find(delegate(ItemModifier obj) { return obj.name == sufixName; });
        if (prefix != null || sufix != null) {
            // Instantiate gives the copy a changed name, so restoring the template name keeps
            // language keys and == comparisons working for the clone.
            var clone = (GameObject) Instantiate(this.gameObject);
            clone.name = this.name;
            Item newItem = clone.GetComponent<Item>();
            newItem.currPrefix = prefix;
            newItem.currSufix = sufix;
            // Properties read the level on every access, so the clone's bonuses follow this
            // requested level, not the template's.
            newItem.levelRequirement = level;
            return newItem;
        } else {
            if (prefixes.Count > 0 || sufixes.Count > 0) {
                var clone = (GameObject) Instantiate(this.gameObject);
                clone.name = this.name;
                Item newItem = clone.GetComponent<Item>();
                // With no prefixes the suffix side is forced, with no suffixes the prefix side,
                // and with both pools a coin flip decides.
                bool usePrefix = prefixes.Count == 0 ? false : sufixes.Count == 0 ? true : Random.Range(0.0f, 1.0f) > 0.5f ? true : false;
                if (usePrefix) { newItem.currPrefix = prefixes[Random.Range(0, prefixes.Count)]; }
                else { newItem.currSufix = sufixes[Random.Range(0, sufixes.Count)]; }
                // In 30% of rolls the other side is also filled when its pool is not empty, so a
                // clone from this branch carries one or two modifiers, never zero.
                if (Random.Range(0.0f, 1.0f) < 0.3f) {
                    if (!usePrefix) { if (prefixes.Count > 0) { newItem.currPrefix = prefixes[Random.Range(0, prefixes.Count)]; } }
                    else if (sufixes.Count > 0) { newItem.currSufix = sufixes[Random.Range(0, sufixes.Count)]; }
                }
                // Set after the modifiers are chosen; as above, the scaled bonuses of the returned
                // clone use this level.
                newItem.levelRequirement = level;
                return newItem;
            } else {
                // Without any modifier pool the template itself is returned, not a copy, so later
                // changes to the returned item affect the template too.
                return this;
            }
        }
    }
    
    public void UseItem(int playerIndex)
    {
        // An index with no entry in GameManager.players makes the call do nothing, leaving the
        // item in the stash.
        if (!GameManager.Instance.players.ContainsKey(playerIndex)) {
            return;
        }
        Character player = GameManager.Instance.players[playerIndex];
        if (itemType == ItemType.Usable) {
            // Revival clears isDead and sets hpTarget to 1 rather than hp; during battle the
            // Panel-BattleOrder screen is sent UpdateOrder after the revival.
            if (Resurrect) {
                player.isDead = false;
                player.hpTarget = 1;
                if (MasterManager.Instance.battleMode) {
                    ScreenHelper.Instance.GetScreen("Panel-BattleOrder").SendMessage("UpdateOrder");
                }
            }
            if (Heal != 0) {
                // Potion amounts are scaled by 1 + PassiveExtraPotionEffect and rounded, e.g. Heal
                // 50 with an effect of 0.2 becomes 60; the same factor applies to mana, experience
                // and every buff value below.
                player.Heal(Mathf.RoundToInt(Heal * (1.0f + player.PassiveExtraPotionEffect())));
            }
            if (RecoverMana != 0) {
                player.RecoverMana(Mathf.RoundToInt(RecoverMana * (1.0f + player.PassiveExtraPotionEffect())));
            }
            // Reported when a positive heal finds the player's hp equal to maxHP right after Heal
            // has been applied.
            if (Heal > 0 && player.hp == player.maxHP) {
                Achievement.report("knightspp.achievement.potwaste");
            }
            if (XpPoints > 0) {
                player.GainExp(Mathf.RoundToInt(XpPoints * (1.0f + player.PassiveExtraPotionEffect())));
            }
            // Uses the raw duration field; outside battle the buff, confusion and immunity are
            // skipped while the item is still consumed below.
            if (MasterManager.Instance.battleMode && duration > 0) {
                // The buff lives on its own GameObject parented to the player, so it follows the
                // player's transform and hierarchy.
                var newBuffGo = new GameObject("buff-" + this.name);
                var newBuff = newBuffGo.AddComponent<Buff>();
                newBuffGo.transform.parent = player.transform;
                newBuff.audioEffect = string.Empty;
                // Timer and every stat are copied from the scaled properties, so modifier bonuses
                // at the item's level reach the buff too.
                newBuff.timer = Mathf.RoundToInt(Duration * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.attack = Mathf.RoundToInt(Attack * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.hp = Mathf.RoundToInt(Hp * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.mp = Mathf.RoundToInt(Mp * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.aggro = Mathf.RoundToInt(Aggro * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.heal = Mathf.RoundToInt(Heal * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.recoverMana = Mathf.RoundToInt(RecoverMana * (1.0f + player.PassiveExtraPotionEffect()));
                newBuff.critical = Critical * (1.0f + player.PassiveExtraPotionEffect());
                newBuff.mpSteal = MpSteal * (1.0f + player.PassiveExtraPotionEffect());
                newBuff.hpSteal = HpSteal * (1.0f + player.PassiveExtraPotionEffect());
                newBuff.hpPercentage = HpPercentage * (1.0f + player.PassiveExtraPotionEffect());
                newBuff.mpPercentage = MpPercentage * (1.0f + player.PassiveExtraPotionEffect());
                // Confusion and immunity last the same scaled duration as the buff timer.
                if (CauseConfusion) {
                    player.Confused(Mathf.RoundToInt(Duration * (1.0f + player.PassiveExtraPotionEffect())));
                }
                if (CauseImmunity) {
                    player.Immune(Mathf.RoundToInt(Duration * (1.0f + player.PassiveExtraPotionEffect())));
                }
                // The effect object gets a -buff name suffix and is handed to Activate together
                // with the player only after all buff values are set.
                GameObject go = player.CreateEffect(BuffEffectName, true);
                go.gameObject.name += "-buff";
                newBuff.Activate(player, go);
            }
            // Every usable item is removed from the stash here, whether or not any of its effects
            // applied.
            GameManager.Instance.RemoveItemFromStash(this);
            MediaLibrary.Instance.PlayAudio("effect_powerup");
        } else {
            // Non-usable items are not consumed; each call adds their Heal and RecoverMana to
            // these player totals again.
            player.acuHeal += Heal;
            player.acuRecoverMana += RecoverMana;
        }
    }
    #endregion
    
    /// <summary>
    /// All stat labels come from the DynamicDescriptions language table.
    /// </summary>
    private string GetText(string id)
    {
        return Language.Get(id, "DynamicDescriptions");
    }
    
    /// <summary>
    /// Builds one fragment per nonzero stat in a fixed order, each starting with a space and ending
    /// with a period; positives get a leading +, negatives print their own minus sign, and
    /// fractional stats are shown as percentages, e.g. Critical 0.15 becomes +15%. Stats are read
    /// through the properties, so modifier bonuses at the current level are included.
    /// </summary>
    public string DynamicDescription()
    {
        string s = string.Empty;
        s += (Attack > 0 ? " +" + Attack + " " + GetText("Item_Attack") + ".": string.Empty);
        s += (Attack < 0 ? " " + Attack + " " + GetText("Item_Attack") + ".": string.Empty);
        s += (Hp != 0 ? (Hp > 0 ? " +" : " ") + Hp + " " + GetText("Item_Health") + "." : string.Empty);
        s += (Mp != 0 ? (Mp > 0 ? " +" : " ") + Mp + " " + GetText("Item_Magic") + "." : string.Empty);
        s += (Initiative > 0 ? " +" + Initiative + " " + GetText("Item_Initiative") + "." : string.Empty);
        s += (Initiative < 0 ? " " + Initiative + " " + GetText("Item_Initiative") + "." : string.Empty);
        s += (Aggro > 0 ? " +" + Aggro + " " + GetText("Item_Aggro") + "." : string.Empty);
        s += (Aggro < 0 ? " " + Aggro + " " + GetText("Item_Aggro") + "." : string.Empty);
        s += (Critical > 0 ? " +" + (Critical * 100).ToString("0") + "% " + GetText("Item_Critical") + "." : string.Empty);
        s += (Critical < 0 ? " " + (Critical * 100).ToString("0") + "% " + GetText("Item_Critical") + "." : string.Empty);
        s += (ExtraXP > 0 ? " +" + (ExtraXP * 100).ToString("0") + "% " + GetText("Item_ExtraXP") + "." : string.Empty);
        s += (ExtraXP < 0 ? " " + (ExtraXP * 100).ToString("0") + "% " + GetText("Item_ExtraXP") + "." : string.Empty);
        s += (XpPoints != 0 ? " " + XpPoints + " " + GetText("Item_XPPoints") + "." : string.Empty);
        // Reduction stats print a minus before the percentage, e.g. LessTravelCost 0.1 gives -10%.
        s += (LessResurectCost != 0 ? " -" + (LessResurectCost * 100).ToString("0") + "% " + GetText("Item_LessResurrectCost") + "." : string.Empty);
        s += (ExtraGoodieDuration > 0 ? " +" + ExtraGoodieDuration + " " + GetText("Item_ExtraGoodieDuration") + "." : string.Empty);
        s += (ExtraGoodieDuration < 0 ? " " + ExtraGoodieDuration + " " + GetText("Item_ExtraGoodieDuration") + "." : string.Empty);
        s += (LessTravelCost != 0 ? " -" + (LessTravelCost * 100).ToString("0") + "% " + GetText("Item_LessTravelCost") + "." : string.Empty);
        s += (IncreaseTravelSpeed != 0 ? " +" + (IncreaseTravelSpeed * 100).ToString("0") + "% " + GetText("Item_IncreaseTravelSpeed") + "." : string.Empty);
        s += (IncreaseRest != 0 ? " +" + (IncreaseRest * 100).ToString("0") + "% " + GetText("Item_IncreaseRest") + "." : string.Empty);
        s += (GoldBonusWhenBought != 0 ? " +" + (GoldBonusWhenBought * 100).ToString("0") + "% " + GetText("Item_GoldBonusWhenBought") + "." : string.Empty);
        s += (ExtraGold != 0 ? " +" + (ExtraGold * 100).ToString("0") + "% " + GetText("Item_ExtraGold") + "." : string.Empty);
        s += (CanFight7Monsters ? " " + GetText("Item_CanFight7Monsters") + "." : string.Empty);
        s += (CanHave5Players ? " " + GetText("Item_CanHave5Players") + "." : string.Empty);
        s += (IncreaseItemFind != 0 ? " +" + (IncreaseItemFind * 100).ToString("0") + "% " + GetText("Item_IncreaseItemFind") + "." : string.Empty);
        s += (LessBlacksmithCost != 0 ? " -" + (LessBlacksmithCost * 100).ToString("0") + "% " + GetText("Item_LessBlacksmithCost") + "." : string.Empty);
        s += (ExtraCraftingChance != 0 ? " +" + (ExtraCraftingChance * 100).ToString("0") + "% " + GetText("Item_ExtraCraftingChance") + "." : string.Empty);
        s += (ExtraMiningChance != 0 ? " +" + (ExtraMiningChance * 100).ToString("0") + "% " + GetText("Item_ExtraMiningChance") + "." : string.Empty);
        s += (ExtraGatheringChance != 0 ? " +" + (ExtraGatheringChance * 100).ToString("0") + "% " + GetText("Item_ExtraGatheringChance") + "." : string.Empty);
        s += (HpSteal != 0 ? " " + (HpSteal * 100).ToString("0") + "% " + GetText("Item_HpSteal") + "." : string.Empty);
        s += (MpSteal != 0 ? " " + (MpSteal * 100).ToString("0") + "% " + GetText("Item_MpSteal") + "." : string.Empty);
        s += (HpPercentage != 0 ? " +" + (HpPercentage * 100).ToString("0") + "% " + GetText("Item_HpPercentage") + "." : string.Empty);
        s += (MpPercentage != 0 ? " +" + (MpPercentage * 100).ToString("0") + "% " + GetText("Item_MpPercentage") + "." : string.Empty);
        s += (ExtraSkillDuration > 0 ? " +" + ExtraSkillDuration + " " + GetText("Item_ExtraSkillDuration") + "." : string.Empty);
        s += (ExtraSkillDuration < 0 ? " " + ExtraSkillDuration + " " + GetText("Item_ExtraSkillDuration") + "." : string.Empty);
        s += (ExtraPotionEffect != 0 ? " +" + (ExtraPotionEffect * 100).ToString() + "% " + GetText("Item_ExtraPotionEffect") + "." : string.Empty);
        s += (Lucky > 0 ? " +" + Lucky + " " + GetText("Item_Lucky") + "." : string.Empty);
        s += (CauseImmunity ? " " + GetText("Item_CauseImmunity") + "." : string.Empty);
        s += (CauseConfusion ? " " + GetText("Item_CauseConfusion") + "." : string.Empty);
        s += (Resurrect ? " " + GetText("Item_Resurrect") + "." : string.Empty);
        s += (IncreaseAllSkills != 0 ? " +" + IncreaseAllSkills + " " + GetText("Item_IncreaseAllSkills") + "." : string.Empty);
        // The skill's display name comes from GameLibrary, looked up by the IncreaseOneSkill
        // string.
        s += (IncreaseOneSkillAmount != 0 ? " +" + IncreaseOneSkillAmount + " " + GetText("Item_IncreaseOneSkill") + " " + GameLibrary.Instance.GetSkill(IncreaseOneSkill).SkillName + "." : string.Empty);
        s += (DmgRange != 0 ? DmgRange * 100 + "% " + GetText("Item_DmgRange") + "." : string.Empty);
        s += (ExperienceOnQuests != 0 ? ExperienceOnQuests * 100 + "% " + GetText("Item_ExperienceOnQuests") + "." : string.Empty);
        // When all four resistances are equal and nonzero they collapse into one fragment, e.g.
        // 0.1 each gives +10% with the ResistAll label; otherwise each nonzero resistance gets its
        // own fragment.
        if (ResistPhysical == ResistMagical && ResistMagical == ResistDivine && ResistDivine == ResistNature && ResistNature != 0) {
            s += " +" + (ResistPhysical * 100).ToString() + "% " + GetText("Item_ResistAll");
        } else {
            s += (ResistPhysical != 0 ? " +" + (ResistPhysical * 100).ToString() + "% " + GetText("Item_ResistPhysical") + "." : string.Empty);
            s += (ResistMagical != 0 ? " +" + (ResistMagical * 100).ToString() + "% " + GetText("Item_ResistMagical") + "." : string.Empty);
            s += (ResistNature != 0 ? " +" + (ResistNature * 100).ToString() + "% " + GetText("Item_ResistNature") + "." : string.Empty);
            s += (ResistDivine != 0 ? " +" + (ResistDivine * 100).ToString() + "% " + GetText("Item_ResistDivine") + "." : string.Empty);
        }
        if (itemType == ItemType.Usable && Duration > 0) {
            // The Item_Duration text carries an [X] placeholder that is replaced with the unscaled
            // duration.
            s += " " + GetText("Item_Duration").Replace("[X]", Duration.ToString()) + ".";
        }
        // Usable items use the Restore label, other types the Regen label, matching how UseItem
        // applies Heal and RecoverMana.
        s += (Heal != 0 ? (itemType != ItemType.Usable ? " " + GetText("Item_Regen") + " " : " " + GetText("Item_Restore") + " ") + Heal + " HP." : string.Empty);
        s += (RecoverMana != 0 ? (itemType != ItemType.Usable ? " " + GetText("Item_Regen") + " " : " " + GetText("Item_Restore") + " ") + RecoverMana + " MP." : string.Empty);
        
        var fdesc = Language.Get("Item_Description_" + name, "Items");
        // A text shorter than 3 characters means no fragment was added; the NoAttributes line is
        // used only when the item also lacks a localized description and modifier pools.
        if (s.Length < 3 && fdesc.Contains("MISSING LANG") && !HasRandomModifiers) {
            s = " " + GetText("Item_NoAttributes") + ".";
        }
        return s;
    }
    
    /// <summary>
    /// Two missing items are equal, and Unity's bool conversion makes destroyed objects count as
    /// missing; otherwise items match on GameObject name, both modifiers and levelRequirement, so
    /// clones of one template with the same rolls and level compare equal.
    /// </summary>
    public static bool operator ==(Item i1, Item i2)
    {
        return ((!i1 && !i2) ? true : ((i1 && i2) && (i1.name == i2.name && i1.currPrefix == i2.currPrefix && i1.currSufix == i2.currSufix && i1.levelRequirement == i2.levelRequirement)));
    }
    /// <summary>
    /// Spelled out as the exact negation of == over the same fields: one side missing, or both
    /// present and any field differing.
    /// </summary>
    public static bool operator !=(Item i1, Item i2)
    {
        return ((!i1 && i2) || (i1 && !i2) || (i1 && i2) && (i1.name != i2.name || i1.currPrefix != i2.currPrefix || i1.currSufix != i2.currSufix || i1.levelRequirement != i2.levelRequirement));
    }
}
