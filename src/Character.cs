/*
 * Represents one battle participant, player or monster, whose combat stats are rebuilt on every
 * read from its class and level plus sums of buffs, passive skills, class weapon and armor,
 * equipped items and party-wide bonuses kept on GameManager. Game code never sets hp, mp or
 * experience directly: it moves hpTarget, mpTarget and experienceTarget, and FixedUpdate steps the
 * shown values toward them, levelling up and starting the death sequence along the way. A turn
 * runs through TakeAction, which applies periodic buff and item effects, runs passive skills,
 * calls the overridable Action unless the character is stunned or asleep, then counts the status
 * counters down by one. Damage and healing requests change only the targets, clamped to the
 * current maxima.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclasses supply turn behaviour by overriding Action. Everything else, including the stat math
/// and the turn order, is shared here.
/// </summary>
public class Character : MonoBehaviour 
{
    //==========
    // Attributes configured in the inspector
    public CharacterClass characterClass;                                                   //Determines most of the char stats
    public int level;                                                                       //Determines most of the char stats (in addition to it's class)
    public bool isElite;                                                                    //Determines most of the char stats (in addition to it's class)
    public bool isGiant;                                                                    //Determines the size of the character
    public string spriteName;                                                               //The static spriteName of the character. Inserted in the inspector or placed in the editor folder named after the prefab in a naming convention like this "Author - Name".
    public Skill passiveSkill;                                                              //The passive skill used by this character
    public Vector3 hatOffset;                                                               
    /// <summary>
    /// Base local position for every effect CreateEffect spawns on this character. Each effect's
    /// own offset, divided by three, is added to it.
    /// </summary>
    public Vector3 attackEffectOffset;                                                      
    /// <summary>
    /// Played when Damage drops hpTarget to zero. An empty string falls back to "effect_die".
    /// </summary>
    public string dieAudioEffect;                                                           
    /// <summary>
    /// Set to true by LevelUp.
    /// </summary>
    public bool levelUpNotice;                                                             
    public float dmgRange = 0.10f;                                                          //The Damage Range this Character's attacks will produce. EX: In a 10% Damage Range Attack: (10 - 10*0.1) ~ (10 + 10*0.1) = (10 - 1) ~ (10 + 1) = 9 to 11.
    public List<string> questPreRequesite;                                                  //If a quest is here the module will not be loaded until the player finishs the quests. This is a list of quests, ALL OF THEM NEED TO BE SOLVED.
    //It's also used to prevent exploits by selling modules or making the player buy a module that can cure another character, AND then not being able to cure that another character

    [HideInInspector]public Character target;                           
    //==========
    // Status
    [HideInInspector] public int hp;                                                     //Current amount of HP
    /// <summary>
    /// Damage, Heal, SpendMana and ResetStats all write this value and keep it inside 0..maxHP.
    /// FixedUpdate only walks hp toward it.
    /// </summary>
    [HideInInspector] public int hpTarget;                                               //Value that hp should go through it's lerp until it's value is equal to target
    [HideInInspector] public int mp;                                                     //Current amount of MP
    [HideInInspector] public int mpTarget;                                               //Value that mp should go through it's lerp until it's value is equal to target
    /// <summary>
    /// Set as soon as Damage takes hpTarget to zero, before the shown hp has drained. Die sets it
    /// again later.
    /// </summary>
    [HideInInspector] public bool isDead = false;                                        //Determines if the character is dead          
    [HideInInspector] public bool underCover = false;                                     //Under cover from AI in LogicThreat
    [HideInInspector] public bool myTurn = false;                                         //True if this char is the current char to receive some command                                     
    /// <summary>
    /// Also used as the index into GameManager.monsterSlots in Die, and passed to chat lines and to
    /// item UseItem calls.
    /// </summary>
    [HideInInspector] public int position;                                               //Position of this character in the Battle Queue. Is managed by the class GameManager. 
    /// <summary>
    /// The displayed counter. It is reset to 0 on every level up.
    /// </summary>
    [HideInInspector] public int experience;                                             //Value that exp should go until it's equal to target
    /// <summary>
    /// GainExp adds to this. FixedUpdate subtracts each level threshold from it as the displayed
    /// counter reaches that threshold.
    /// </summary>
    [HideInInspector] public int experienceTarget;                                       //end result how many exps this char has
    [HideInInspector] public int skillPoints;                                            //Skill points available for the player to invest in his skills via user interface 
    [HideInInspector] public bool isPlayer;                                              //Is it a player or a monster? This is used to position the character correctly on the screen and to identify attributes unique for each part


    //Charge Effects
    [HideInInspector] public int stunned;
    /// <summary>
    /// Turns left asleep. An attacker always crits a sleeping target, and any damage above zero
    /// wakes it.
    /// </summary>
    [HideInInspector] public int sleeping;
    /// <summary>
    /// Turns left in which incoming damage is halved before resistances apply.
    /// </summary>
    [HideInInspector] public int immune;
    /// <summary>
    /// Turns left confused. Confused adds one turn to any duration while the party is confused.
    /// </summary>
    [HideInInspector] public int confused;

    /// <summary>
    /// Looping visual created by Sleep. Sleep(0) clears the counter only when this object exists.
    /// </summary>
    private GameObject sleepingEffect;
    private GameObject stunnedEffect;
    /// <summary>
    /// Flipped on every CreateEffect call, so successive effects alternate between normal and
    /// mirrored facing.
    /// </summary>
    private bool invertEffect;

    [HideInInspector] public float tweenPosition;

    //==========
    // Player-specific attributes, used to show the player profile, stash, skills etc
    [HideInInspector] public int weaponIndex;
    /// <summary>
    /// Index into characterClass.listArmors, just as weaponIndex indexes listWeapons. The Passive*
    /// sums read both entries with no bounds check, so for players they must point at existing
    /// entries.
    /// </summary>
    [HideInInspector] public int armorIndex;
    /// <summary>
    /// Passive entries add to the Passive* stat sums only when their Level is above 0. Every
    /// passive entry runs PassiveAction each turn, whatever its level.
    /// </summary>
    [HideInInspector] public List<Skill> skills;                                        //List of skills known to this character
    /// <summary>
    /// AddBuff keeps at most one buff per name.
    /// </summary>
    [HideInInspector] public List<Buff> buffs;                                          //All buffs this character is affected NEOW
    /// <summary>
    /// Empty slots are null, and every loop over this array skips them.
    /// </summary>
    [HideInInspector] public Item[] equippedItems;                                      //Access TO ITEMS LIKE THIS:  equippedItems[(int)EquipmentSlot]         THIS CHANGED because dictionary cannot be serialized
    [HideInInspector] public int auxInitiative;
    
    /// <summary>
    /// Resistances are fractions of incoming damage removed. 0.25 takes 25% off, and a negative
    /// value adds damage and triggers the "SuperEffective" label in Damage.
    /// </summary>
    public float baseResistPhysical;
    public float baseResistMagical;
    public float baseResistNature;
    public float baseResistDivine;									//leaving it like this to make save files compatible with previous version

    //==========
    [HideInInspector] public int acuDamage;                                               //Accumulated damage for Blitz
    [HideInInspector] public int acuHeal;                                                //Accumulated healing for Blitz
    [HideInInspector] public int acuRecoverMana;                                          //Accumulated mana for Blitz
    /// <summary>
    /// Players use their raw level. Monsters add 30 per gamePlus and, when isLevelBasedOnGroup is
    /// set, the party's levelAvg: level 5, gamePlus 1 and levelAvg 10 give 45. This value drives
    /// class stats, while level-up thresholds use the raw level field.
    /// </summary>
    public int Level { get { return level + (isPlayer ? 0 : GameManager.Instance.gamePlus*30) + (!isPlayer && isLevelBasedOnGroup ? GameManager.Instance.levelAvg : 0); } }
    /// <summary>
    /// Looks up the GameObject name in the "Characters" language table.
    /// </summary>
    public string charName { get { return Language.Get(this.name, "Characters"); } }
    /// <summary>
    /// Floored at 1, so negative bonuses can never produce zero or negative attack.
    /// </summary>
    public int attack { get {return Mathf.Max(this.characterClass.GetAttack(Level, isElite, !isPlayer) + PassiveAttack(), 1); } }
    /// <summary>
    /// Players add gear and party-wide range to the inspector value, while monsters use dmgRange
    /// alone.
    /// </summary>
    public float DmgRange { get { return dmgRange + PassiveDmgRange(); } }
    /// <summary>
    /// Flat bonuses are added before the percentage is applied. Class HP 100 plus 20 flat with a
    /// 0.1 bonus gives round(120 × 1.1) = 132.
    /// </summary>
    public int maxHP { get { return Mathf.RoundToInt((this.characterClass.GetMaxHP(Level, isElite, !isPlayer) + PassiveMaxHP()) * (1.00f + PassiveHPPercentage())); } }
    /// <summary>
    /// Same formula as maxHP, but the class lookup takes no monster flag.
    /// </summary>
    public int maxMP { get { return Mathf.RoundToInt((this.characterClass.GetMaxMP(Level, isElite) + PassiveMaxMP()) * (1.00f + PassiveMPPercentage())); } }
    public int initiative { get { return characterClass.initiative + PassiveInitiative(); } }
    /// <summary>
    /// Floored at 1. exposure is derived from this value through Helper.Exposure.
    /// </summary>
    public int aggro { get { return Mathf.Max(this.characterClass.aggro + PassiveAggro(), 1); } }
    public float critical { get { return characterClass.critical + PassiveCritical(); } }
    public float exposure { get { return Helper.Exposure(this.aggro, false); } }
    public float hpSteal { get { return PassiveHPSteal(); } }
    public float mpSteal { get { return PassiveMPSteal(); } }
    public bool deathMark;
    /// <summary>
    /// PassiveLuck leaves out the party-wide extraLucky that PassiveExtraLucky includes.
    /// </summary>
    public int luck { get { return PassiveLuck(); } }
    public bool isLevelBasedOnGroup;
    /// <summary>
    /// Base value plus buffs, and for players also skills, gear and party bonuses. Damage reads
    /// these four properties.
    /// </summary>
    public float resistPhysical { get { return baseResistPhysical + PassiveResistPhysical(); } }
    public float resistMagical { get { return baseResistMagical + PassiveResistMagical(); } }
    public float resistNature { get { return baseResistNature + PassiveResistNature(); } }
    public float resistDivine { get { return baseResistDivine + PassiveResistDivine(); } }
    
    #region Unity Events

    /// <summary>
    /// Each fixed step moves hp and mp by 1/25 of the remaining gap, using integer division and at
    /// least 1 point. Going from 100 toward 0 steps by 4 at first, then by 1 once the gap is under
    /// 50. The death check runs before the hp step, so Die starts on the single step where hp sits
    /// at 1 with a target of 0, just before hp reaches 0.
    /// </summary>
    public virtual void FixedUpdate()
    {
        // Die
        if (hp == 1 && hpTarget == 0)
            StartCoroutine(Die());

        // Update HP
        if (hp != hpTarget)
            hp += (hpTarget > hp ? Mathf.Max((hpTarget - hp) / 25, 1) : Mathf.Min((hpTarget - hp) / 25, -1));

        // Update MP
        if (mp != mpTarget) 
            mp += (mpTarget > mp ? Mathf.Max((mpTarget - mp) / 25, 1) : Mathf.Min((mpTarget - mp) / 25, -1));

        // Update experience
        if (experience != experienceTarget)
        {
            // Experience approaches its target by 1/20 of the gap, at least 1 point per step.
            experience += (experienceTarget > experience ? Mathf.Max((experienceTarget - experience) / 20, 1) : Mathf.Min((experienceTarget - experience) / 20, -1));
            // The loop re-checks against the new level's threshold, so a large gain can level up
            // more than once. With target 150 and threshold 100, experience reaches 100, the
            // target drops to 50, experience restarts at 0 and the level rises.
            while (experience >= Helper.ExpToNextLevel(level))
            {
                experienceTarget -= Helper.ExpToNextLevel(level);
                experience = 0;
                LevelUp();
            }
        }
    }

    /// <summary>
    /// Raises the raw level and grants one skill point. ResetStats then refills hpTarget and
    /// mpTarget to the new maxima and clears the stun, sleep, immune and confused counters before
    /// the characters are saved.
    /// </summary>
    private void LevelUp()
    {
        ++level;
        levelUpNotice = true;
        skillPoints += 1;

        ChatManager.Instance.RandomChat(ChatCategory.LevelUp, 0.5f, position);

        // The fireworks effect only plays while MasterManager reports itself available.
        if (MasterManager.Instance.isAvailable)
        {
            this.CreateEffect("fireworks", false);
        }

        ResetStats();
        SaveManager.Instance.SaveCharacters();

        // Acheivement
        if (level == 5)
            Achievement.report("knightspp.achievement.level5");

        // Acheivement
        if (level == 15)
            Achievement.report("knightspp.achievement.level15");

        // Acheivement
        if (level == 30)
        {
            Achievement.report("knightspp.achievement.level30");

            // Counts every hero in GameManager.players, including this one, so the trio and group
            // reports need 3 and 5 heroes at level 30 or higher.
            List<Character> listHeroes = new List<Character>(GameManager.Instance.players.Values);
            if (listHeroes.FindAll(obj => { return obj.level >= 30; }).Count >= 3)
                Achievement.report("knightspp.achievement.level30trio");
            if (listHeroes.FindAll(obj => { return obj.level >= 30; }).Count >= 5)
                Achievement.report("knightspp.achievement.level30group");
        }

        Score.report("knightspp.leaderboard.level", level);
        MetricsManager.Instance.SendData("Level", level.ToString());
    }
        
    #endregion

    #region Methods

    /// <summary>
    /// Must be run as a coroutine. UpdateCharacter is awaited first so that periodic damage can
    /// kill the character before it acts.
    /// </summary>
    public IEnumerator TakeAction()
    {
        yield return StartCoroutine(UpdateCharacter());        
        // The early exit also skips the counter decrements below, so a dead character's statuses
        // stay as they were.
        if (isDead || hpTarget == 0) yield break;
        
        UpdatePassiveSkills();
        // A stunned or sleeping character loses its action, but its counters still tick down
        // below.
        if (stunned <= 0 && sleeping <= 0)
        {
            myTurn = true;
            yield return StartCoroutine(Action());
            myTurn = false;
        }

        // Passing counter − 1 lets each setter clear its visual when it reaches zero. For
        // Confused, the extra turn added while partyConfused is set keeps the counter from
        // falling: 2 becomes Confused(1), which sets it back to 2.
        Stun(stunned - 1);
        Sleep(sleeping - 1);
        Immune(immune - 1);
        Confused(confused - 1);
    }
    
    /// <summary>
    /// Does nothing by default and ends at once. TakeAction holds myTurn true while an override
    /// runs.
    /// </summary>
    public virtual IEnumerator Action()
    {
        yield break;
    }

    /// <summary>
    /// bonusDmg is an extra fraction on top of ×1, so 0.5 deals 150%. The effect name is shown on
    /// the target, and the damage type picks which of the target's resistances applies.
    /// </summary>
    public void AttackTarget(Character targetChar, float bonusDmg, string effect, DamageType type)
    {
		bonusDmg += 1;
        // A crit adds one more full attack value. A critical of 1 or more always crits, and 0 or
        // less never does.
        int finalCritRoll = (UnityEngine.Random.Range(0f, 1f) <= critical) ? this.attack : 0;
		
		if (targetChar.sleeping > 0)
			finalCritRoll = attack;
		
		if (finalCritRoll > 0)
			targetChar.CreateEffect("critical", false);
		
        // With attack 10, DmgRange 0.1 and bonusDmg 0, this is a random value in 9..11. A crit
        // turns that into 19..21, and bonusDmg 0.5 scales it to about 28..32.
        int dmg = Mathf.RoundToInt((UnityEngine.Random.Range(this.attack * (1 - this.DmgRange), this.attack * (1 + this.DmgRange)) + finalCritRoll) * bonusDmg);

        // Steal is computed on the damage before the target's immunity and resistance apply.
        // hpSteal 0.1 on 25 damage heals ceil(2.5) = 3. The int overloads of Heal and RecoverMana
        // do nothing when already full.
        if (hpSteal > 0)
        	Heal(Mathf.CeilToInt(hpSteal * dmg));
		if (mpSteal > 0)
			RecoverMana(Mathf.CeilToInt(mpSteal * dmg));
		
		
		targetChar.Damage(dmg, effect, type);
    }

    /// <summary>
    /// Only the targets are set, so the shown hp and mp climb to the new maxima over the following
    /// fixed steps.
    /// </summary>
    public void ResetStats()
    {
        hpTarget = maxHP;
        mpTarget = maxMP;

        // Reset charge buffs
        Stun(0);
        Sleep(0);
        Immune(0);
        Confused(0);

        // make sprites look nice
        foreach (UISprite sprite in GetComponentsInChildren<UISprite>())
            sprite.MakePixelPerfect();
    }

    /// <summary>
    /// Elites only get the "StunImmune" label, and their counter is left untouched. A fresh stun
    /// replaces the remaining duration rather than adding to it, and one looping effect is reused.
    /// </summary>
    public void Stun(int duration)
    {
        if (duration > 0)
        {
            if (isElite)
            {
                Helper.LabelEffect(Language.Get("StunImmune", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
                return;
            }
            if (stunnedEffect == null)
            {
                stunnedEffect = CreateEffect("stun",true);
            }
            stunned = duration;
        }
        else
        {
            // The counter is cleared only when the looping effect exists. Zero or negative
            // durations otherwise leave stunned as it is.
            if (stunnedEffect != null)
            {
                Destroy(stunnedEffect);
                stunned = 0;
            }
        }
    }

    /// <summary>
    /// Same rules as Stun: elites are immune, a new duration overwrites the old one, and the
    /// looping visual is created once.
    /// </summary>
    public void Sleep(int duration)
    {
        if (duration > 0)
        {
            if (isElite)
            {
                Helper.LabelEffect(Language.Get("SleepImmune", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
                return;
            }
            if (sleepingEffect == null)
            {
                sleepingEffect = CreateEffect("sleep",true);
            }
            sleeping = duration;
        }
        else
        {
            if (sleepingEffect != null)
            {
                Destroy(sleepingEffect);
                sleeping = 0;
            }
        }
    }

    /// <summary>
    /// Zero or negative input clears immunity, so the decrement in TakeAction never leaves a
    /// negative count.
    /// </summary>
    public void Immune(int duration)
    {
        if (duration > 0)
        {
            immune = duration;
        }
        else
        {
            immune = 0;
        }
    }

    /// <summary>
    /// The party-wide flag adds one turn before the sign check, so Confused(0) leaves a confused
    /// party member with one turn.
    /// </summary>
    public void Confused(int duration)
    {
        if (GameManager.Instance.partyConfused)
            ++duration;
        if (duration > 0)
        {
            confused = duration;
        }
        else
        {
            confused = 0;
        }
    }

    /// <summary>
    /// Works only on hpTarget. Immunity is applied first, then the resistance for the given type,
    /// then the clamp to 0..maxHP.
    /// </summary>
    public void Damage(int dmg, DamageType type)
    {
        // Returns before the wake-up step, so a hit of zero or less leaves a sleeping character
        // asleep.
        if (dmg <= 0)
        {
            Helper.LabelEffect("0", this.transform.position + Vector3.up * 0.5f, 1.5f);
            return;
        }
        
        if(immune>0)
        {
            // Halved and rounded, but never below 1: 40 becomes 20, and 1 stays 1.
            dmg = Mathf.RoundToInt(Mathf.Max(dmg/2f, 1));
        }
		
		if (type == DamageType.Magical)
		{
			// The remaining fraction scales the damage. 20 magical damage with resistMagical 0.25
			// becomes 15, and with −0.5 it becomes 30.
			dmg = Mathf.RoundToInt(dmg * (1f-resistMagical));
			if (resistMagical > 0)
				Helper.LabelEffect(Language.Get("ResistMagical", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
		}
		else if (type == DamageType.Nature)
		{
			dmg = Mathf.RoundToInt(dmg * (1f-resistNature));
			if (resistNature > 0)
				Helper.LabelEffect(Language.Get("ResistNature", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
		}
		else if (type == DamageType.Divine)
		{
			dmg = Mathf.RoundToInt(dmg * (1f-resistDivine));
			if (resistDivine > 0)
				Helper.LabelEffect(Language.Get("ResistDivine", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
		}
		else
		{
			// Any type not matched above, Physical included, uses the physical resistance.
			dmg = Mathf.RoundToInt(dmg * (1f-resistPhysical));
			if (resistPhysical > 0)
				Helper.LabelEffect(Language.Get("ResistPhysical", "DynamicDescriptions"), this.transform.position + Vector3.up, 1);
		}
		
		// A negative resistance for the incoming type shows the "SuperEffective" label and the
		// crit visual.
		if ((type == DamageType.Magical && resistMagical < 0) || 
		    (type == DamageType.Divine && resistDivine < 0) || 
		    (type == DamageType.Physical && resistPhysical < 0) || 
		    (type == DamageType.Nature && resistNature < 0))
		{
			//Do the floating text "Super Effective" and also the crit effect
			Helper.LabelEffect(Language.Get("SuperEffective", "DynamicDescriptions"), this.transform.position + Vector3.up, 1, new Vector3(0, 0.7f), Color.green);
			this.CreateEffect("critical", false);
		}

		if (sleeping > 0)
            Sleep(0);

        // The label grows with the share of maxHP lost, from 1.5 up to 1.8 for a hit equal to
        // maxHP.
        Helper.LabelEffect("-" + dmg, this.transform.position + Vector3.up * 0.5f, Mathf.Lerp(1.5f, 1.8f, (float)dmg / (float)this.maxHP));
        hpTarget -= dmg;
        hpTarget = Mathf.Clamp(hpTarget, 0, this.maxHP);

        if (!isPlayer) 
        { 
            // Only monsters get the punch shake.
            iTween.PunchPosition(this.gameObject, iTween.Hash("x", 0.2f, "time", 0.3f));
        }

		StartCoroutine(BlinkRed());
        // Player chat fires only while the target is above 0 and under 20% of maxHP.
        if (isPlayer && hpTarget < this.maxHP * 0.2f && hpTarget>0)
        {
            ChatManager.Instance.RandomChat(ChatCategory.HPLow, 0.5f, position);
        }
        // The death sound plays here, while the visual death sequence waits for FixedUpdate to
        // drain the shown hp down to 1.
        if (hpTarget <= 0)
        {
            MediaLibrary.Instance.PlayAudio(dieAudioEffect.Length > 0 ? dieAudioEffect : "effect_die");
            isDead = true;
        }
	}

    /// <summary>
    /// The original colours are saved in sprite order, skipping any sprite whose GameObject name
    /// contains "buff". After 0.1 s they are restored by walking the same list with the same
    /// filter, so the running index lines up with the saved colours.
    /// </summary>
    private IEnumerator BlinkRed()
    {
        List<Color> listColor = new List<Color>();
        List<UISprite> sprites = new List<UISprite>();
        sprites.AddRange(GetComponentsInChildren<UISprite>());
        sprites.ForEach(obj => { if (obj != null && !obj.gameObject.name.Contains("buff")) { listColor.Add(obj.color); obj.color = Color.red; } });
        yield return new WaitForSeconds(0.1f);
        int i = 0;
        sprites.ForEach(obj => { if (obj != null && !obj.gameObject.name.Contains("buff")) { obj.color = listColor[i]; i++; } });
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Refreshes the battle order panel by sending it OnEnable. For players it deactivates every
    /// buff and stops there, while monsters blink out and have their slot disabled.
    /// </summary>
    IEnumerator Die()
    {
        isDead = true;
        ScreenHelper.Instance.GetScreen("Panel-BattleOrder").SendMessage("OnEnable",SendMessageOptions.DontRequireReceiver);

        if (isPlayer)
        {
            // Iterating a copy keeps the loop valid even if Deactivate changes the buffs list.
            var aux = new List<Buff>(buffs);
            foreach (Buff b in aux)
            {
                if (b != null)
                {
                    b.Deactivate();
                }
            }
            yield break;
        }

        List<UISprite> sprites = new List<UISprite>();
        sprites.AddRange(GetComponentsInChildren<UISprite>());
        // Six blink cycles: each hides the sprites for 0.05 s, then shows them for 0.05 × i s, so
        // the visible gaps shrink from 0.3 s to 0.05 s.
        for (int i = 6; i>0; i--)
        {
            sprites.ForEach(obj => { if (obj != null) obj.enabled = false; });
            yield return new WaitForSeconds(0.05f);
            sprites.ForEach(obj => { if (obj != null) obj.enabled = true; });
            yield return new WaitForSeconds(0.05f*i);
        }
        sprites.ForEach(obj => { if (obj != null) obj.enabled = false; });
        // position must be a valid index into GameManager.monsterSlots.
        GameManager.Instance.monsterSlots[position].gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// An empty effect name applies the damage with no visual.
    /// </summary>
    public void Damage(int dmg, string effect, DamageType type)
    {
        Damage(dmg, type);
        if (effect.Length > 0) 
            CreateEffect(effect, false);
    }

    /// <summary>
    /// Builds an effect instance from the MediaLibrary prefab of that name and parents it to this
    /// character. The mirror toggle flips even when the effect itself cannot be inverted.
    /// </summary>
    public GameObject CreateEffect(string name,bool loop)
    {
        GameObject effect = (GameObject)GameObject.Instantiate(MediaLibrary.Instance.GetEffectByName(name));
        effect.transform.parent = this.transform;
        effect.transform.localPosition = this.attackEffectOffset + effect.GetComponent<Effect>().offset/3f;
        if (invertEffect && !effect.GetComponent<Effect>().canNotInvert)
        {
            effect.transform.eulerAngles = new Vector3(0, 180, 0);
        }
        invertEffect = !invertEffect;
        // make sprites look nice
        foreach (UISprite sprite in effect.GetComponentsInChildren<UISprite>())
            sprite.MakePixelPerfect();
        
        // Removing DestroyOnTime keeps the effect alive until its owner destroys it, as Stun and
        // Sleep do for their looping visuals.
        if (loop)
        {
            DestroyImmediate(effect.GetComponent<DestroyOnTime>());
        }
        return effect;
    }
    
    /// <summary>
    /// Items of type Usable are rejected. Otherwise the slot is overwritten, and whatever it held
    /// is not moved to the stash here.
    /// </summary>
    public void Equip(Item item, int pos)
    {
        if (item.itemType == ItemType.Usable) //Error
            return;

        // Apply stats
        this.equippedItems[pos] = item;
        
        // Remove item from stash
        GameManager.Instance.RemoveItemFromStash(item);

        SaveManager.Instance.SaveItems();
        SaveManager.Instance.SaveCharacters();
    }

    /// <summary>
    /// Clears the slot without checking that it held this item, then puts the item in the stash.
    /// </summary>
    public void Unequip(Item item,int pos)
    {
        // Remove stats
        this.equippedItems[pos] = null;

        // Save item to stash
        GameManager.Instance.AddItemToStash(item);

        SaveManager.Instance.SaveItems();
        SaveManager.Instance.SaveCharacters();
    }

    /// <summary>
    /// Swaps two slots, and either may be empty.
    /// </summary>
    public void MoveEquipment(int from, int to)
    {
        Item aux = this.equippedItems[to];
        this.equippedItems[to] = this.equippedItems[from];
        this.equippedItems[from] = aux;

        SaveManager.Instance.SaveCharacters();
        SaveManager.Instance.SaveItems();
    }

    /// <summary>
    /// The extra percentage applies to the raw amount: 100 experience with ExtraXP 0.2 adds 120.
    /// </summary>
    public void GainExp(int amount)
    {
        experienceTarget += amount + Mathf.RoundToInt(amount * PassiveExtraXP());
    }

    /// <summary>
    /// Heals a fraction of maxHP, at least 1 point. With maxHP 200, 0.1 heals 20, and 0.001 still
    /// heals 1. The label shows the unrounded product formatted with no decimals.
    /// </summary>
    public void Heal(float percentageAmount)
    {
        if (hpTarget == this.maxHP) return;

        if (percentageAmount == 0)
            return;

		Helper.LabelEffect("+" + (this.maxHP * percentageAmount).ToString("0"), this.transform.position + Vector3.up * 0.2f, Mathf.Lerp(1.2f, 1.5f, percentageAmount), new Vector3(0, 0.7f), new Color(0.2f, 0.8f, 0.2f));
        hpTarget += Mathf.Max(Mathf.RoundToInt(this.maxHP * percentageAmount), 1);
        hpTarget = Mathf.Clamp(hpTarget, 0, this.maxHP);
    }

    /// <summary>
    /// Adds a fixed amount, clamped to maxHP. It does nothing when already at full target or when
    /// the amount is zero.
    /// </summary>
    public void Heal(int amount)
    {
        if (hpTarget == this.maxHP) return;
        
        if (amount == 0)
            return;

        Helper.LabelEffect("+" + amount, this.transform.position + Vector3.up * 0.2f, Mathf.Lerp(1.2f, 1.5f, (float)amount / maxHP), new Vector3(0, 0.7f), new Color(0.2f, 0.8f, 0.2f));
        hpTarget += amount;
        hpTarget = Mathf.Clamp(hpTarget, 0, this.maxHP);
    }

    /// <summary>
    /// Mana counterpart of Heal(float): a fraction of maxMP, at least 1 point, clamped to maxMP.
    /// </summary>
    public void RecoverMana(float percentageAmount)
    {
        if (mpTarget == this.maxMP) return;

        if (percentageAmount == 0)
            return;

		Helper.LabelEffect("+" + (this.maxMP * percentageAmount).ToString("0"), this.transform.position, Mathf.Lerp(1.2f, 1.5f, percentageAmount), new Vector3(0, 0.7f), new Color(0.4f, 0.4f, 0.9f));
        mpTarget += Mathf.Max(Mathf.RoundToInt(this.maxMP * percentageAmount), 1);
        mpTarget = Mathf.Clamp(mpTarget, 0, this.maxMP);
    }

    /// <summary>
    /// Mana counterpart of Heal(int).
    /// </summary>
    public void RecoverMana(int amount)
    {
        if (mpTarget == this.maxMP) return;
        
        if (amount == 0)
            return;

        Helper.LabelEffect("+" + amount, this.transform.position, Mathf.Lerp(1.2f, 1.5f, (float)amount / maxMP), new Vector3(0, 0.7f), new Color(0.4f, 0.4f, 0.9f));
        mpTarget += amount;
        mpTarget = Mathf.Clamp(mpTarget, 0, this.maxMP);
    }

    /// <summary>
    /// No label and no full-bar check. The target is only clamped at 0.
    /// </summary>
    public void SpendMana(int amount)
    {
        mpTarget -= amount;
        mpTarget = Mathf.Clamp(mpTarget, 0, this.maxMP);
    }

    /// <summary>
    /// Passes a fraction to both float overloads. Characters flagged dead get nothing.
    /// </summary>
    public void Rest(float amount)
    {
        if (!this.isDead)
        {
            Heal(amount);
            RecoverMana(amount);
        }
    }

    /// <summary>
    /// Buffs match by name. The old one is deactivated and removed before the new one is added, and
    /// the new buff is not activated here.
    /// </summary>
    public void AddBuff(Buff newBuff)
    {
        // Remove other uses
        Buff buff = buffs.Find(obj => {return (obj).name == (newBuff).name; });

        if (buff != null)
        {
            buff.Deactivate();
            buffs.Remove(buff);
        }

        buffs.Add(newBuff);
    }

    /// <summary>
    /// The per-turn upkeep TakeAction runs before anything else. Buffs update on a copy of the
    /// list, so updates can add or remove buffs safely.
    /// </summary>
    private IEnumerator UpdateCharacter()
    {
        acuDamage = 0;
        acuHeal = 0;
        acuRecoverMana = 0;

        // Apply skills effects
        List<Buff> auxList = new List<Buff>(buffs);
        foreach (Buff buff in auxList)
        {
            buff.UpdateBuff();
        }

        // Apply items individually
        if (isPlayer)
        {
            // For players, equipped items, every active party goodie, and the class weapon and
            // armor each run UseItem with this character's position. The weapon and armor are
            // skipped when the index is out of range or the entry is null.
            foreach (Item i in equippedItems)
                if (i != null) i.UseItem(position);
            foreach (Goodie g in GameManager.Instance.goodies.FindAll(obj => { return obj != null && obj.isActive;}))
                g.UseItem(position);
            if (this.characterClass.listWeapons.Count > this.weaponIndex && this.characterClass.listWeapons[this.weaponIndex] != null)
                this.characterClass.listWeapons[this.weaponIndex].UseItem(position);
            if (this.characterClass.listArmors.Count > this.armorIndex && this.characterClass.listArmors[this.armorIndex] != null)
                this.characterClass.listArmors[this.armorIndex].UseItem(position);
        }

        // Perform the actions
        if (acuHeal != 0)
        {
            // Heal runs before mana and both before damage, with 0.2 s pauses so each label is
            // visible.
            Heal(acuHeal);
            yield return new WaitForSeconds(0.2f);
        }
        if (acuRecoverMana != 0)
        {
            RecoverMana(acuRecoverMana);
            yield return new WaitForSeconds(0.2f);
        }
        if (acuDamage != 0)
        {
            // Accumulated damage always counts as Physical, so resistPhysical and immunity reduce
            // it.
            Damage(acuDamage, DamageType.Physical);
        }
    }

    /// <summary>
    /// Runs the character's own passive skill, then every learned skill of type Passive, whatever
    /// its level.
    /// </summary>
    void UpdatePassiveSkills()
    {
        if (passiveSkill)
        {
            passiveSkill.PassiveAction(this);
        }

        foreach (Skill skill in skills)
        {
            if (skill.skillType == SkillType.Passive)
            {
                skill.PassiveAction(this);
            }
        }
    }

    /// <summary>
    /// Every Passive* method follows this pattern. Buff values apply to everyone, while players
    /// also add the passive skill, learned passive skills above level 0, the class weapon and armor
    /// at the current indices, equipped items, and a GameManager party bonus.
    /// </summary>
    int PassiveAttack()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.attack;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.AttackStats;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.AttackStats;
            amount += this.characterClass.listWeapons[this.weaponIndex].Attack;
            amount += this.characterClass.listArmors[this.armorIndex].Attack;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Attack;
            amount += GameManager.Instance.playerAttack;
        }

        return amount;
    }

    /// <summary>
    /// Flat HP bonus, added before the percentage in maxHP.
    /// </summary>
    int PassiveMaxHP()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.hp;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.Hp;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.Hp;
            amount += this.characterClass.listWeapons[this.weaponIndex].Hp;
            amount += this.characterClass.listArmors[this.armorIndex].Hp;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Hp;
            amount += GameManager.Instance.playerHP;
        }

        return amount;
    }

    /// <summary>
    /// Fractional HP bonus: 0.1 here raises maxHP by 10%.
    /// </summary>
    float PassiveHPPercentage()
    {
        float amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.hpPercentage;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.HpPercentage;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.HpPercentage;
            amount += this.characterClass.listWeapons[this.weaponIndex].HpPercentage;
            amount += this.characterClass.listArmors[this.armorIndex].HpPercentage;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.HpPercentage;
            amount += GameManager.Instance.playerHPPercentage;
        }

        return amount;
    }

    /// <summary>
    /// Flat MP bonus, added before the percentage in maxMP.
    /// </summary>
    int PassiveMaxMP()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.mp;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.Mp;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.Mp;
            amount += this.characterClass.listWeapons[this.weaponIndex].Mp;
            amount += this.characterClass.listArmors[this.armorIndex].Mp;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Mp;
            amount += GameManager.Instance.playerMP;
        }

        return amount;
    }

    /// <summary>
    /// Fractional MP bonus applied in maxMP.
    /// </summary>
    float PassiveMPPercentage()
    {
        float amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.mpPercentage;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.MpPercentage;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.MpPercentage;
            amount += this.characterClass.listWeapons[this.weaponIndex].MpPercentage;
            amount += this.characterClass.listArmors[this.armorIndex].MpPercentage;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.MpPercentage;
            amount += GameManager.Instance.playerMPPercentage;
        }

        return amount;
    }

    /// <summary>
    /// The aggro property floors the total at 1.
    /// </summary>
    int PassiveAggro()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.aggro;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.Aggro;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.Aggro;
            amount += this.characterClass.listWeapons[this.weaponIndex].Aggro;
            amount += this.characterClass.listArmors[this.armorIndex].Aggro;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Aggro;
            amount += GameManager.Instance.playerAggro;
        }

        return amount;
    }

    /// <summary>
    /// Added to the class initiative.
    /// </summary>
    int PassiveInitiative()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.initiative;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.Initiative;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.Initiative;
            amount += this.characterClass.listWeapons[this.weaponIndex].Initiative;
            amount += this.characterClass.listArmors[this.armorIndex].Initiative;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Initiative;
            amount += GameManager.Instance.playerInitiative;
        }

        return amount;
    }
    
    /// <summary>
    /// A crit chance expressed as a probability from 0 to 1 and compared with a random roll in
    /// AttackTarget.
    /// </summary>
    float PassiveCritical()
    {
        float amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.critical;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.Critical;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.Critical;
            amount += this.characterClass.listWeapons[this.weaponIndex].Critical;
            amount += this.characterClass.listArmors[this.armorIndex].Critical;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Critical;
            amount += GameManager.Instance.playerCritical;
        }

        return amount;
    }

    /// <summary>
    /// The fraction of dealt damage returned as HP in AttackTarget.
    /// </summary>
    float PassiveHPSteal()
    {
        float amount = 0;
        
        foreach (Buff buff in buffs)
        {
            amount += buff.hpSteal;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.HpSteal;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.HpSteal;
            amount += this.characterClass.listWeapons[this.weaponIndex].HpSteal;
            amount += this.characterClass.listArmors[this.armorIndex].HpSteal;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.HpSteal;
            amount += GameManager.Instance.playerHPSteal;
        }
        
        return amount;
    }
    
    /// <summary>
    /// The fraction of dealt damage returned as MP in AttackTarget.
    /// </summary>
    float PassiveMPSteal()
    {
        float amount = 0;
        
        foreach (Buff buff in buffs)
        {
            amount += buff.mpSteal;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.MpSteal;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.MpSteal;
            amount += this.characterClass.listWeapons[this.weaponIndex].MpSteal;
            amount += this.characterClass.listArmors[this.armorIndex].MpSteal;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.MpSteal;
            amount += GameManager.Instance.playerMPSteal;
        }

        return amount;
    }

    /// <summary>
    /// Unlike most of these sums, this one is public.
    /// </summary>
    public int PassiveExtraSkillDuration()
    {
        int amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.extraSkillDuration;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.ExtraSkillDuration;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.ExtraSkillDuration;
            amount += this.characterClass.listWeapons[this.weaponIndex].ExtraSkillDuration;
            amount += this.characterClass.listArmors[this.armorIndex].ExtraSkillDuration;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.ExtraSkillDuration;
            amount += GameManager.Instance.extraSkillDuration;
        }
        
        return amount;
    }
    
    /// <summary>
    /// Only players gain from it, and neither buffs nor a party bonus count. GainExp multiplies the
    /// raw amount by this fraction.
    /// </summary>
    float PassiveExtraXP()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.extraXP;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.extraXP;
            amount += this.characterClass.listWeapons[this.weaponIndex].ExtraXP;
            amount += this.characterClass.listArmors[this.armorIndex].ExtraXP;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.ExtraXP;
        }
        
        return amount;
    }

    /// <summary>
    /// Sums passive skills, class gear and equipped items for players only. Monsters get 0.
    /// </summary>
    public float PassiveExtraPotionEffect()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.extraPotionEffect;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.extraPotionEffect;
            amount += this.characterClass.listWeapons[this.weaponIndex].ExtraPotionEffect;
            amount += this.characterClass.listArmors[this.armorIndex].ExtraPotionEffect;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.ExtraPotionEffect;
        }
        
        return amount;
    }
    
    /// <summary>
    /// Counts passive skills and equipped items only, not the class weapon or armor.
    /// </summary>
    public float PassiveLessBlacksmithCost()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.lessBlacksmithCost;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.lessBlacksmithCost;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.LessBlacksmithCost;
        }
        
        return amount;
    }
    
    /// <summary>
    /// Same sources as PassiveLessBlacksmithCost.
    /// </summary>
    public float PassiveLessResurectCost()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.lessResurectCost;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.lessResurectCost;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.LessResurectCost;
        }
        
        return amount;
    }
    
    /// <summary>
    /// Only passive skills count.
    /// </summary>
    public float PassiveLessPlayerCost()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.lessPlayerCost;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.lessPlayerCost;
        }
        
        return amount;
    }

    /// <summary>
    /// Includes the party-wide extraLucky, which the luck property's PassiveLuck leaves out.
    /// </summary>
    public int PassiveExtraLucky()
    {
        int amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.lucky;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.lucky;
            amount += this.characterClass.listWeapons[this.weaponIndex].Lucky;
            amount += this.characterClass.listArmors[this.armorIndex].Lucky;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Lucky;
            amount += GameManager.Instance.extraLucky;
        }
        
        return amount;
    }

    /// <summary>
    /// Added to baseResistPhysical.
    /// </summary>
    float PassiveResistPhysical()
    {
        float amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.resistPhysical;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.ResistPhysical;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.ResistPhysical;
            amount += this.characterClass.listWeapons[this.weaponIndex].ResistPhysical;
            amount += this.characterClass.listArmors[this.armorIndex].ResistPhysical;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.ResistPhysical;
            amount += GameManager.Instance.playerResistPhysical;
        }

        return amount;
    }

    /// <summary>
    /// Added to baseResistMagical.
    /// </summary>
    float PassiveResistMagical()
    {
        float amount = 0;

        foreach (Buff buff in buffs)
        {
            amount += buff.resistMagical;
        }

        if (isPlayer)
        {
            amount += this.passiveSkill.ResistMagical;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.ResistMagical;
            amount += this.characterClass.listWeapons[this.weaponIndex].ResistMagical;
            amount += this.characterClass.listArmors[this.armorIndex].ResistMagical;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.ResistMagical;
            amount += GameManager.Instance.playerResistMagical;
        }

        return amount;
    }
	
	/// <summary>
	/// Added to baseResistNature.
	/// </summary>
	float PassiveResistNature()
	{
		float amount = 0;

		foreach (Buff buff in buffs)
		{
			amount += buff.resistNature;
		}

		if (isPlayer)
		{
			amount += this.passiveSkill.ResistNature;
			foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
				amount += skill.ResistNature;
			amount += this.characterClass.listWeapons[this.weaponIndex].ResistNature;
			amount += this.characterClass.listArmors[this.armorIndex].ResistNature;
			foreach (Item i in equippedItems)
				if (i != null) amount += i.ResistNature;
			amount += GameManager.Instance.playerResistNature;
		}

		return amount;
	}
	
	/// <summary>
	/// Added to baseResistDivine.
	/// </summary>
	float PassiveResistDivine()
	{
		float amount = 0;

		foreach (Buff buff in buffs)
		{
			amount += buff.resistDivine;
		}

		if (isPlayer)
		{
			amount += this.passiveSkill.ResistDivine;
			foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
				amount += skill.ResistDivine;
			amount += this.characterClass.listWeapons[this.weaponIndex].ResistDivine;
			amount += this.characterClass.listArmors[this.armorIndex].ResistDivine;
			foreach (Item i in equippedItems)
				if (i != null) amount += i.ResistDivine;
			amount += GameManager.Instance.playerResistDivine;
		}

		return amount;
	}

    /// <summary>
    /// Same sources as PassiveExtraLucky except the party-wide extraLucky.
    /// </summary>
    int PassiveLuck()
    {
        int amount = 0;
        
        if (isPlayer)
        {
            amount += this.passiveSkill.lucky;
            foreach (Skill skill in skills.FindAll(obj => { return obj.skillType == SkillType.Passive && obj.Level > 0; }))
                amount += skill.lucky;
            amount += this.characterClass.listWeapons[this.weaponIndex].Lucky;
            amount += this.characterClass.listArmors[this.armorIndex].Lucky;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.Lucky;
        }

        return amount;
    }

   /// <summary>
   /// Added to dmgRange. Only gear and the party-wide value count, not skills or buffs.
   /// </summary>
   float PassiveDmgRange()
    {
        float amount = 0;
        
        if (isPlayer)
        {
            amount += this.characterClass.listWeapons[this.weaponIndex].DmgRange;
            amount += this.characterClass.listArmors[this.armorIndex].DmgRange;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.DmgRange;
            amount += GameManager.Instance.dmgRange;
        }

        return amount;
    }

   /// <summary>
   /// Counts only the class weapon and armor, equipped items and the party's extraSkillPoints.
   /// </summary>
   public int PassiveIncreaseAllSkills()
    {
        int amount = 0;
        
        if (isPlayer)
        {
            amount += this.characterClass.listWeapons[this.weaponIndex].IncreaseAllSkills;
            amount += this.characterClass.listArmors[this.armorIndex].IncreaseAllSkills;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.IncreaseAllSkills;
            amount += GameManager.Instance.extraSkillPoints;
        }

        return amount;
    }

   /// <summary>
   /// Returns 0 when no learned skill has this name. Otherwise it adds each piece of gear's
   /// IncreaseOneSkillAmount whose increaseOneSkill matches the name exactly.
   /// </summary>
   public int PassiveIncreaseOneSkill(string name)
    {
        int amount = 0;

        if (!skills.Exists(obj => {return obj.name == name; }))
            return amount;
        
        if (isPlayer)
        {
            amount += this.characterClass.listWeapons[this.weaponIndex].increaseOneSkill == name ? this.characterClass.listWeapons[this.weaponIndex].IncreaseOneSkillAmount : 0;
            amount += this.characterClass.listArmors[this.armorIndex].increaseOneSkill == name ? this.characterClass.listArmors[this.armorIndex].IncreaseOneSkillAmount : 0;
            foreach (Item i in equippedItems)
                if (i != null) amount += i.increaseOneSkill == name ? i.IncreaseOneSkillAmount : 0;
        }

        return amount;
    }
#endregion
}
