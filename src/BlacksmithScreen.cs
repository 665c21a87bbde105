/*
 * Runs a blacksmith screen where the player picks a party member and the next weapon or armor in
 * that character's class list, then pays gold and rolls a die to craft it. OnEnable picks the
 * first player and calls UpdateScreen, which fills the blacksmith header and then
 * UpdateItemSelected. UpdateItemSelected chooses between the max-level, locked and craftable
 * states and sets canCraft. Craft and Upgrade open dialogs that call ConfirmCraft or
 * ConfirmUpgrade back by method name on this game object. While RandomizeAndCraft runs,
 * blockUserInteraction is set, and every input handler checks it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlacksmithScreen : MonoBehaviour
{
	/// <summary>
	/// Cached copy of the blacksmith level; FixedUpdate compares it each step to spot a level-up.
	/// </summary>
	private int level;
	public UILabel bsLevelLabel;
	public UISlider bsExperienceBar;
	public UILabel bsSuccessRateLabel;
	public UILabel bsCraftTimeLabel;

	public UILabel itemName;
	public UILabel itemDescription;
	public UILabel itemDescriptionCurrent;
	public UISprite itemSprite;
	public UILabel playerNameLabel;
	public UISpriteAnimation blacksmither;
	public GameObject panelItem;
	public UISprite itemAttackCurrent;
	public UISprite itemDefenseCurrent;

	public UILabel btnCraftLabel;

	public GameObject arrowWeapon;
	public GameObject arrowArmor;

	/// <summary>
	/// Read from playerIndex on every access, so after NextPlayer or PreviousPlayer every read
	/// points at the new character.
	/// </summary>
	private Character player
	{
		get { return GameManager.Instance.players[playerIndex]; }
	}

	private bool canCraft;
	private bool weaponSelected;
	/// <summary>
	/// Set only while RandomizeAndCraft runs; Escape and the button handlers return early while it
	/// is true.
	/// </summary>
	private bool blockUserInteraction;
	/// <summary>
	/// Latch so the hammer sound plays once each time the animation reaches the work02 frame, not
	/// on every frame that frame stays shown.
	/// </summary>
	private bool playAudioBlacksmith;
	
	private int currItemIndex;
	private int playerIndex;

	/// <summary>
	/// Cost grows with the target item's index in the class list: index 3 gives 450 gold, and with
	/// a combined 20% discount 450 * 0.8 = 360. Discounts summing to 1 or more clamp the cost to 0
	/// rather than going negative.
	/// </summary>
	private int upgradeCost(int currLevel)
	{
		float result = currLevel * 150;
		result *= (1f - (GameManager.Instance.lessBlacksmithCost + GameManager.Instance.players[playerIndex].PassiveLessBlacksmithCost()));
		return Mathf.RoundToInt(Mathf.Max(result, 0));
	}

	void OnEnable()
	{
		blockUserInteraction = false;
		weaponSelected		= true;
		level				= GameManager.Instance.blacksmith.level;
		// Passing -1 as the starting index asks Helper for the first player.
		playerIndex			= Helper.GetNextPlayer(-1);
		UpdateScreen();
	}

	private void UpdateScreen()
	{
		bsLevelLabel.text			= "Lv. "+GameManager.Instance.blacksmith.level;
		bsExperienceBar.sliderValue = GameManager.Instance.blacksmith.experience / Helper.ExpToNextLevel(GameManager.Instance.blacksmith.level);
		bsSuccessRateLabel.text		= Language.Get("Blacksmith_SuccessRate","Interface")+" "+(GameManager.Instance.blacksmith.successRate*100).ToString("0")+"%";

		UpdateItemSelected();
	}

	private void UpdateItemSelected()
	{
		arrowWeapon.SetActiveRecursively(weaponSelected);
		arrowArmor.SetActiveRecursively(!weaponSelected);


		// Resets the blacksmith sprite to its idle frame, so switching tabs or players doesn't
		// leave an animation running.
		StopAnimation();

		//Update Header
		playerNameLabel.text 			= player.charName+", "+player.characterClass.className;
		itemDefenseCurrent.spriteName 	= player.characterClass.listArmors[player.armorIndex].Image;
		itemDefenseCurrent.MakePixelPerfect();
		itemAttackCurrent.spriteName	= player.characterClass.listWeapons[player.weaponIndex].Image;
		itemAttackCurrent.MakePixelPerfect();

		Item selectedItem = null;
		bool  maxLevel = false;
		int itemIndex = 0;
		if (weaponSelected)
		{
			// The candidate is the entry after the equipped one; with weaponIndex 2 the screen
			// offers listWeapons[3].
			itemIndex = player.weaponIndex + 1;
			if (itemIndex < player.characterClass.listWeapons.Count)
				selectedItem = player.characterClass.listWeapons[itemIndex];
			else
				maxLevel = true;
		}
		else
		{
			itemIndex = player.armorIndex + 1;
			if (itemIndex < player.characterClass.listArmors.Count)
				selectedItem = player.characterClass.listArmors[itemIndex];
			else
				maxLevel = true;
		}
			
		// The bracketed hex codes are inline color tags in the label text.
		itemDescriptionCurrent.text = "[555555]"+Language.Get("Blacksmith_Current","Interface")+"[888888]";
		itemDescriptionCurrent.text += weaponSelected?player.characterClass.listWeapons[player.weaponIndex].Description:player.characterClass.listArmors[player.armorIndex].Description;

		// Max level
		if (maxLevel)
		{
			// At max level the equipped item is shown instead, so selectedItem is set before its
			// sprite is read at the end of the method.
			itemIndex 				= weaponSelected?player.weaponIndex:player.armorIndex;
			selectedItem 			= weaponSelected?player.characterClass.listWeapons[itemIndex]:player.characterClass.listArmors[itemIndex];
			itemName.text 			= Language.Get("Blacksmith_MaxLevel","Interface");
			itemDescription.text 	= Language.Get("Blacksmith_MaxLevel_Text","Interface");
			btnCraftLabel.color		= Color.white*0.5f;
			btnCraftLabel.text 		= Language.Get("Blacksmith_Locked","Interface");
			canCraft 				= false;

			if (weaponSelected)
				Achievement.report("knightspp.achievement.weaponmaxlvl");
			else
				Achievement.report("knightspp.achievement.armormaxlvl");
		}
		else if (selectedItem.levelRequirement > GameManager.Instance.blacksmith.level)
		{
			// A locked item still shows its price, but canCraft false makes Craft ignore the
			// press.
			itemName.text 			= Language.Get("Blacksmith_Locked","Interface");
			itemDescription.text 	= Language.Get("Blacksmith_Locked_Text","Interface");
			btnCraftLabel.color		= Color.white*0.5f;
			btnCraftLabel.text 		= Language.Get("Blacksmith_CraftFor","Interface")+" [F0D209]&[000000]"+Helper.NumberToHuman(upgradeCost(itemIndex));
			canCraft 				= false;
		}
		else
		{
			itemName.text 			= selectedItem.itemName;
			itemDescription.text 	= selectedItem.Description;
			btnCraftLabel.color 	= Color.black;
			btnCraftLabel.text 		= Language.Get("Blacksmith_CraftFor","Interface")+" [F0D209]&[000000]"+Helper.NumberToHuman(upgradeCost(itemIndex));
			canCraft 				= true;
		}

		itemSprite.spriteName = selectedItem.Image;
		itemSprite.MakePixelPerfect();
		currItemIndex = itemIndex;
		SaveManager.Instance.SaveBlacksmith();
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)&&!blockUserInteraction)
			Close();

		//Play Audio:
		if(blacksmither.enabled && playAudioBlacksmith && blacksmither.GetComponent<UISprite>().spriteName == "interface_craft_work02")
		{
			// Plays only when the animation is on that frame and the latch is armed; any other
			// frame re-arms the latch.
			MediaLibrary.Instance.PlayAudio("effect_blacksmith");
			playAudioBlacksmith = false;
		}else if(blacksmither.GetComponent<UISprite>().spriteName != "interface_craft_work02") {
			playAudioBlacksmith = true;
		}
	}

	void FixedUpdate()
	{
		// The blacksmith level is read from GameManager each physics step; a change triggers a
		// refresh, a sound and the level-up animation, which StopAnimation ends after 3 seconds.
		if (level != GameManager.Instance.blacksmith.level)
		{
			level = GameManager.Instance.blacksmith.level;
			UpdateScreen();
			MediaLibrary.Instance.PlayAudio("effect_gaingold");
			blacksmither.enabled = true;
			blacksmither.namePrefix = "interface_craft_lvl";
			Invoke("StopAnimation",3.0f);
		}

		// Cast to float so the ratio is fractional; set every step so the bar follows experience
		// as it changes.
		bsExperienceBar.sliderValue = GameManager.Instance.blacksmith.experience / (float)Helper.ExpToNextLevel(GameManager.Instance.blacksmith.level);
	}

	private void StopAnimation()
	{
		blacksmither.enabled = false;
		blacksmither.GetComponent<UISprite>().spriteName = "interface_craft";
		blacksmither.GetComponent<UISprite>().MakePixelPerfect();
	}

	private void SelectWeapon()
	{
		if (blockUserInteraction)
			return;
		weaponSelected = true;
		UpdateItemSelected();
	}

	private void SelectArmor()
	{
		if (blockUserInteraction)
			return;
		weaponSelected = false;
		UpdateItemSelected();
	}

	private void NextPlayer()
	{
		if (blockUserInteraction)
			return;
		playerIndex = Helper.GetNextPlayer(playerIndex);
		UpdateScreen();
	}

	private void PreviousPlayer()
	{
		if (blockUserInteraction)
			return;
		// Same helper as NextPlayer but with false as the second argument; UpdateScreen then
		// redraws for the new character.
		playerIndex = Helper.GetNextPlayer(playerIndex,false);
		UpdateScreen();
	}

	void Close()
	{
		if (blockUserInteraction)
			return;
		// Deactivates the whole screen; OnEnable resets selection and player the next time it is
		// shown.
		gameObject.SetActiveRecursively(false);
	}

	private void Upgrade()
	{
		if (blockUserInteraction)
			return;
		
		// Finds the grindstone count by matching item names in the stash; it stays 0 when none is
		// held, which leads to the alert branch.
		int grindstoneCount = 0;
		foreach (Item stashItem in GameManager.Instance.itemStash.Keys)
			if (stashItem.name == "Grindstone")
			{
				grindstoneCount = GameManager.Instance.itemStash[stashItem];
				break;
			}

		if (grindstoneCount > 0)
		{
			string questionBody = Language.Get("Blacksmith_ImproveSuccess","Interface");
			questionBody = questionBody.Replace("[Grindstone]", "[aa0000]"+GameLibrary.Instance.GetItem("Grindstone").itemName+"[000000]");
			questionBody = questionBody.Replace("[X]", grindstoneCount.ToString());

			// If the player accepts, Question calls ConfirmUpgrade on this object by name.
			Helper.Question(Language.Get("Blacksmith_Improve_Title","Interface"),questionBody,gameObject,"ConfirmUpgrade");
		}
		else
			Helper.Alert(Language.Get("Blacksmith_Improve_Title","Interface"),Language.Get("Blacksmith_ImproveFailed","Interface").Replace("[Grindstone]", "[aa0000]"+GameLibrary.Instance.GetItem("Grindstone").itemName+"[000000]"));
	}

	private void ConfirmUpgrade()
	{
		// Adds 12 to experienceTarget for each RemoveItemFromStash call, looping until the stash
		// no longer holds the grindstone key.
		while(GameManager.Instance.itemStash.ContainsKey(GameLibrary.Instance.GetItem("Grindstone")))
		{
			GameManager.Instance.RemoveItemFromStash(GameLibrary.Instance.GetItem("Grindstone"));
			GameManager.Instance.blacksmith.experienceTarget += 12;
		}
		
		SaveManager.Instance.SaveBlacksmith();
	}

	private void Craft()
	{
		if (blockUserInteraction)
			return;

		if (!canCraft)
			return;
		
		string questionBody = Language.Get("Blacksmith_Craft","Interface");
		// Shows successRate as a whole percent, so 0.75 becomes "75".
		questionBody = questionBody.Replace("[X]", (GameManager.Instance.blacksmith.successRate*100).ToString("0"));
 
		Helper.Question(Language.Get("Blacksmith_Craft_Title","Interface"),questionBody,gameObject,"ConfirmCraft");
	}

	private void ConfirmCraft()
	{
		// Worked out again from the current equipment, giving the same next-item index the screen
		// showed.
		int itemIndex = weaponSelected?player.weaponIndex+1:player.armorIndex+1;
		// Gold is spent before the roll, so a failed roll still costs the price.
		if (GameManager.Instance.SpendGold(upgradeCost(itemIndex)))
		{
			MetricsManager.Instance.SendData("GoldSpentWithBlacksmith",upgradeCost(itemIndex).ToString());
			StartCoroutine(RandomizeAndCraft());
		}
		else
			Helper.AlertGetMoreGold(Language.Get("OutOfGold","Interface"),Language.Get("Blacksmith_NotEnoughGold","Interface"));
	}

	IEnumerator RandomizeAndCraft()
	{
		blacksmither.enabled = true;
		blacksmither.namePrefix = "interface_craft_work";
		blockUserInteraction = true;
		int itemIndex = weaponSelected?player.weaponIndex+1:player.armorIndex+1;
		// With int arguments Random.Range excludes the maximum, so rand runs from 1 to 20.
		int rand 	= Random.Range(1,21);
		// Target number to reach: successRate 0.75 gives round(0.25*20) = 5; a rate of 1 would
		// give 0 and clamps to 2, and a rate of 0 gives 20.
		int success = Mathf.Clamp(Mathf.RoundToInt((1f - GameManager.Instance.blacksmith.successRate)*20f),2,20);
		
		// Rolar dado
		yield return StartCoroutine(Helper.RollDice(rand,success,Helper.SPBonus()));

		// The bonus is added after the dice animation; with rand 4, bonus 1 and target 5, 5 >= 5
		// succeeds.
		rand += Helper.SPBonus();
		if (rand >= success)
		{
			Helper.Alert(Language.Get("Blacksmith_ItemDelivered_Title","Interface"),Language.Get("Blacksmith_ItemDelivered","Interface")+" "+player.charName);
			if (weaponSelected)
				player.weaponIndex++;
			else
				player.armorIndex++;
			SaveManager.Instance.SaveCharacters();
			// A success also adds 50 to the blacksmith's experienceTarget.
			GameManager.Instance.blacksmith.experienceTarget += 50;
		}
		else
		{
			// On failure the dialog offers a retry; accepting calls ConfirmCraft again, which
			// charges the cost again.
			Helper.Question(Language.Get("Blacksmith_Failed_Title","Interface"),Language.Get("Blacksmith_Failed","Interface").Replace("[X]",Helper.NumberToHuman(upgradeCost(itemIndex))),gameObject,"ConfirmCraft");
		}
		StopAnimation();
		UpdateScreen();
		// Input is unblocked only after the screen has been redrawn for the new equipment.
		blockUserInteraction = false;
		yield break;
	}
		
}
