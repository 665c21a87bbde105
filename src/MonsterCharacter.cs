/*
 * Drives a monster in battle. Awake copies its skill prefabs under it and fills hp and mp. Action
 * plays one turn: it picks a living foe weighted by exposure. When it can afford a skill, it casts
 * one half the time; otherwise it makes a plain physical attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterCharacter : Character
{
    public string minionType;                                                           //Monster name brought along by an elite, and summoned by summonMinion skills
    public List<Skill> monsterSkills;                                                   //Skills this monster can use, at half its level

    void Awake()
    {
        skills = new List<Skill>();
        foreach (Skill s in monsterSkills)
        {
            GameObject go = (GameObject)Instantiate(s.gameObject);
            go.name = s.name;
            go.transform.parent = transform;
            Skill skill = go.GetComponent<Skill>();
            skill.caster = this;
            // Level 5 gives skills at level 2, and levels 1 to 3 give level 1.
            skill.level = Mathf.Max(1, Mathf.FloorToInt(Level / 2f));
            skills.Add(skill);
        }
        hpTarget = hp = maxHP;
        mpTarget = mp = maxMP;
    }

    public override IEnumerator Action()
    {
        yield return new WaitForSeconds(0.5f);

        List<Character> allies = new List<Character>(GameManager.Instance.monsters.Values).FindAll(obj => !obj.isDead);
        List<Character> foes = new List<Character>(GameManager.Instance.players.Values).FindAll(obj => !obj.isDead);
        // A confused monster may hit its own side
        if (confused > 0 && Random.Range(0f, 1f) < 0.5f && allies.Count > 1)
        {
            // This needs another living monster and leaves out itself, so a lone confused monster
            // still attacks players.
            foes = allies.FindAll(obj => obj != this);
        }
        if (foes.Count == 0)
            yield break;

        // Pick a foe weighted by exposure, those under cover are half as exposed
        float total = 0;
        foes.ForEach(obj => total += Weight(obj));
        // Example: two players with exposure 0.5 and 0.3, the second under cover, weigh 0.5 and
        // 0.15, for a total of 0.65. A roll of 0.6 passes the first with 0.1 left and stops on the
        // second.
        float roll = Random.Range(0f, total);
        // This is the default if float rounding leaves the roll above zero after every weight.
        target = foes[foes.Count - 1];
        foreach (Character c in foes)
        {
            roll -= Weight(c);
            if (roll <= 0)
            {
                target = c;
                break;
            }
        }

        int monsterMaxCount = MasterManager.Instance.canFight7Monsters ? 7 : 5;
        // Passive and resurrection skills are never picked, and summoning is left out once the
        // battle line holds 7 monsters, or 5.
        List<Skill> usable = skills.FindAll(obj => obj.skillType != SkillType.Passive && !obj.resurect && obj.ManaCost <= mp
            && (!obj.summonMinion || GameManager.Instance.monsters.Count < monsterMaxCount));
        if (usable.Count > 0 && Random.Range(0f, 1f) < 0.5f)
        {
            Skill skill = usable[Random.Range(0, usable.Count)];
            // Pure self buffs go on itself, and other non-offensive skills go to a random living
            // monster. Offensive skills keep the weighted foe.
            if (skill.skillType == SkillType.SelfBuff && !skill.performAttack)
                target = this;
            else if (!IsOffensive(skill))
                target = allies[Random.Range(0, allies.Count)];
            SpendMana(skill.ManaCost);
            yield return StartCoroutine(skill.UseSkill());
        }
        else
        {
            MediaLibrary.Instance.PlayAudio("effect_attack");
            iTween.PunchPosition(gameObject, iTween.Hash("y", -0.2f, "time", 0.3f));
            yield return new WaitForSeconds(0.3f);
            AttackTarget(target, 0, "attack", DamageType.Physical);
            yield return new WaitForSeconds(0.5f);
        }
    }

    float Weight(Character c)
    {
        // Players weigh their exposure, halved under cover, and monsters weigh 1 each.
        return c.isPlayer ? c.exposure * (c.underCover ? 0.5f : 1f) : 1f;
    }

    // Skills that are aimed at the other side
    public static bool IsOffensive(Skill skill)
    {
        return skill.performAttack || skill.Damage > 0 || skill.Stun > 0 || skill.Sleep > 0 || skill.Confused > 0 || skill.changeSprite || skill.summonMinion;
    }

    // Sent by Skill after changeSprite changed spriteName
    void UpdateSprite()
    {
        UISprite sprite = transform.FindChild("sprite").GetComponent<UISprite>();
        sprite.spriteName = spriteName + "-idle-1";
        sprite.MakePixelPerfect();
    }
}
