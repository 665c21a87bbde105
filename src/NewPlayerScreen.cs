/*
 * Lets the player preview and hire a new party member by pairing a character type with a class
 * from GameLibrary. The next and previous methods move wrapping indexes over both lists, skipping
 * entries that are locked by quests or already used by a party or tavern member, and each move
 * calls UpdateStats. UpdateStats redraws the skills, stats, sprites and gold cost.
 * AddSelectedPlayer opens a confirmation whose answer runs ConfirmAddPlayer on this object.
 * ConfirmAddPlayer spends the gold, creates the player in chairSelected and closes the screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewPlayerScreen : MonoBehaviour {
	private int charIndex;
	private int classIndex;
	
	public int chairSelected;
	public UILabel characterLabel;
	public UILabel classLabel;
	public UILabel attackLabel;
	public UILabel healthLabel;
	public UILabel magicLabel;
	public UILabel aggroLabel;
	public UILabel initiativeLabel;
	public UILabel criticalLabel;
	public UISprite charSprite;
	public UISprite classSprite;
	
	public List<GameObject> skillsBtns;
	public Transform selectedSkillArrow;
	public UILabel skillNameLabel;
	public UILabel skillDescriptionLabel;
	public UILabel addButton;
	
	private int skillSelected;
	/// <summary>
	/// Holds the character's passive skill at index 0, followed by the class skills. It is rebuilt
	/// on every UpdateStats and indexed by skillSelected.
	/// </summary>
	private List<Skill> skills;
	/// <summary>
	/// Gold price worked out in UpdateStats and charged later by ConfirmAddPlayer.
	/// </summary>
	private int cost;

	/// <summary>
	/// Both indexes start at -1, so the first step checks index 0 before anything else. If nothing
	/// is available, the Next methods close the screen.
	/// </summary>
	void OnEnable() {
		charIndex = -1;
		NextAvailableCharacter();
		
		classIndex = -1;
		NextAvailableClass();
	}
			
	void UpdateStats() {
		Character character = GameLibrary.Instance.playersTypes[charIndex];
		CharacterClass cclass = GameLibrary.Instance.playersClass[classIndex];
		character.isPlayer = true;
		
		skills = new List<Skill>();
		skills.Add(character.passiveSkill);
		skills.AddRange(cclass.skills);
		
		SelectSkill(0);
		// Expects at least five skills and five skill buttons, so the passive skill plus four or
		// more class skills.
		for(int i = 0; i < 5; i++) {
			UISpriteAnimation uisa = skillsBtns[i].GetComponentInChildren<UISpriteAnimation>();
			uisa.enabled = false;
			uisa.namePrefix = skills[i].image;
			uisa.GetComponent<UISprite>().spriteName = skills[i].image;
			uisa.GetComponent<UISprite>().MakePixelPerfect();
		}
		
		characterLabel.text = character.charName;
		classLabel.text = cclass.className;
		
		attackLabel.text = cclass.GetAttack(character.level, character.isElite, false).ToString();
		healthLabel.text = cclass.GetMaxHP(character.level, character.isElite).ToString();
		magicLabel.text = cclass.GetMaxMP(character.level, character.isElite).ToString();
		// When exposure is below 1 it is shown as a percentage, so aggro 5 with exposure 0.75
		// reads "5 (75%)".
		aggroLabel.text = cclass.aggro.ToString() + (cclass.exposure < 1? " ("+(cclass.exposure*100).ToString("0")+"%)" : string.Empty);
		initiativeLabel.text = cclass.initiative.ToString();
		criticalLabel.text = (cclass.critical*100).ToString("0") + "%";
		
		charSprite.spriteName = character.spriteName;
		charSprite.MakePixelPerfect();
		
		// MakePixelPerfect resets the scale to the sprite's own pixel size, so this gives triple
		// size on every call instead of growing on each refresh.
		charSprite.transform.localScale *= 3;
		classSprite.spriteName = cclass.poseSprite + "_front";
		
		// Places the class sprite over the character at that character's hat offset. FixedUpdate
		// keeps it there afterwards.
		classSprite.transform.position = charSprite.transform.position + character.hatOffset;
		
		classSprite.MakePixelPerfect();
		classSprite.transform.localScale *= 3;

		// Cost rises with the cube of the roster size minus one and is capped at 250. With 3
		// players it is 2³×10 = 80, and with 4 players 270 is capped to 250.
		cost = Mathf.Min(Mathf.RoundToInt(Mathf.Pow(GameManager.Instance.allPlayers.Count-1, 3)*10), 250);
		// The character's passive removes a fraction of the cost, and the result is floored at 0.
		// A fraction of 0.25 would turn 80 into 60. A cost of 0 shows the free label.
		cost = Mathf.Max(Mathf.RoundToInt(cost-(cost*character.PassiveLessPlayerCost())),0);
		
		// Same lock rule as AddSelectedPlayer: without canHave5Players, a party of three or more
		// cannot grow.
		if(MasterManager.Instance.canHave5Players == false && GameManager.Instance.players.Count >= 3) {
			addButton.text = Language.Get("NewPlayer_Locked", "Interface");
		} else {
			if(cost > 0) {
				addButton.text = Language.Get("NewPlayer_Add_Button", "Interface") + " [F0D209]&[000000]" + Helper.NumberToHuman(cost);
			} else {
				addButton.text = Language.Get("NewPlayer_Add_Button_Free", "Interface");
			}
		}
	}

	void FixedUpdate() {
		Character character = GameLibrary.Instance.playersTypes[charIndex];
		classSprite.transform.position = charSprite.transform.position + character.hatOffset;
	}
	
	/// <summary>
	/// Turns off the old button's animation before changing the index, then turns on the new one.
	/// This way only one skill button animates at a time.
	/// </summary>
	void SelectSkill(int index) {
		skillsBtns[skillSelected].GetComponentInChildren<UISpriteAnimation>().enabled = false;
		skillSelected = index;
		skillsBtns[skillSelected].GetComponentInChildren<UISpriteAnimation>().enabled = true;
		skillNameLabel.text = skills[index].SkillName;
		skillDescriptionLabel.text = skills[index].Description;
		selectedSkillArrow.position = new Vector3(skillsBtns[skillSelected].transform.position.x, selectedSkillArrow.position.y, selectedSkillArrow.position.z);
		
		if(skills[index].skillType == SkillType.Passive) {
			skillNameLabel.text += " (" + Language.Get("Sheet_Passive", "Interface") + ")";
		}
	}
	
	void NextAvailableCharacter() {
		List<Character> characters = GameLibrary.Instance.playersTypes;

		int attempt = 0;
		// Mathf.Repeat wraps the index, so with 4 entries index 3 moves on to 0.
		charIndex = Mathf.RoundToInt(Mathf.Repeat(charIndex + 1, characters.Count));
		while(AlreadyAddedPlayer(characters[charIndex])) {
			charIndex = Mathf.RoundToInt(Mathf.Repeat(charIndex + 1, characters.Count));
			attempt++;
			
			// After a full lap of failed candidates it alerts and closes without calling
			// UpdateStats.
			if(attempt >= GameLibrary.Instance.playersTypes.Count) {
				Helper.Alert(Language.Get("NewPlayer_NoCharactersAvailable_Title", "Interface"), Language.Get("NewPlayer_NoCharactersAvailable", "Interface"));
				Close();
				return;
			}
		}
			
		UpdateStats();
	}

	void PreviousAvailableCharacter() {
		List<Character> characters = GameLibrary.Instance.playersTypes;
		
		// Wraps backward, so with 4 entries index 0 moves to 3.
		charIndex = Mathf.RoundToInt(Mathf.Repeat(charIndex - 1, characters.Count));
		while(AlreadyAddedPlayer(characters[charIndex])) {
			charIndex = Mathf.RoundToInt(Mathf.Repeat(charIndex - 1, characters.Count));
		}
		
		UpdateStats();
	}
	
	void NextAvailableClass() {
		List<CharacterClass> classes = GameLibrary.Instance.playersClass;

		int attempt = 0;
		classIndex = Mathf.RoundToInt(Mathf.Repeat(classIndex + 1, classes.Count));
		while(AlreadyAddedClass(classes[classIndex])) {
			classIndex = Mathf.RoundToInt(Mathf.Repeat(classIndex + 1, classes.Count));
			attempt++;
			
			if(attempt >= GameLibrary.Instance.playersClass.Count) {
				Helper.Alert(Language.Get("NewPlayer_NoClassesAvailable_Title", "Interface"), Language.Get("NewPlayer_NoClassesAvailable", "Interface"));
				Close();
				return;
			}
		}
		
		UpdateStats();
	}
	
	void PreviousAvailableClass() {
		List<CharacterClass> classes = GameLibrary.Instance.playersClass;
		
		classIndex = Mathf.RoundToInt(Mathf.Repeat(classIndex - 1, classes.Count));
		while(AlreadyAddedClass(classes[classIndex])) {
			classIndex = Mathf.RoundToInt(Mathf.Repeat(classIndex - 1, classes.Count));
		}
		
		UpdateStats();
	}
	
	bool AlreadyAddedPlayer(Character character) {
		// Check Quests
		if(character.questPreRequesite.Count > 0) {
			// Exists means finishing any one prerequisite quest unlocks the entry. If none are
			// finished, it counts as unavailable.
			if(character.questPreRequesite.Exists(delegate(string obj) {
				return GameManager.Instance.IsQuestEverBeenComplete(obj);
			}) == false) {
				return true;
			}
		}

	
		// Checks names against both the active party and the tavern roster, so each character type
		// can exist only once across the two.
		List<Character> all = new List<Character>(GameManager.Instance.players.Values);
		all.AddRange(GameManager.Instance.tavernPlayers);

		// Check if it's not already created
		foreach(Character player in all) {
			if(player.name == character.name) return true;
		}
				
		return false;
	}
	
	bool AlreadyAddedClass(CharacterClass c) {
		// Check if it requires quest completion
		if(c.questPreRequesite.Count > 0) {
			if(c.questPreRequesite.Exists(delegate(string obj) {
				return GameManager.Instance.IsQuestEverBeenComplete(obj);
			}) == false) {
				return true;
			}
		}

		List<Character> all = new List<Character>(GameManager.Instance.players.Values);
		all.AddRange(GameManager.Instance.tavernPlayers);
		
		foreach(Character player in all) {
			// A class is taken if any existing character, in the party or the tavern, already uses
			// a class with that name.
			if(player.characterClass.name == c.name) return true;
		}
		
		return false;
	}

	void AddSelectedPlayer() {
		if(MasterManager.Instance.canHave5Players == false  && GameManager.Instance.players.Count >= 3) {
			Helper.Alert(Language.Get("NewPlayer_Title", "Interface"), Language.Get("NewPlayer_LockedDescription", "Interface"));	
			return;
		}

		
		string c = Language.Get("NewPlayer_Confirmation", "Interface");
		// Swaps the [player] and [class] placeholders for the chosen names wrapped in colour tags.
		c = c.Replace("[player]", "[44AA44]"+GameLibrary.Instance.playersTypes[charIndex].charName+"[000000]");
		c = c.Replace("[class]", "[44AA44]"+GameLibrary.Instance.playersClass[classIndex].className+"[000000]");
		Helper.Question(Language.Get("NewPlayer_Confirmation_Title", "Interface"), c, gameObject, "ConfirmAddPlayer", string.Empty);
		
	}
	
	void ConfirmAddPlayer() {
		// Nothing is created unless SpendGold reports success. Otherwise the out-of-gold alert is
		// shown.
		if(GameManager.Instance.SpendGold(cost)) {
			GameManager.Instance.CreateNewPlayer(GameLibrary.Instance.playersTypes[charIndex], GameLibrary.Instance.playersClass[classIndex], chairSelected);
			// The chat category is parsed from the character's name with hyphens replaced by
			// underscores. Enum.Parse throws if no matching ChatCategory member exists.
			ChatManager.Instance.RandomChat((ChatCategory)System.Enum.Parse(typeof(ChatCategory), GameLibrary.Instance.playersTypes[charIndex].name.Replace('-','_')), 1.0f, chairSelected);
			
			// Refreshes the tavern panel only when it is open, so that the new hire shows up
			// there.
			if(ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf) {
				ScreenHelper.Instance.GetScreen("Panel-Tavern").SendMessage("PopulateTavern", false);
			}

			MetricsManager.Instance.SendData("NewPlayer", GameLibrary.Instance.playersTypes[charIndex].charName+ " " +  GameLibrary.Instance.playersClass[classIndex].className);
			Close();
		} else {
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("NewPlayer_OutOfGold", "Interface"));
		}
	}
	
	void Close() {
		// Deactivating the object means the next activation runs OnEnable again and resets the
		// selection.
		gameObject.SetActiveRecursively(false);
	}
	void OnDisable() { }
}
