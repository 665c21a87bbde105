/*
 * Shows an animated d20 roll. SetNumber clamps the roll, fills in the target and bonus labels, and
 * restarts the Roll coroutine. Roll spins the dice sprite for one second and then reveals the
 * number. It adds any bonus one step at a time, lights the shine when the final value reaches the
 * target, and then hides the window.
 */
using UnityEngine;
using System.Collections;

public class RollDiceScreen : MonoBehaviour {
	public UILabel label;
	public UILabel labelChance;
	public UISprite dice;
	public GameObject shine;
	public GameObject window;
	
	public UILabel spbonusLabel;
	
	private int value;
	private int success;

	private int spBonus;
	
	/// <summary>
	/// value is the raw roll, success is the lowest value that counts as a success, and spBonus is
	/// added after the reveal.
	/// </summary>
	public void SetNumber(int value, int success, int spBonus) {
		// Stopping coroutines lets a new call cancel a roll that is still animating.
		StopAllCoroutines();
		transform.localScale = Vector3.one;
		iTween.PunchScale(window.gameObject, window.transform.localScale * 0.5f, 0.5f);
		// For example, 25 is shown as 20 and 0 as 1.
		value = Mathf.Clamp(value, 1, 20);
		label.text = value.ToString();
		
		this.value = value;
		this.success = success;
		this.spBonus = spBonus;
		if(spBonus == 0) spbonusLabel.text = string.Empty;
		else spbonusLabel.text = "+" + spBonus + " " + Language.Get("DiceRoll_Lucky", "Interface");
		
		labelChance.text = success + "-20";
		
		StopAllCoroutines();
		StartCoroutine(Roll());
	}
	
	private IEnumerator Roll() {
		label.gameObject.SetActiveRecursively(false);
		shine.SetActiveRecursively(false);
		dice.GetComponent<UISpriteAnimation>().enabled = true;
		dice.GetComponent<UISpriteAnimation>().namePrefix = "dice-";
		yield return new WaitForSeconds(1f);
		
		// The sound depends on the roll before any bonus, so a roll that only succeeds through its
		// bonus first plays the failure sound.
		MediaLibrary.Instance.PlayAudio(value >= success ? "effect_spendgold" : "effect-weakening");
		dice.GetComponent<UISpriteAnimation>().enabled = false;
		dice.spriteName = "dice";
		dice.MakePixelPerfect();
		
		label.gameObject.SetActiveRecursively(true);
			
		if(value == 1) {
			Achievement.report("knightspp.achievement.die1");
		}
		if(value == 20) {
			Achievement.report("knightspp.achievement.die20");
		}
		
		if(spBonus != 0) {
			yield return new WaitForSeconds(0.2f);
			// With value 18 and bonus 4, the label shows 19, 20, 20, 20 and the bonus counts 3, 2,
			// 1, 0. The pitch rises from 1.05 to 1.2.
			for(int i = 1; i <= spBonus; i++) {
				value = Mathf.Min(value + 1, 20);
				label.text = value.ToString();
				spbonusLabel.text = "+" + (spBonus - i) + " " + Language.Get("DiceRoll_Lucky", "Interface");
				MediaLibrary.Instance.PlayAudioPitch("effect_spendgold", 1f + 0.05f * i);
				yield return new WaitForSeconds(0.2f);
			}
			spbonusLabel.text = string.Empty;
			
			// The shine is judged on the final value, after the bonus.
			shine.SetActiveRecursively(value >= success);
			yield return new WaitForSeconds(1.5f);
		} else {
			shine.SetActiveRecursively(value >= success);
			yield return new WaitForSeconds(1.5f);
		}
		
		iTween.PunchScale(window.gameObject, window.transform.localScale * 0.5f, 0.5f);
		yield return new WaitForSeconds(0.3f);
		
		gameObject.SetActiveRecursively(false);
	}
}
