/*
 * Holds a skill's base values and per-level growth, works out its effective numbers from an
 * effective level, runs the skill in battle as a coroutine and builds its localized description
 * texts. UseSkill starts from caster.target and steps outward Range times. It calls
 * ApplyEffectOnTarget on each living target in turn. That method wraps the computed stats in a
 * Buff, activates it, applies the instant actions and removes the buff again when Duration is 0.
 * An optional callbackSkill copy then runs with the same level. The description methods fill
 * bracketed tokens in localized text, and they briefly change level or the callback component's
 * level and caster while doing so.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill : MonoBehaviour
{
	//basic skill information
	public Character caster;
	public string skillName;
	public string description;
	public string upgradeDescription;
	public string image;
	public string effect;
	public bool effectOnEveryTarget;
	public string audioEffect;
	public string buffAudioEffect;
	public float timeBeforeDamage;
	public float timeBetweenAttack;

	/// <summary>
	/// Together with callbackType, this decides whether ApplyEffectOnTarget runs the instant
	/// actions (attack, damage, stun and the rest): they run unless callbackType is true and this
	/// is false.
	/// </summary>
	public bool instantCallback = true;
	/// <summary>
	/// When true, the instance destroys its own GameObject at the end of UseSkill; it also takes
	/// part in gating the instant actions with instantCallback.
	/// </summary>
	public bool callbackType;
	/// <summary>
	/// Read only by Threshold; when false, every growth band and upgrade text uses a multiplier of
	/// 1.
	/// </summary>
	public bool falloffStats = true;//enables stats drop off past a certain level/ simply appease skills early on if they are lower tier (like starting skills), but keep higher tier skills from being OP
	/// <summary>
	/// Added to the global GameManager range in DmgRange; a total of 0.1 on Damage 44 gives
	/// minDamage round(39.6)=40 and maxDamage round(48.4)=48.
	/// </summary>
	public float dmgRange = 0.1f;//0.2 means 20% damage swing

	//skill type and damage type
	public SkillType skillType;
	public DamageType dmgType;

	//skill stats
	public int level;
	public int manaCost;
	public float manaCostPerLevel;
	public float attackBonus;
	public float attackBonusPerLevel;
	public bool performAttack;
	public int extraAttack;
	public float extraAttackPerLevel;
	public int damage;
	public float damagePerLevel;
	public int stun;
	public float stunPerLevel;
	public int sleep;
	public float sleepPerLevel;
	public int confused;
	public float confusedPerLevel;
	public int range;
	public float rangePerLevel;
	public int duration;
	public float durationPerLevel;
	int currTimer;
	public float attackStats;
	public float attackStatsPerLevel;
	public int hp;
	public float hpPerLevel;
	public float hpPercentage;
	public float hpPercentagePerLevel;
	public int mp;
	public float mpPerLevel;
	public float mpPercentage;
	public float mpPercentagePerLevel;
	public int sp;
	public float spPerLevel;
	public int aggro;
	public float aggroPerLevel;
	public int initiative;
	public float initiativePerLevel;
	public float critical;
	public float criticalPerLevel;
	public int heal;
	public float healPerLevel;
	public float hpSteal;
	public float hpStealPerLevel;
	public int recoverMana;
	public float recoverManaPerlevel;
	public float mpSteal;
	public float mpStealPerLevel;
	public int immune;
	public float immunePerLevel;
	public int extraSkillDuration;
	public float extraSkillDurationPerLevel;
	public float extraXP;
	public float extraXPPerLevel;
	public float resistPhysical;
	public float resistPhysicalPerLevel;
	public float resistMagical;
	public float resistMagicalPerLevel;
	public float resistNature;
	public float resistNaturePerLevel;
	public float resistDivine;
	public float resistDivinePerLevel;
	public float extraPotionEffect;
	public float lessBlacksmithCost;
	public float lessCraftingTime;
	public float lessResurectCost;
	public float lessPlayerCost;
	public bool changeSprite;
	/// <summary>
	/// UseSkill reads the minion type from the caster's MonsterCharacter component, so only casters
	/// with that component can use this flag.
	/// </summary>
	public bool summonMinion;
	/// <summary>
	/// UseSkill instantiates this object and runs the copy after the main effect.
	/// DynamicDescription instead writes level and caster onto this object's own Skill component
	/// for a moment and then resets them.
	/// </summary>
	public GameObject callbackSkill;
	public int lucky;
	/// <summary>
	/// Lets UseSkill hit a dead main target and makes ApplyEffectOnTarget revive a dead target.
	/// Dead neighbours are still skipped.
	/// </summary>
	public bool resurect;

	/// <summary>
	/// "(Clone)" is stripped so instantiated copies resolve to the same localization key as their
	/// source object.
	/// </summary>
	public string SkillName {
		get { return Language.Get ("Skill_Name_" + name.Replace ("(Clone)", string.Empty), "Skills"); }
	}

	public string Description {
		get { return DynamicDescription (); }
	}
	public string DescriptionDamage {
		get { return DynamicDescriptionDamage (); }
	}

	public string UpgradeDescription {
		get { return DynamicUpgradeDescription (); }
	}

	/// <summary>
	/// Effective level: base level plus the caster's passive bonuses for all skills and for this
	/// skill's name. Every scaled property goes through PerLevel, which reads this value.
	/// </summary>
	public int Level {
		get {
			return level + (caster != null ? caster.PassiveIncreaseAllSkills () + caster.PassiveIncreaseOneSkill (name) : 0);
		}
	}

	public int ManaCost {
		get {
			return manaCost + Mathf.RoundToInt (PerLevel (manaCostPerLevel));
		}
	}

	public float AttackBonus {
		get {
			return attackBonus + PerLevel (attackBonusPerLevel);
		}
	}

	public int ExtraAttack {
		get {
			return extraAttack + Mathf.RoundToInt (PerLevel (extraAttackPerLevel));
		}
	}

	/// <summary>
	/// MagicBonus is added only when base damage is above 0. Example: damage 20, damagePerLevel 5,
	/// Level 3 and caster maxMP 100 give 20 + round(5*2*1) + 14 = 44.
	/// </summary>
	public int Damage {
		get {
			return damage + Mathf.RoundToInt (PerLevel (damagePerLevel)) + (damage > 0 ? MagicBonus : 0);
		}
	}

	public float DmgRange {
		get{ return dmgRange + GameManager.Instance.dmgRange; }
	}

	public int minDamage {
		get{ return Mathf.RoundToInt (Damage * (1 - DmgRange)); }
	}

	public int maxDamage {
		get{ return Mathf.RoundToInt (Damage * (1 + DmgRange)); }
	}

	public int Stun {
		get {
			return stun + Mathf.RoundToInt (PerLevel (stunPerLevel));
		}
	}

	public int Sleep {
		get {
			return sleep + Mathf.RoundToInt (PerLevel (sleepPerLevel));
		}
	}

	public int Confused {
		get {
			return confused + Mathf.RoundToInt (PerLevel (confusedPerLevel));
		}
	}

	public int Range {
		get {
			return range + Mathf.RoundToInt (PerLevel (rangePerLevel));
		}
	}

	/// <summary>
	/// Clamped at 0 so negative growth cannot produce a negative duration; 0 means instant, and the
	/// buff is torn down at the end of ApplyEffectOnTarget.
	/// </summary>
	public int Duration {
		get {
			return Mathf.Max (0, duration + Mathf.RoundToInt (PerLevel (durationPerLevel)));
		}
	}

	public int AttackStats {
		get { return Mathf.RoundToInt (attackStats + PerLevel (attackStatsPerLevel)); }
	}

	public int Hp {
		get {
			return hp + Mathf.RoundToInt (PerLevel (hpPerLevel));
		}
	}

	/// <summary>
	/// Base and growth are rounded separately, so 2.5 + 2.5 becomes 3 + 3 = 6 rather than 5; the
	/// same holds for MpPercentage and ExtraXP.
	/// </summary>
	public int HpPercentage {
		get {
			return Mathf.RoundToInt (hpPercentage) + Mathf.RoundToInt (PerLevel (hpPercentagePerLevel));
		}
	}

	public int Mp {
		get {
			return mp + Mathf.RoundToInt (PerLevel (mpPerLevel));
		}
	}

	public int MpPercentage {
		get {
			return Mathf.RoundToInt (mpPercentage) + Mathf.RoundToInt (PerLevel (mpPercentagePerLevel));
		}
	}

	public int Sp {
		get {
			return sp + Mathf.RoundToInt (PerLevel (spPerLevel));
		}
	}

	public int Aggro {
		get {
			return aggro + Mathf.RoundToInt (PerLevel (aggroPerLevel));
		}
	}

	public int Initiative {
		get {
			return initiative + Mathf.RoundToInt (PerLevel (initiativePerLevel));
		}
	}

	public float Critical {
		get {
			return critical + PerLevel (criticalPerLevel);
		}
	}

	public int Heal {
		get {
			return heal + Mathf.RoundToInt (PerLevel (healPerLevel)) + (heal > 0 ? MagicBonus : 0);
		}
	}

	public float HpSteal {
		get { return hpSteal + PerLevel (hpStealPerLevel); }
	}

	public int RecoverMana {
		get { return recoverMana + Mathf.RoundToInt (PerLevel (recoverManaPerlevel)) + (recoverMana > 0 ? MagicBonus : 0); }
	}

	public float MpSteal {
		get { return mpSteal + PerLevel (mpStealPerLevel); }
	}

	public int Immune {
		get { return immune + Mathf.RoundToInt (PerLevel (immunePerLevel)); }
	}

	public int ExtraSkillDuration {
		get{ return extraSkillDuration + Mathf.RoundToInt (PerLevel (extraSkillDurationPerLevel)); }
	}

	public int ExtraXP {
		get{ return Mathf.RoundToInt (extraXP) + Mathf.RoundToInt (PerLevel (extraXPPerLevel)); }
	}

	public float ResistPhysical {
		get{ return this.resistPhysical + PerLevel (resistPhysicalPerLevel); }
	}

	public float ResistMagical {
		get{ return this.resistMagical + PerLevel (resistMagicalPerLevel); }
	}

	public float ResistNature {
		get{ return this.resistNature + PerLevel (resistNaturePerLevel); }
	}

	public float ResistDivine {
		get{ return this.resistDivine + PerLevel (resistDivinePerLevel); }
	}

	/// <summary>
	/// 14% of the caster's maxMP, rounded; for example maxMP 100 gives 14, and 0 with no caster. It
	/// is added to Damage, Heal and RecoverMana only when their base values are positive.
	/// </summary>
	public int MagicBonus {
		get { return Mathf.RoundToInt (caster != null ? caster.maxMP * 0.14f : 0); }
	}

	/// <summary>
	/// Growth for levels above 1 is split into bands: the first 9 extra levels are weighted by
	/// Threshold(1)=1, the next 5 by Threshold(10), and the rest by Threshold(15). With falloff
	/// both of those are 0.75, so the 0.5 and 0.25 steps never apply here. Example at Level 20 with
	/// value 2: 2*9*1 + 2*5*0.75 + 2*5*0.75 = 33. At Level 0, l is -1 and the result is -value.
	/// </summary>
	private float PerLevel (float value)
	{
		// scales with initial skill level
		int l = Level - 1;
		return (value * Mathf.Min (l, 9) * Threshold (1))
			+ (value * Mathf.Min (Mathf.Max (l - 9, 0), 5) * Threshold (10))
			+ (value * Mathf.Max (l - 14, 0) * Threshold (15));
	}

	/// <summary>
	/// Stepped multiplier by level: 1 below 10, 0.75 for 10 to 19, 0.5 for 20 to 39 and 0.25 from
	/// 40 up.
	/// </summary>
	private float Threshold (int level)
	{
		if (!falloffStats) {
			return 1;
		}

		if (level < 10) {
			return 1;
		}
		if (level < 20) {
			return 0.75f;
		}
		if (level < 40) {
			return 0.5f;
		}
		return 0.25f;
	}

	/// <summary>
	/// Coroutine that needs caster and caster.target set. Each target's effect is awaited before
	/// the next starts, so targets resolve one after another.
	/// </summary>
	public IEnumerator UseSkill ()
	{
		bool applyEffect = true;
		// The minion gets the skill's effect and the main target gets no visual effect. The effect
		// is placed on the last entry of initiativeRoll right after AddMonster.
		if (summonMinion) {
			BattleManager.Instance.AddMonster (GameLibrary.Instance.GetMonster (caster.GetComponent<MonsterCharacter> ().minionType));
			BattleManager.Instance.initiativeRoll [BattleManager.Instance.initiativeRoll.Count - 1].CreateEffect (effect, false);
			applyEffect = false;
		}

		int auxRange = 0;
		int leftNeighbour = caster.target.position;
		int rightNeighbour = caster.target.position;
		// Step 0 is the main target, and steps 1 to Range add one neighbour on each side; Range 0
		// touches only the target.
		while (auxRange <= Range) {
			if (auxRange == 0) {
				// A dead main target is processed only by resurrecting skills. Neighbours always
				// need to be alive.
				if (!caster.target.isDead || resurect) {
					yield return StartCoroutine (ApplyEffectOnTarget (caster.target, applyEffect, true));
				}
			} else if (caster.target.isPlayer) {
				// Player positions are dictionary keys, so a neighbour is simply target position ±
				// step; missing keys and dead players are skipped. Neighbours get the visual
				// effect only when effectOnEveryTarget is set, and they never get the audio
				// effect.
				leftNeighbour = caster.target.position - auxRange;
				rightNeighbour = caster.target.position + auxRange;

				if (GameManager.Instance.players.ContainsKey (leftNeighbour) && !GameManager.Instance.players [leftNeighbour].isDead) {
					yield return StartCoroutine (ApplyEffectOnTarget (GameManager.Instance.players [leftNeighbour], effectOnEveryTarget, false));
				}
				if (GameManager.Instance.players.ContainsKey (rightNeighbour) && !GameManager.Instance.players [rightNeighbour].isDead) {
					yield return StartCoroutine (ApplyEffectOnTarget (GameManager.Instance.players [rightNeighbour], effectOnEveryTarget, false));
				}
			} else {
				// Monster neighbours advance from the previous step's neighbour through Helper
				// rather than by arithmetic, so the left and right cursors carry across
				// iterations.
				leftNeighbour = Helper.NextMonsterNeighbour (leftNeighbour, true);
				rightNeighbour = Helper.NextMonsterNeighbour (rightNeighbour, false);

				if (GameManager.Instance.monsters.ContainsKey (leftNeighbour) && !GameManager.Instance.monsters [leftNeighbour].isDead) {
					yield return StartCoroutine (ApplyEffectOnTarget (GameManager.Instance.monsters [leftNeighbour], effectOnEveryTarget, false));
				}
				if (GameManager.Instance.monsters.ContainsKey (rightNeighbour) && !GameManager.Instance.monsters [rightNeighbour].isDead) {
					yield return StartCoroutine (ApplyEffectOnTarget (GameManager.Instance.monsters [rightNeighbour], effectOnEveryTarget, false));
				}
			}
			auxRange++;
		}

		//let everybody settle
		yield return new WaitForSeconds (0.35f);

		//if there's a callback skill apply it
		if (callbackSkill != null) {
			// The callback copy gets the caster and this skill's effective Level as its base
			// level. Because its caster is set, its own Level property adds the caster's passive
			// bonuses on top of that value.
			GameObject go = (GameObject)Instantiate (callbackSkill);
			Skill callback = go.GetComponent<Skill> ();
			callback.caster = caster;
			callback.level = Level;
			// Changes caster.target for good, so later code that reads the caster's target sees
			// the caster itself.
			if (callback.skillType == SkillType.SelfBuff) {
				caster.target = caster;
			}
			yield return StartCoroutine (callback.UseSkill ());
		}

		if (callbackType) {
			Destroy (gameObject);
		}
	}

	public void PassiveAction (Character target)
	{
		if (Damage > 0) {
			// Unity's integer Random.Range excludes its upper bound, so the roll falls between
			// minDamage and maxDamage - 1, or exactly minDamage when the two are equal.
			target.Damage (Random.Range (minDamage, maxDamage), dmgType);
		}
		if (Immune > 0) {
			// Applies damage, immunity (one turn longer than Immune), healing and mana straight to
			// the target, without a buff object, waits or passive duration bonuses.
			target.Immune (Immune + 1);
		}
		if (Heal > 0) {
			target.Heal (Heal);
		}
		if (RecoverMana > 0) {
			target.RecoverMana (RecoverMana);
		}
	}

	/// <summary>
	/// Handles a single target: optional revival, visual and audio effects, a Buff carrying every
	/// computed stat, the instant actions, the sprite swap, and finally buff cleanup for instant
	/// skills.
	/// </summary>
	IEnumerator ApplyEffectOnTarget (Character target, bool createVisualEffect, bool createAudioEffect)
	{
		//bring back to life
		if (resurect && target.isDead) {
			target.isDead = false;
			target.hpTarget = 1;
			target.deathMark = true;

			target.Sleep (0);
			target.Immune (0);
			target.Stun (0);
			target.Confused (0);
				
			ScreenHelper.Instance.GetScreen ("Panel-BattleOrder").SendMessage ("UpdateOrder");
		}

		//create visual effects
		if (createVisualEffect && !performAttack && effect.Length > 0 && Duration == 0) {
			GameObject go = target.CreateEffect (effect, false);
			// For wide skills with a single shared effect, the effect's world x is set to 0 and
			// then its local x to the Effect offset, so one effect covers the whole side.
			if (Range >= 6 && !effectOnEveryTarget) {
				go.transform.position = new Vector3 (0, go.transform.position.y, go.transform.position.z);
				go.transform.localPosition = new Vector3 (go.GetComponent<Effect> ().offset.x, go.transform.localPosition.y, go.transform.localPosition.z);
			}
		}

		//wait before damage
		if (createVisualEffect) {
			// Only targets that get a visual effect wait timeBeforeDamage, so neighbours without
			// effects are resolved at once.
			yield return new WaitForSeconds (timeBeforeDamage);
		}

		//create audio effects
		if (createAudioEffect && !performAttack && audioEffect.Length > 0) {
			MediaLibrary.Instance.PlayAudio (audioEffect);
		}

		//create the buff that will be used by all effects
		GameObject buffGo = new GameObject ("buff-" + name);
		Buff buff = buffGo.AddComponent<Buff> ();
		buff.audioEffect = buffAudioEffect;
		buffGo.transform.parent = target.transform;
		buff.timer = Duration + 1 + caster.PassiveExtraSkillDuration ();

		//setup buff attributes
		buff.damage = Random.Range (minDamage, maxDamage);
		buff.attack = AttackStats;
		buff.hp = Hp;
		buff.mp = Mp;
		buff.initiative = Initiative;
		buff.aggro = Aggro;
		buff.heal = Heal;
		buff.recoverMana = RecoverMana;
		buff.critical = Critical;
		buff.mpSteal = MpSteal;
		buff.hpSteal = HpSteal;
		buff.extraSkillDuration = ExtraSkillDuration;
		buff.hpPercentage = HpPercentage;
		buff.mpPercentage = MpPercentage;
		buff.resistPhysical = ResistPhysical;
		buff.resistMagical = ResistMagical;
		buff.resistNature = ResistNature;
		buff.resistDivine = ResistDivine;
		if (Confused == 0) {
			// Set only when not confusing: round(attack * (1 + AttackBonus)) with a minimum of 1,
			// so attack 10 and a bonus of 0.5 give 15. Non-attack skills store 0.
			buff.damagePerformAttack = performAttack ? Mathf.Max (Mathf.RoundToInt (caster.attack + (caster.attack * AttackBonus)), 1) : 0;
		}
		GameObject buffEffect = null;
		// Timed skills show their effect through the buff. For wide skills it is re-centred like
		// the one-shot effect and moved to the buff's grandparent, the target's parent, so it does
		// not follow the target.
		if (createVisualEffect && Duration > 0) {
			buffEffect = target.CreateEffect (effect, true);
			buffEffect.gameObject.name += "-buff";

			if (Range >= 6 && !effectOnEveryTarget) {
				buffEffect.transform.position = new Vector3 (0, buffEffect.transform.position.y, buffEffect.transform.position.z);
				buffEffect.transform.localPosition = new Vector3 (buffEffect.GetComponent<Effect> ().offset.x, buffEffect.transform.localPosition.y, buffEffect.transform.localPosition.z);
				buffEffect.transform.parent = buff.transform.parent.parent;
			}
		}
		// Self-buff attack skills with no duration put the buff on the caster even though this
		// call is for the target.
		if (skillType == SkillType.SelfBuff && performAttack && Duration == 0) {//this skill has a special behavior where it affects the caster but acts on the target
			buff.Activate (caster, buffEffect);
		} else {//skills that affect the target work like normal
			buff.Activate (target, buffEffect);
		}

		//realize actions for buffs that are instant activated (stack them immediately)
		if (!callbackType || instantCallback) {
			//action affectation: attack
			if (performAttack && Confused <= 0) {
				// Reached only when the instant block runs and the skill attacks without
				// confusing. The loop runs ExtraAttack + 1 times, for example 3 attacks for
				// ExtraAttack 2, playing the audio and waiting timeBetweenAttack after each one.
				int currPerformAttack = ExtraAttack;
				while (currPerformAttack >= 0) {
					//play audio for every individual attack
					if (audioEffect.Length > 0) {
						MediaLibrary.Instance.PlayAudio (audioEffect);
					}
					caster.AttackTarget (target, AttackBonus, effect, dmgType);
					yield return new WaitForSeconds (timeBetweenAttack);
					currPerformAttack--;
				}
			}

			//action affectation: damage
			if (Damage > 0) {
				target.Damage (Random.Range (minDamage, maxDamage), dmgType);
			}
			//action affectation: stun
			if (Stun > 0) {
				// Stun and sleep last their value plus the caster's passive extra duration. Immune
				// and Confused add one more turn on top of that.
				target.Stun (Stun + caster.PassiveExtraSkillDuration ());
			}
			//action affectation: sleep
			if (Sleep > 0) {
				target.Sleep (Sleep + caster.PassiveExtraSkillDuration ());
			}
			//action affectation: immune
			if (Immune > 0) {
				target.Immune (Immune + 1 + caster.PassiveExtraSkillDuration ());
			}
			//action affectation: confused
			if (Confused > 0) {
				target.Confused (Confused + 1 + caster.PassiveExtraSkillDuration ());
				if (performAttack) {//add this animation AFTER the confused back animation
					// Started without waiting, after Confused is set, and it needs a
					// PlayerCharacter component on the target.
					StartCoroutine (target.GetComponent<PlayerCharacter> ().AttackConfused ());
				}
			}
			//action affectation: heal
			if (Heal > 0) {
				target.Heal (Heal);
			}
			//action affectation: recover mana
			if (RecoverMana > 0) {
				target.RecoverMana (RecoverMana);
			}
			if (ExtraXP != 0) {
				// ExtraXP may be negative and is added to the target's pending experience as is.
				target.experienceTarget += ExtraXP;
			}
		}

		//change sprite
		if (changeSprite) {
			// Draws monster types at random until a non-elite one comes up. The swap then acts on
			// caster.target, not on the target argument, so it is redone for each target
			// processed.
			Character rnd = GameLibrary.Instance.monstersTypes [Random.Range (0, GameLibrary.Instance.monstersTypes.Count)];
			while (rnd.isElite) {
				rnd = GameLibrary.Instance.monstersTypes [Random.Range (0, GameLibrary.Instance.monstersTypes.Count)];
			}
			caster.target.spriteName = rnd.spriteName;
			caster.target.transform.FindChild ("sprite").GetComponent<UISprite> ().atlas = rnd.transform.FindChild ("sprite").GetComponent<UISprite> ().atlas;
			caster.target.SendMessage ("UpdateSprite");
				
			// Keeps the first skill and replaces the rest with copies of the chosen monster's
			// skills, cast by the target at half its Level rounded down; Level 7 gives 3.
			caster.target.skills.RemoveRange (1, caster.target.skills.Count - 1);
			foreach (Skill s in rnd.GetComponent<MonsterCharacter> ().monsterSkills) {
				GameObject skillGO = (GameObject)Instantiate (s.gameObject);
				skillGO.transform.parent = caster.target.transform;
				caster.target.skills.Add (skillGO.GetComponent<Skill> ());
				skillGO.GetComponent<Skill> ().caster = caster.target;
				skillGO.GetComponent<Skill> ().level = Mathf.FloorToInt (caster.target.Level / 2f);
			}
		}

		//clean the buffs
		if (Duration <= 0) {
			// Instant skills remove their buff at once; timed buffs stay under the target and are
			// governed by their timer.
			buff.Deactivate ();
			Destroy (buff.gameObject);
		}
	}

	/// <summary>
	/// Builds the current-level text by replacing bracketed tokens in the localized "Skill_"
	/// string. Tokens missing from the text are left out and unknown tokens stay as written.
	/// </summary>
	private string DynamicDescription ()
	{
		//temporarily change level to simulate description
		bool levelBypass = false;
		// An unlearned skill is shown as level 1, because at level 0 PerLevel would count minus
		// one level of growth. Level is set back to 0 before returning.
		if (level == 0) {
			levelBypass = true;
			level = 1;
		}

		//values for current skill + callback skill
		string desc = Language.Get ("Skill_" + name.Replace ("(Clone)", string.Empty), "Skills");
		desc = desc.Replace ("[Damage]", minDamage + "-" + maxDamage);
		desc = desc.Replace ("[AttackBonus]", (AttackBonus > 0 ? "+" : "") + (AttackBonus * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ExtraAttack]", ExtraAttack.ToString ());
		desc = desc.Replace ("[AttackStats]", AttackStats.ToString ());
		desc = desc.Replace ("[HP]", Hp.ToString ());
		desc = desc.Replace ("[MP]", Mp.ToString ());
		desc = desc.Replace ("[SP]", Sp.ToString ());
		desc = desc.Replace ("[Initiative]", Initiative.ToString ());
		desc = desc.Replace ("[Aggro]", Aggro.ToString ());
		desc = desc.Replace ("[Heal]", Heal.ToString ());
		desc = desc.Replace ("[RecoverMana]", RecoverMana.ToString ());
		desc = desc.Replace ("[Stun]", Stun.ToString ());
		desc = desc.Replace ("[Sleep]", Sleep.ToString ());
		desc = desc.Replace ("[Duration]", Duration.ToString ());
		// Shows aggro next to the exposure percentage Helper computes from it.
		desc = desc.Replace ("[Threat]", Aggro + " (" + (Helper.Exposure (Aggro, true) * 100).ToString ("0") + "%)");
		desc = desc.Replace ("[Critical]", (Critical * 100).ToString ("0") + "%");
		desc = desc.Replace ("[Immune]", Immune.ToString ());
		desc = desc.Replace ("[Confused]", Confused.ToString ());
		desc = desc.Replace ("[HPSteal]", (HpSteal * 100).ToString ("0") + "%");
		desc = desc.Replace ("[MPSteal]", (MpSteal * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ExtraSkillDuration]", ExtraSkillDuration.ToString ());
		desc = desc.Replace ("[ExtraXP]", ExtraXP.ToString ());
		desc = desc.Replace ("[ExtraPotion]", (extraPotionEffect * 100).ToString ("0") + "%");
		desc = desc.Replace ("[LessBlacksmithCost]", (lessBlacksmithCost * 100).ToString ("0") + "%");
		desc = desc.Replace ("[LessCraftingTime]", (lessCraftingTime * 100).ToString ("0") + "%");
		desc = desc.Replace ("[LessResurectCost]", (lessResurectCost * 100).ToString ("0") + "%");
		desc = desc.Replace ("[LessPlayerCost]", (lessPlayerCost * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistPhysical]", (ResistPhysical * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistMagical]", (ResistMagical * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistNature]", (ResistNature * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistDivine]", (ResistDivine * 100).ToString ("0") + "%");
		if (callbackSkill != null) {
			// The callbackSkill object's own component is changed for a moment to borrow this
			// skill's level and caster, then reset to level 0 and no caster. Values that were set
			// on it before are not restored.
			Skill callback = callbackSkill.GetComponent<Skill> ();
			callback.level = Level;
			callback.caster = caster;
			desc = desc.Replace ("[cb:Damage]", callback.minDamage + "-" + callback.maxDamage);
			desc = desc.Replace ("[cb:AttackBonus]", (callback.AttackBonus > 0 ? "+" : "") + (callback.AttackBonus * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ExtraAttack]", callback.ExtraAttack.ToString ());
			desc = desc.Replace ("[cb:AttackStats]", callback.AttackStats.ToString ());
			desc = desc.Replace ("[cb:HP]", callback.Hp.ToString ());
			desc = desc.Replace ("[cb:MP]", callback.Mp.ToString ());
			desc = desc.Replace ("[cb:SP]", callback.Sp.ToString ());
			desc = desc.Replace ("[cb:Initiative]", callback.Initiative.ToString ());
			desc = desc.Replace ("[cb:Aggro]", callback.Aggro.ToString ());
			desc = desc.Replace ("[cb:Heal]", callback.Heal.ToString ());
			desc = desc.Replace ("[cb:RecoverMana]", callback.RecoverMana.ToString ());
			desc = desc.Replace ("[cb:Stun]", callback.Stun.ToString ());
			desc = desc.Replace ("[cb:Sleep]", callback.Sleep.ToString ());
			desc = desc.Replace ("[cb:Duration]", callback.Duration.ToString ());
			desc = desc.Replace ("[cb:Threat]", callback.Aggro + " (" + (Helper.Exposure (callback.Aggro, true) * 100).ToString ("0") + "%)");
			desc = desc.Replace ("[cb:Critical]", (callback.Critical * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:Immune]", callback.Immune.ToString ());
			desc = desc.Replace ("[cb:Confused]", callback.Confused.ToString ());
			desc = desc.Replace ("[cb:HPSteal]", (callback.HpSteal * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:MPSteal]", (callback.MpSteal * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ExtraSkillDuration]", callback.ExtraSkillDuration.ToString ());
			desc = desc.Replace ("[cb:ExtraXP]", callback.ExtraXP.ToString ());
			desc = desc.Replace ("[cb:ExtraPotion]", (callback.extraPotionEffect * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:LessBlacksmithCost]", (callback.lessBlacksmithCost * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:LessCraftingTime]", (callback.lessCraftingTime * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:LessResurectCost]", (callback.lessResurectCost * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:LessPlayerCost]", (callback.lessPlayerCost * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistPhysical]", (callback.ResistPhysical * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistMagical]", (callback.ResistMagical * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistNature]", (callback.ResistNature * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistDivine]", (callback.ResistDivine * 100).ToString ("0") + "%");
			callback.level = 0;
			callback.caster = null;
		}
		if (skillType != SkillType.Passive) {
			// Passive skills show no mana cost; all other types get the rounded current cost added
			// to the end.
			desc += " (MP: " + ManaCost + ")";
		}

		if (levelBypass) {
			level = 0;
		}

		return desc;
	}

	/// <summary>
	/// Builds the per-level gain text: each growth rate is multiplied by Threshold of the current
	/// effective level. So at Level 25 with falloff, a damagePerLevel of 3 prints 1.5 using default
	/// number formatting.
	/// </summary>
	private string DynamicUpgradeDescription ()
	{
		string desc = Language.Get ("Skill_Upgrade_" + name.Replace ("(Clone)", string.Empty), "Skills");
		desc = desc.Replace ("[Damage]", (damagePerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[AttackBonus]", (attackBonusPerLevel > 0 ? "+" : "") + (attackBonusPerLevel * 100 * Threshold (Level)).ToString ("0") + "%");
		desc = desc.Replace ("[ExtraAttack]", (extraAttackPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[AttackStats]", (attackStatsPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[HP]", (hpPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[MP]", (mpPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[SP]", (spPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Initiative]", (initiativePerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Aggro]", (aggroPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Heal]", (healPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[RecoverMana]", (recoverManaPerlevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Stun]", (stunPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Sleep]", (sleepPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Duration]", (durationPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Threat]", (aggroPerLevel * Threshold (Level)) + " (" + (Helper.Exposure (Mathf.RoundToInt (aggroPerLevel * Threshold (Level)), true) * 100).ToString ("0") + "%)");
		desc = desc.Replace ("[Critical]", (criticalPerLevel * 100 * Threshold (Level)).ToString ("0") + "%");
		desc = desc.Replace ("[Immune]", (immunePerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[Confused]", (confusedPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[HPSteal]", (hpStealPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		desc = desc.Replace ("[MPSteal]", (mpStealPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ExtraSkillDuration]", (extraSkillDurationPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[ExtraXP]", (extraXPPerLevel * Threshold (Level)).ToString ());
		desc = desc.Replace ("[ResistPhysical]", (resistPhysicalPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistMagical]", (resistMagicalPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistNature]", (resistNaturePerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		desc = desc.Replace ("[ResistDivine]", (resistDivinePerLevel * Threshold (Level) * 100).ToString ("0") + "%");

		if (callbackSkill != null) {
			Skill callback = callbackSkill.GetComponent<Skill> ();
			desc = desc.Replace ("[cb:Damage]", (callback.damagePerLevel * Threshold (Level)).ToString ());
			// The sign test includes Threshold, which is always positive, so it decides the same
			// way as the main AttackBonus line.
			desc = desc.Replace ("[cb:AttackBonus]", (callback.attackBonusPerLevel * Threshold (Level) > 0 ? "+" : "") + (callback.attackBonusPerLevel * 100 * Threshold (Level)).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ExtraAttack]", (callback.extraAttackPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:AttackStats]", (callback.attackStatsPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:HP]", (callback.hpPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:MP]", (callback.mpPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:SP]", (callback.spPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Initiative]", (callback.initiativePerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Aggro]", (callback.aggroPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Heal]", (callback.healPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:RecoverMana]", (callback.recoverManaPerlevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Stun]", (callback.stunPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Sleep]", (callback.sleepPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Duration]", (callback.durationPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Threat]", (callback.aggroPerLevel * Threshold (Level)) + " (" + (Helper.Exposure (Mathf.RoundToInt (callback.aggroPerLevel * Threshold (Level)), true) * 100).ToString ("0") + "%)");
			desc = desc.Replace ("[cb:Critical]", (callback.criticalPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:Immune]", (callback.immunePerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:Confused]", (callback.confusedPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:HPSteal]", (callback.hpStealPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:MPSteal]", (callback.mpStealPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ExtraSkillDuration]", (callback.extraSkillDurationPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:ExtraXP]", (callback.extraXPPerLevel * Threshold (Level)).ToString ());
			desc = desc.Replace ("[cb:ResistPhysical]", (callback.resistPhysicalPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistMagical]", (callback.resistMagicalPerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistNature]", (callback.resistNaturePerLevel * Threshold (Level) * 100).ToString ("0") + "%");
			desc = desc.Replace ("[cb:ResistDivine]", (callback.resistDivinePerLevel * Threshold (Level) * 100).ToString ("0") + "%");
		}
		if (skillType != SkillType.Passive) {
			// The mana increase is shown unrounded, for example "Increase 0.75 MP cost." for a
			// rate of 1 at Level 12.
			desc += " Increase " + (manaCostPerLevel * Threshold (Level)) + " MP cost.";
		}
		return desc;
	}

	/// <summary>
	/// Returns fixed-damage skills' own range, an estimate for attack skills, or an empty string
	/// for anything else.
	/// </summary>
	private string DynamicDescriptionDamage ()
	{
		string desc = string.Empty;
		if (Damage > 0) {
			desc = minDamage + "-" + maxDamage + " damage";
		} else if (performAttack) {
			// Estimate per bound: (attack + AttackStats) * (1 ∓ caster.DmgRange), scaled by (1 +
			// ExtraAttack) and then by (1 + AttackBonus). With attack 10, AttackStats 2, range
			// 0.1, ExtraAttack 1 and a bonus of 0.5, the minimum is 10.8, then 21.6, then 32.4,
			// which rounds to 32.
			float calcMinDamage = (caster.attack + AttackStats) * (1 - caster.DmgRange);
			calcMinDamage += calcMinDamage * ExtraAttack;
			calcMinDamage += calcMinDamage * AttackBonus;
			calcMinDamage = Mathf.RoundToInt (calcMinDamage);

			// The same steps for the upper bound give 13.2, then 26.4, then 39.6, which rounds to
			// 40.
			float calcMaxDamage = (caster.attack + AttackStats) * (1 + caster.DmgRange);
			calcMaxDamage += calcMaxDamage * ExtraAttack;
			calcMaxDamage += calcMaxDamage * AttackBonus;
			calcMaxDamage = Mathf.RoundToInt (calcMaxDamage);

			desc = calcMinDamage + "-" + calcMaxDamage + " damage";
		}
		return desc;
	}
}
