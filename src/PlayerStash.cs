/*
 * Drives the stash screen, which shows up to 20 stash items and, when the player-options panel is
 * open, the selected character's equipped slots, weapon and armor. UpdateStash and UpdatePlayer
 * rebuild the slot sprites from GameManager and PlayerOptions, and Update calls both again
 * whenever the selected player changes. ChooseItem puts stash and equipped slots into one index
 * space: 0–19 are stash slots and 20 and up are equipped slots. A first click selects a slot and
 * shows its description, and a second click on the same slot within half a second equips or
 * unequips the item. TrashItem asks for confirmation, and its confirm callback removes the item,
 * paying half its price when the current place has an enchanter.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerStash : MonoBehaviour {
	/// <summary>
	/// Set by UpdatePlayer to the image of the selected character's class weapon at weaponIndex,
	/// and armor likewise at armorIndex.
	/// </summary>
	public UISprite weapon;
	public UISprite armor;
	/// <summary>
	/// Indexed by equipped-item slot, so selection index i at 20 or above maps to playerSlots[i -
	/// 20].
	/// </summary>
	public List<GameObject> playerSlots;
	public List<GameObject> stashSlots;
	
	public UILabel itemDescription;
	
	/// <summary>
	/// Holds the stash keys in the order UpdateStash enumerated them, so stash slot i shows
	/// currentStash[i] and ChooseItem resolves a stash click through it.
	/// </summary>
	public List<Item> currentStash;
	/// <summary>
	/// -1 means nothing is selected, 0–19 is a stash slot, and 20 and up is an equipped slot offset
	/// by 20.
	/// </summary>
	public int itemSelected;
	public GameObject playerSpecific;
	
	/// <summary>
	/// Cached on enable from whether the player-options panel is active. It gates the equipped-slot
	/// view, equipped-slot selection and the polling in Update.
	/// </summary>
	private bool showPlayerSpecific;
	
	public UISprite trashCan;

	private bool isDragging;

	void OnEnable() {
		doubleClickTimer = 0;
		
		// Read only on enable, so opening or closing the options panel while this screen stays
		// active does not change the layout.
		showPlayerSpecific = ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").active;
		
		if(showPlayerSpecific) {
			playerSeletected = PlayerOptions.Instance.playerSelected;
			UpdatePlayer();
			transform.localPosition = new Vector3(0f, 0f, 268f);
		} else {
			playerSpecific.SetActiveRecursively(false);
			// On wide screens without the player panel, the stash shifts right. For example,
			// 1920/1080 ≈ 1.78 > 1.2 gives x = 175, while 1024/1024 = 1.0 stays at x = 0.
			if((float)Screen.width / (float)Screen.height > 1.2f) {
				transform.localPosition = new Vector3(175f, 0f, 268f);
			} else {
				transform.localPosition = new Vector3(0f, 0f, 268f);
			}
			
		}
		
		// The icon matches what Trash and TrashItem do at this place: sell where there is an
		// enchanter, delete otherwise.
		trashCan.spriteName = GameLibrary.Instance.GetCurrentPlace().elements.haveEnchanter ? "icon-sell" : "icon-trash";

		UpdateStash();
	}
	
	void OnDisable() {
		DeselectItem();
	}

	private int playerSeletected;

	void Update() {

		// Polls the selected character each frame, so switching characters elsewhere redraws both
		// the stash and the equipped slots.
		if(showPlayerSpecific && playerSeletected != PlayerOptions.Instance.playerSelected) {
			playerSeletected = PlayerOptions.Instance.playerSelected;
			
			UpdateStash();
			UpdatePlayer();
		}
		
		// Counts down toward 0 and never goes below it. ChooseItem reads a positive value as a
		// double click in progress.
		doubleClickTimer = Mathf.Max(doubleClickTimer - Time.deltaTime, 0);

	}
	
	public void UpdateStash() {
		// Clears the selection without touching slot highlights. The loop below resets every
		// filled slot's background anyway.
		itemSelected = -1;
		itemDescription.text = string.Empty;
		
		int i=0;
		currentStash = new List<Item>();
		foreach(KeyValuePair<Item, int> pair in GameManager.Instance.itemStash) {
			UISprite sprite = stashSlots[i].transform.Find("Sprite").GetComponentInChildren<UISprite>();
			sprite.enabled = true;
			sprite.spriteName = pair.Key.Image;
			sprite.MakePixelPerfect();
			
			sprite.transform.localPosition = new Vector3(0, 0, -1);
			
			// Only shows a count when there are 2 or more, so a single item has an empty label.
			if(pair.Value > 1) {
				stashSlots[i].GetComponentInChildren<UILabel>().text = "x" + pair.Value;
			} else {
				stashSlots[i].GetComponentInChildren<UILabel>().text = string.Empty;
			}
			
			stashSlots[i].transform.Find("Background").GetComponent<UISlicedSprite>().spriteName =
				"interface_stashshadow";
			
			currentStash.Add(pair.Key);
			
			i++;
		}
		
		// Blanks the slots after the last stash entry, up to the fixed 20 slots. Slot backgrounds
		// are left as they are.
		for(; i<20; i++) {
			stashSlots[i].transform.Find("Sprite").GetComponentInChildren<UISprite>().enabled = false;
			stashSlots[i].transform.Find("Sprite").transform.localPosition = Vector3.zero;

			stashSlots[i].GetComponentInChildren<UILabel>().text = string.Empty;
		}
	}
	
	
	private float doubleClickTimer = 0;
	
	public void ChooseItem(int i) {
		// A repeat click on the already selected slot. With the timer still running it is a double
		// click, otherwise it restarts the timer.
		if(itemSelected == i) {
			if(doubleClickTimer > 0) {
				if(!PlayerOptions.Instance || PlayerOptions.Instance.playerSelected < 0) return;
				
				Character player = GameManager.Instance.players[PlayerOptions.Instance.playerSelected];
				
				// Equipped item clicked
				if(itemSelected >= 20) {
					// Unequipping is refused only when the stash already has 20 distinct items and
					// this item isn't one of them. An existing key only raises its count and takes
					// no new slot.
					if(GameManager.Instance.itemStash.Count >= 20 && !GameManager.Instance.itemStash.ContainsKey(player.equippedItems[itemSelected-20])) {
						Helper.Alert(Language.Get("Stash_Full_Title", "Interface"), Language.Get("Stash_Full", "Interface"));
					} else {
						player.Unequip(player.equippedItems[itemSelected-20], itemSelected-20);
						DeselectItem();
						UpdateStash();
						UpdatePlayer();
						
						ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, SendMessageOptions.DontRequireReceiver);
					}
				} else if(itemSelected >= 0) { // Stash item clicked
					// Level is checked first, so a too-high requirement alerts even when slots are
					// free. With all four slots filled, the double click does nothing.
					if(currentStash[itemSelected].levelRequirement > player.level) {
						Helper.Alert(Language.Get("Stash_EquipLevel_Title", "Interface"), Language.Get("Stash_EquipLevel", "Interface"));
					} else if((player.equippedItems[0] == null || player.equippedItems[1] == null ||
						player.equippedItems[2] == null || player.equippedItems[3] == null)) {
						// Picks the lowest empty slot. With slots 0 and 1 filled and 2 empty, the
						// item goes to 2. The -1 branch is not reached because the condition above
						// guarantees an empty slot.
						player.Equip(currentStash[itemSelected], player.equippedItems[0] == null ? 0 : player.equippedItems[1] == null ? 1 :
						player.equippedItems[2] == null ? 2 : player.equippedItems[3] == null ? 3 : -1);
						
						DeselectItem();
						UpdateStash();
						UpdatePlayer();
						
						ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, SendMessageOptions.DontRequireReceiver);
					}
				}
			} else {
				doubleClickTimer = .5f;
			}
			
		} else {
			doubleClickTimer = .5f;
			
			DeselectItem();
			
			// Equipped slots are selectable only with the player panel shown and a non-null item
			// in that slot. Clicks on empty equipped slots or empty stash slots leave nothing
			// selected.
			if(showPlayerSpecific && i >= 20 && GameManager.Instance.players[PlayerOptions.Instance.playerSelected].equippedItems[i-20] != null) {
				Character player = GameManager.Instance.players[PlayerOptions.Instance.playerSelected];
				itemSelected = i;
				(playerSlots[itemSelected-20].transform.Find("Background").GetComponent<UISlicedSprite>()).color = Color.white * .7f;
				
				Item item = player.equippedItems[itemSelected-20];
				
				// Bracketed hex codes are NGUI label color markup: green name, grey description,
				// and a darker grey level tag for equipment.
				string txt = "[44AA11]" + item.itemName + "[CCCCCC] " + item.Description;
				
				if(item.itemType == ItemType.Equipment) {
					txt += "[AAAAAA] (Lv." + item.levelRequirement + ")";
				}
				
				itemDescription.text = txt;
				
			} else if(currentStash.Count > i) {
				itemSelected = i;

				if(itemSelected != -1 && stashSlots[itemSelected] != null) {
					var bkg = stashSlots[itemSelected].transform.Find("Background");
					if(bkg != null) {
						bkg.GetComponent<UISlicedSprite>().spriteName =
							"interface_stashshadow2";
					}
					
					Item item = currentStash[itemSelected];
					string txt = "[44AA11]" + item.itemName + "[CCCCCC] " + item.Description;
					
					if(item.itemType == ItemType.Equipment) {
						txt += "[AAAAAA] (Lv." + item.levelRequirement + ")";
					}
					
					itemDescription.text = txt;
				}
			}
		}
	}
	
	public void DeselectItem() {
		// Undoes the highlight in the matching way: equipped slots are dimmed by color, and stash
		// slots by a swapped background sprite.
		if(itemSelected != -1) {
			if(itemSelected >= 20) {
				(playerSlots[itemSelected-20].transform.Find("Background").GetComponent<UISlicedSprite>()).color = Color.white;
			} else {
				stashSlots[itemSelected].transform.Find("Background").GetComponent<UISlicedSprite>().spriteName =
					"interface_stashshadow";
			}
		}
		
		itemSelected = -1;
		itemDescription.text = string.Empty;
	}
	
	public void UpdatePlayer() {
		itemSelected = -1;
		itemDescription.text = string.Empty;
		
		Character player = PlayerOptions.Instance.playerSelectedGO;
		
		// With no selected character, the screen deactivates itself and skips updating the slots.
		if(player == null) {
			gameObject.SetActive(false);
			return;
		}
		
		int i = 0;
		// Equipped slot order matches playerSlots index, and empty slots hide their sprite.
		foreach(Item item in player.equippedItems) {
			UISprite sprite = playerSlots[i].transform.Find("Sprite").GetComponentInChildren<UISprite>();
			if(item != null) {
				sprite.enabled = true;
				sprite.spriteName = item.Image;
				sprite.MakePixelPerfect();
			} else {
				sprite.enabled = false;
			}
			
			playerSlots[i].transform.Find("Background").GetComponent<UISlicedSprite>().color = Color.white;
			
			sprite.transform.localPosition = new Vector3(0, 0, -1);
			i++;
		}
		
		weapon.spriteName = player.characterClass.listWeapons[player.weaponIndex].Image;
		weapon.MakePixelPerfect();
		
		armor.spriteName = player.characterClass.listArmors[player.armorIndex].Image;
		armor.MakePixelPerfect();
	}
	
	private void SelectWeapon() {
		DeselectItem();
		
		Character player = PlayerOptions.Instance.playerSelectedGO;
		
		if(player == null) {
			gameObject.SetActive(false);
			return;
		}
		
		Item weaponItem = player.characterClass.listWeapons[player.weaponIndex];
		itemDescription.text = "[44AA11]" + weaponItem.itemName + " [CCCCCC]" + weaponItem.Description;
	}
	
	private void SelectArmor() {
		DeselectItem();
		
		Character player = PlayerOptions.Instance.playerSelectedGO;
		
		if(player == null) {
			gameObject.SetActive(false);
			return;
		}
		
		Item armorItem = player.characterClass.listArmors[player.armorIndex];
		itemDescription.text = "[44AA11]" + armorItem.itemName + " [CCCCCC]" + armorItem.Description;
	}
	
	/// <summary>
	/// Only shows an explanatory alert about selling or deleting. Items are trashed through
	/// TrashItem.
	/// </summary>
	private void Trash() {
		if(GameLibrary.Instance.GetCurrentPlace().elements.haveEnchanter) {
			Helper.Alert(Language.Get("Stash_Sell_Title", "Interface"), Language.Get("Stash_Sell", "Interface"));
		} else {
			Helper.Alert(Language.Get("Stash_Delete_Title", "Interface"), Language.Get("Stash_Delete", "Interface"));
		}
	}
	
	private Item trashItem;
	
	public void TrashItem(Item item) {
		if(GameLibrary.Instance.GetCurrentPlace().elements.haveEnchanter) {
			// The sell price is half the item price by integer division, at least 1. Price 7 gives
			// 3, and Price 1 gives 0, raised to 1.
			Helper.Question(Language.Get("Stash_Sell_Title", "Interface"),
				Language.Get("Stash_Sell_Confirm", "Interface") + "\n" + "[F0D209]&[000000]" + Mathf.Max(item.Price / 2, 1),
				gameObject, "ConfirmTrashItem", "CancelTrashItem");
		} else {
			Helper.Question(Language.Get("Stash_Delete_Title", "Interface"),
					Language.Get("Stash_Delete_Confirm", "Interface"), 
					gameObject, "ConfirmTrashItem", "CancelTrashItem");
		}
			
		// Kept so the confirm callback, which takes no argument, knows which item to remove or
		// sell.
		trashItem = item;
	}
	
	private void ConfirmTrashItem() {
		// The payout below reads trashItem.Price again with the same half-price rule, so the
		// amount shown in the question matches the gold gained.
		GameManager.Instance.RemoveItemFromStash(trashItem);
		
		MediaLibrary.Instance.PlayAudio("effect-tap");
		
		GameObject effect = (GameObject) Instantiate(MediaLibrary.Instance.GetEffectByName("vanish").gameObject,
			transform.position, Quaternion.identity);
		effect.transform.parent = ScreenHelper.Instance.transform;
		effect.GetComponent<UISprite>().MakePixelPerfect();
		
		if(GameLibrary.Instance.GetCurrentPlace().elements.haveEnchanter) {
			GameManager.Instance.GainGold(Mathf.Max(trashItem.Price / 2, 1));
		}
		
		// Redraws the stash by sending a message to the registered stash panel rather than calling
		// UpdateStash directly.
		ScreenHelper.Instance.GetScreen("Panel-PlayerStash").SendMessage("UpdateStash");
	}
	
	/// <summary>
	/// Dropping the pending item means a later confirm has nothing stored from this request.
	/// </summary>
	private void CancelTrashItem() {
		trashItem = null;
	}
}
