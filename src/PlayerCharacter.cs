/*
 * Runs one player's battle turn as a coroutine. Action lets a confused player (confused above 0,
 * half the time) hit a random living party member; otherwise it listens for chooseMonster and
 * choosePlayer messages, whose handlers only store indexes in chosenMonster and chosenPlayer, and
 * polls those and the panels' public fields frame by frame. The battle panel's choices lead to
 * Attack, UseSkill, the item panel or Run, and the panel comes back whenever a branch ends without
 * acting (cancelled target, no skill, no item used). Panels report through selectedSkill, usedItem
 * and the inherited target, which are cleared before each choice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCharacter : Character
{
    [HideInInspector] public Skill selectedSkill;                                       //Set by Panel-PlayerUseSkill
    /// <summary>
    /// Cleared before the item panel opens; the turn ends only if it is true once the panel has
    /// closed.
    /// </summary>
    [HideInInspector] public bool usedItem;                                             //Set by Panel-PlayerUseItem

    /// <summary>
    /// -1 means no pick; the message handlers store indexes here and the polling loops read and
    /// reset them.
    /// </summary>
    private int chosenMonster = -1;
    private int chosenPlayer = -1;

    public override IEnumerator Action()
    {
        // A confused player may hit his own party instead
        if (confused > 0 && Random.Range(0f, 1f) < 0.5f)
        {
            yield return StartCoroutine(AttackConfused());
            yield break;
        }

        // Listening starts only after the confused check, so a confused turn never subscribes, and
        // it stops once the loop ends.
        Messenger.Listen("chooseMonster", gameObject);
        Messenger.Listen("choosePlayer", gameObject);
        PlayerBattleScreen battleScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerBattle").GetComponent<PlayerBattleScreen>();
        bool done = false;
        while (!done)
        {
            chosenMonster = -1;
            battleScreen.playerIndex = position;
            battleScreen.gameObject.SetActiveRecursively(true);
            // Polls each frame until a panel button sets choice or a monster is tapped; a tap wins
            // if both happen, as it is tested first.
            while (battleScreen.choice == PlayerBattleScreen.ChoiceNone && chosenMonster < 0)
            {
                yield return 1;
            }
            battleScreen.gameObject.SetActiveRecursively(false);

            // Tapping a monster attacks it
            if (chosenMonster >= 0)
            {
                target = GameManager.Instance.monsters[chosenMonster];
                yield return StartCoroutine(Attack());
                done = true;
            }
            else if (battleScreen.choice == PlayerBattleScreen.ChoiceAttack)
            {
                yield return StartCoroutine(ChooseTarget("Choose a target", string.Empty, true, false));
                // A null target means the target panel was closed without a pick, so the loop
                // shows the battle panel again.
                if (target != null)
                {
                    yield return StartCoroutine(Attack());
                    done = true;
                }
            }
            else if (battleScreen.choice == PlayerBattleScreen.ChoiceSkill)
            {
                yield return StartCoroutine(UseSkill());
                // UseSkill leaves target null when no skill was picked or the target choice was
                // cancelled, which also sends the player back to the battle panel.
                done = target != null;
            }
            else if (battleScreen.choice == PlayerBattleScreen.ChoiceItem)
            {
                usedItem = false;
                PlayerUseItemScreen itemScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerUseItem").GetComponent<PlayerUseItemScreen>();
                itemScreen.playerIndex = position;
                itemScreen.gameObject.SetActiveRecursively(true);
                itemScreen.StartCoroutine(itemScreen.UseItem());
                while (itemScreen.gameObject.active)
                {
                    yield return 1;
                }
                done = usedItem;
            }
            else if (battleScreen.choice == PlayerBattleScreen.ChoiceRun)
            {
                yield return StartCoroutine(Run());
                done = true;
            }
        }
        Messenger.StopListen("chooseMonster", gameObject);
        Messenger.StopListen("choosePlayer", gameObject);
    }

    IEnumerator UseSkill()
    {
        target = null;
        selectedSkill = null;
        PlayerUseSkillScreen skillScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerUseSkill").GetComponent<PlayerUseSkillScreen>();
        skillScreen.playerIndex = position;
        skillScreen.gameObject.SetActiveRecursively(true);
        while (skillScreen.gameObject.active)
        {
            yield return 1;
        }
        if (selectedSkill == null)
            yield break;

        selectedSkill.caster = this;
        // Resurrection picks a dead player, a self buff without attack targets the caster, an
        // offensive skill picks a monster with its damage text shown, anything else a living
        // player; mana is spent only once a target exists.
        if (selectedSkill.resurect)
            yield return StartCoroutine(ChooseTarget("Choose a dead target", string.Empty, false, true));
        else if (selectedSkill.skillType == SkillType.SelfBuff && !selectedSkill.performAttack)
            target = this;
        else if (MonsterCharacter.IsOffensive(selectedSkill))
            yield return StartCoroutine(ChooseTarget("Choose a target", selectedSkill.DescriptionDamage, true, false));
        else
            yield return StartCoroutine(ChooseTarget("Choose a target", string.Empty, false, false));

        if (target == null)
            yield break;

        SpendMana(selectedSkill.ManaCost);
        yield return StartCoroutine(selectedSkill.UseSkill());
    }

    // Waits on Panel-PlayerChooseTarget for a living monster, or a player (dead or alive), until Cancel
    IEnumerator ChooseTarget(string text, string dmgText, bool monster, bool dead)
    {
        target = null;
        chosenMonster = -1;
        chosenPlayer = -1;
        MasterManager.Instance.showPlayerSheet = false;
        PlayerChooseTarget pct = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
        pct.label.text = text;
        pct.labelDmg.text = dmgText;
        pct.gameObject.SetActiveRecursively(true);
        // Runs until the panel closes or a pick passes the checks; any other pick is wiped by the
        // resets below and the panel stays open, e.g. with dead false, tapping a dead player
        // leaves target null and waits for the next tap.
        while (pct.gameObject.active && target == null)
        {
            if (monster && chosenMonster >= 0)
                target = GameManager.Instance.monsters[chosenMonster];
            else if (!monster && chosenPlayer >= 0 && GameManager.Instance.players.ContainsKey(chosenPlayer) && GameManager.Instance.players[chosenPlayer].isDead == dead)
                target = GameManager.Instance.players[chosenPlayer];
            chosenMonster = -1;
            chosenPlayer = -1;
            yield return 1;
        }
        pct.gameObject.SetActiveRecursively(false);
        MasterManager.Instance.showPlayerSheet = true;
    }

    IEnumerator Attack()
    {
        MediaLibrary.Instance.PlayAudio("effect_attack");
        iTween.PunchPosition(gameObject, iTween.Hash("y", 0.2f, "time", 0.3f));
        yield return new WaitForSeconds(0.3f);
        AttackTarget(target, 0, "attack", DamageType.Physical);
        yield return new WaitForSeconds(0.5f);
    }

    IEnumerator Run()
    {
        // The int Random.Range excludes 21, so roll is 1 to 20; escape needs roll plus SPBonus of
        // at least 10, e.g. 7 with a bonus of 3 succeeds.
        int roll = Random.Range(1, 21);
        yield return StartCoroutine(Helper.RollDice(roll, 10, Helper.SPBonus()));
        if (roll + Helper.SPBonus() >= 10)
        {
            MasterManager.Instance.runFromBattle = true;
            ChatManager.Instance.RandomChat(ChatCategory.RunFromBattleSuccess, 1f, position);
        }
        else
        {
            ChatManager.Instance.RandomChat(ChatCategory.RunFromBattleFailure, 1f, position);
        }
    }

    // The confused player hits someone of his own party
    public IEnumerator AttackConfused()
    {
        // Only living players other than this one qualify; with none, the confused turn ends
        // without an attack.
        List<Character> party = new List<Character>(GameManager.Instance.players.Values).FindAll(obj => !obj.isDead && obj != this);
        if (party.Count == 0)
            yield break;
        yield return new WaitForSeconds(0.5f);
        target = party[Random.Range(0, party.Count)];
        yield return StartCoroutine(Attack());
    }

    public void StopCover()
    {
        underCover = false;
    }

    public void _ChooseMonster(MessageChooseMonster msg)
    {
        chosenMonster = msg.index;
    }

    public void _ChoosePlayer(MessageChoosePlayer msg)
    {
        chosenPlayer = msg.index;
    }
}
