using UnityEngine;

/// <summary>
/// A temporary effect of a skill or a potion on a character, on its own child object ("buff-" + name).
/// While active its stats add to the target's (Character.Passive*); every turn of the target it heals,
/// recovers mana or damages through the target's acu* fields, until its timer runs out.
/// </summary>
public class Buff : MonoBehaviour
{
    public string audioEffect;      //Played every turn the buff acts
    public int timer;               //Turns left

    // Actions every turn
    public int damage;
    public int damagePerformAttack;
    public int heal;
    public int recoverMana;

    // Stats added while active
    public int attack;
    public int hp;
    public float hpPercentage;
    public int mp;
    public float mpPercentage;
    public int initiative;
    public int aggro;
    public float critical;
    public float hpSteal;
    public float mpSteal;
    public int extraSkillDuration;
    public float resistPhysical;
    public float resistMagical;
    public float resistNature;
    public float resistDivine;

    private Character target;
    private GameObject effect;

    public void Activate(Character target, GameObject effect)
    {
        this.target = target;
        this.effect = effect;
        target.AddBuff(this);
    }

    /// <summary>
    /// Called at the start of every turn of the target (Character.UpdateCharacter)
    /// </summary>
    public void UpdateBuff()
    {
        --timer;
        if (timer <= 0)
        {
            Deactivate();
            return;
        }

        if (audioEffect.Length > 0)
            MediaLibrary.Instance.PlayAudio(audioEffect);

        target.acuHeal += heal;
        target.acuRecoverMana += recoverMana;
        target.acuDamage += damage + damagePerformAttack;
    }

    public void Deactivate()
    {
        target.buffs.Remove(this);

        // Without this buff's stats the maximums may be lower
        target.hpTarget = Mathf.Min(target.hpTarget, target.maxHP);
        target.mpTarget = Mathf.Min(target.mpTarget, target.maxMP);

        if (effect != null)
            Destroy(effect);
        Destroy(gameObject);
    }
}
