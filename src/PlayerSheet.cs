/*
 * Shows a character sheet for the party or tavern member picked in PlayerOptions: it fills name,
 * level, stat labels, sprites and five skill buttons, then selects one skill. UpdateStats stores
 * the character in charSelected and the skill list in skills, and SelectSkill, FixedUpdate and the
 * upgrade methods all read that state afterwards. Each physics tick redraws the experience, health
 * and magic bars and rebuilds the whole sheet when the level has changed. Upgrading a skill spends
 * a point, saves all characters and rebuilds the sheet with the same skill still selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSheet : MonoBehaviour {
	private Character charSelected;
	/// <summary>
	/// Values 0 to 4 index GameManager.players; 5 and above index tavernPlayers after subtracting
	/// 5, so 7 selects tavernPlayers[2].
	/// </summary>
	private int playerSelected;
	
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UISlider barExperience;
	public UISlider barHealth;
	public UISlider barMagic;
	public UILabel attackLabel;
	public UILabel healthLabel;
	public UILabel magicLabel;
	public UILabel aggroLabel;
	public UILabel initiativeLabel;
	public UILabel criticalLabel;
	public UILabel availableSkillPointsLabel;
	public GameObject availableSkillBaloon;
	public GameObject upgradeSkillButton;
	public UILabel skillNameLabel;
	public UILabel skillLevelLabel;
	public UILabel skillDescriptionLabel;
	
	public List<GameObject> skillsBtns;
	public Transform selectedSkillArrow;
	/// <summary>
	/// Slot 0 is the passive skill; slot n from 1 upward is charSelected.skills[n-1].
	/// </summary>
	private int skillSelected;
	
	public UISprite charSprite;
	public UISprite classSprite;

	private List<Skill> skills;

	public GameObject leftArrow;
	public GameObject rightArrow;

	/// <summary>
	/// Level captured at the last rebuild, which FixedUpdate compares against to catch a level-up.
	/// </summary>
	private int lastLevel;

	void OnEnable() {
		// Each time the sheet opens, it starts on slot 0, the passive skill.
		UpdateStats(0);

	}

	void OnDisable() {
	}
	
	// Atualiza os status do pers
	private void FixedUpdate() {		
		barExperience.sliderValue = (float)charSelected.experience / (float)Helper.ExpToNextLevel(charSelected.level);
		barExperience.ForceUpdate();
		
		barHealth.sliderValue = (float)charSelected.hp / (float)(charSelected.maxHP);
		barHealth.ForceUpdate();
		
		barMagic.sliderValue = (float)charSelected.mp / (float)(charSelected.maxMP);
		barMagic.ForceUpdate();
		

		if(lastLevel != charSelected.Level) {
			// Passing -1 rebuilds the sheet but keeps the current skill selection.
			UpdateStats(-1);						
		}
	}
	
	
	private void UpdateStats(int skillIndex) {
		if(skillIndex == -1) {
			skillIndex = skillSelected;
		}
		
		playerSelected = PlayerOptions.Instance.playerSelected;
		if(playerSelected < 5) {
			charSelected = GameManager.Instance.players[playerSelected];
		} else {
			charSelected = GameManager.Instance.tavernPlayers[playerSelected-5];

			// Tavern characters are shown without the player-switching arrows.
			rightArrow.SetActiveRecursively(false);
			leftArrow.SetActiveRecursively(false);
		}

		lastLevel = charSelected.Level;
		
		// The passive skill goes first, so list positions match button slots; the loop below needs
		// at least five skills and five buttons.
		skills = new List<Skill>();
		skills.Add(charSelected.passiveSkill);
		skills.AddRange(charSelected.skills);
		
		for(int i=0; i<5; i++) {
			UISpriteAnimation anim = skillsBtns[i].GetComponentInChildren<UISpriteAnimation>();
			// All animations start disabled so that SelectSkill can enable only the chosen one.
			anim.enabled = false;
			anim.namePrefix = skills[i].image;
			anim.GetComponent<UISprite>().spriteName = skills[i].image;
			anim.GetComponent<UISprite>().MakePixelPerfect();
		}
		
		SelectSkill(skillIndex);



		string txt = charSelected.charName + ", " + charSelected.characterClass.className;
		// A longer text is cut to 23 characters plus "...", so the label never exceeds 26
		// characters.
		if(txt.Length > 26) {
			nameLabel.text = txt.Substring(0,23) + "...";
		} else {
			nameLabel.text = txt;
		}

		levelLabel.text = "Lv." + charSelected.level;
		
		barExperience.sliderValue = (float)charSelected.experience / (float)Helper.ExpToNextLevel(charSelected.level);
		barExperience.ForceUpdate();
		
		barHealth.sliderValue = (float)charSelected.hp / (float)(charSelected.maxHP);
		barHealth.ForceUpdate();
		
		barMagic.sliderValue = (float)charSelected.mp / (float)(charSelected.maxMP);
		barMagic.ForceUpdate();

		// The damage spread is shown as a range: attack 100 with DmgRange 0.2 gives "80-120".
		attackLabel.text = (Mathf.RoundToInt(charSelected.attack*(1f-charSelected.DmgRange))) + "-" +
			(Mathf.RoundToInt(charSelected.attack*(1f+charSelected.DmgRange)));
		healthLabel.text = charSelected.maxHP.ToString();
		magicLabel.text = charSelected.maxMP.ToString();
		// Exposure is a fraction shown as a percentage: 0.25 is shown as "25%".
		aggroLabel.text = charSelected.aggro + " (" + (charSelected.exposure*100).ToString("0") + "%)";
		initiativeLabel.text = charSelected.initiative.ToString();
		criticalLabel.text = (charSelected.critical*100).ToString("0") + "%";
		
		charSprite.spriteName = charSelected.spriteName;
		charSprite.MakePixelPerfect();
		// MakePixelPerfect resets the scale to the sprite's native size, so the tripling must come
		// after it.
		charSprite.transform.localScale *= 3f;
		classSprite.spriteName = charSelected.characterClass.poseSprite + "_front";
		classSprite.transform.position = charSprite.transform.position + charSelected.hatOffset;
		classSprite.MakePixelPerfect();
		classSprite.transform.localScale *= 3f;



		availableSkillBaloon.transform.localScale = Vector3.one;
		// The scale is reset first so that each rebuild punches from the same base size.
		iTween.PunchScale(availableSkillBaloon, (availableSkillBaloon.transform.localScale) * 0.1f, 0.6f);
	}
	
	private void SelectSkill(int index) {
		// The previously selected button stops animating before the selection moves.
		skillsBtns[skillSelected].GetComponentInChildren<UISpriteAnimation>().enabled = false;
		
		skillSelected = index;
		
		skillsBtns[skillSelected].GetComponentInChildren<UISpriteAnimation>().enabled = true;
        skillDescriptionLabel.text = skills[skillSelected].Description;
		selectedSkillArrow.position = new Vector3(skillsBtns[skillSelected].transform.position.x, selectedSkillArrow.position.y, selectedSkillArrow.position.z);
		// The passive slot has no level and cannot be upgraded.
		if(skillSelected == 0) {
			skillNameLabel.text = skills[skillSelected].SkillName + " (" +  Language.Get("Sheet_Passive", "Interface") + ")";
			skillLevelLabel.text = string.Empty;
			upgradeSkillButton.SetActiveRecursively(false);
		} else {
			// Learned skills can also be passive in type, and those get the same passive tag.
			if(skills[skillSelected].skillType == SkillType.Passive) {
				skillNameLabel.text = skills[skillSelected].SkillName + " (" +  Language.Get("Sheet_Passive", "Interface") + ")";
			} else {
				skillNameLabel.text = skills[skillSelected].SkillName;
			}
			
			skillLevelLabel.text = "Level " + skills[index].Level;
			upgradeSkillButton.SetActiveRecursively(charSelected.skillPoints > 0);
		}
		
		if(charSelected.skillPoints > 0) {
			availableSkillBaloon.SetActiveRecursively(true);
			// Plural by count, for example "1 pt" and "3 pts".
			availableSkillPointsLabel.text = charSelected.skillPoints + (charSelected.skillPoints > 1 ? " pts" : " pt");
		} else {
			availableSkillBaloon.SetActiveRecursively(false);
		}
	}
	
	private void UpgradeSkill() {
		// Skills at level 0 or below are learned without a prompt; others ask first, and
		// ConfirmUpgradeSkill on this object runs as the answer callback.
		if(charSelected.skills[skillSelected-1].Level <= 0) {
			ConfirmUpgradeSkill();
		} else {
			Helper.Question(Language.Get("Sheet_UpgradeSkillQuestion", "Interface"), 
			                charSelected.skills[skillSelected-1].UpgradeDescription, 
			                gameObject, "ConfirmUpgradeSkill",
			                "");
		}
	}
	
	private void ConfirmUpgradeSkill() {
		// The point count is checked again here because this method can also be reached from the
		// question callback.
		if(charSelected.skillPoints > 0) {
			charSelected.skillPoints--;
			charSelected.skills[skillSelected-1].level++;
			
			MediaLibrary.Instance.PlayAudio("effect_spendgold");
			SaveManager.Instance.SaveCharacters();
			
			// The achievement is reported on every upgrade that leaves the level at 15 or more.
			if(charSelected.skills[skillSelected-1].level >= 15) {
				Achievement.report("knightspp.achievement.skill15");				
			}
		}
		// The sheet is rebuilt even when no point was spent, and the current skill stays selected.
		UpdateStats(skillSelected);
	}

	private void NextPlayer() {
		PlayerOptions.Instance.NextPlayer();
	}

	private void PreviousPlayer() {
		PlayerOptions.Instance.PreviousPlayer();
	}
}
