/*
 * Runs the enchanter shop, listing usable items on tab 0 and equipment on tab 1, taken from
 * specialItems when it has entries and from the game library otherwise. Enabling the screen or
 * changing tab restarts a coroutine that rebuilds the scrollable list one row per frame, filling
 * currentItems and currentItemsBtns at matching indexes. A purchase passes through PurchaseItem, a
 * confirmation dialog and ConfirmPurchaseItem, linked by purchaseItemIndex. Each fixed step also
 * applies touch scrolling and switches the layout between portrait and landscape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnchanterScreen : MonoBehaviour {

	public UISpriteAnimation enchanterer;
	public GameObject strangeGuy;
	public UISprite background;
	
	private int tab = 0;
	
	public GameObject subwindow;
	public UIPanel listPanel;
	public GameObject nest;
	public UISlider slider;
	public Vector3 initialPosition;
	public Vector3 offset;
	public GameObject listPrefab;
	public GameObject stashButton;
	public UISprite tabBtn0;
	public UISprite tabBtn1;
	
	private List<Item> currentItems;
	private List<GameObject> currentItemsBtns;
	private int purchaseItemIndex;
	private bool landscapeMode = false;
	[HideInInspector] 
	public List<Item> specialItems = new List<Item>();
	
	private bool hasShopped = false;
	
	void OnEnable() {
		// When specialItems has entries, the enchanter sprite is hidden and the background is
		// dimmed.
		if (specialItems.Count > 0) {
			enchanterer.GetComponent<UISprite>().enabled = false;
			background.color = new Color(0.5f,0.5f,0.5f);
		} else {
			strangeGuy.SetActiveRecursively(false);
			enchanterer.GetComponent<UISprite>().enabled = true;
			background.color = Color.white;	
		}
		hasShopped = false;
		tab = 0;
		// Starts on the equipment tab when the source list has no usable items; unlike the list
		// build, this count does not skip hideOnStore items.
		if ((specialItems.Count == 0 ? GameLibrary.Instance.items : specialItems).FindAll(delegate (Item obj) {
			return obj.itemType == ItemType.Usable;
		}).Count == 0) {
			tab = 1;
		}
		UpdateScreen();
	}
	
	void SetBasedOnOrientation() {
		// The landscapeMode flag makes each branch run only when the aspect ratio crosses 1.2, not
		// on every step; landscape opens the stash panel and hides its toggle button.
		if ((float)Screen.width / (float)Screen.height > 1.2f && !landscapeMode) {// landscape mode
			landscapeMode = true;
			subwindow.transform.localPosition = new Vector3(-175, 0, 0);
			
			stashButton.SetActiveRecursively(false);
			Stash(true);
		} else if ((float)Screen.width / (float)Screen.height <= 1.2f && landscapeMode) {//portrait mode
			landscapeMode = false;
			subwindow.transform.localPosition = new Vector3(0, 0, 0);
			
			stashButton.SetActiveRecursively(true);
			Stash(false);
		}
	}
	
	void FixedUpdate() {
		
		float temp = Helper.TouchScroll();
		if (temp != 0) {
			slider.sliderValue += temp;
		}
		
		SetBasedOnOrientation();
	}
	
	void StopAnimation () {
	
		enchanterer.enabled = false;
		enchanterer.GetComponent<UISprite>().spriteName = "interface_enchanter_lvl01";
		enchanterer.GetComponent<UISprite>().MakePixelPerfect();
	}
	
	
	private void OnSliderChange(float value) {
		 
		// The first three rows need no scrolling; with 8 rows and an offset.y of -100, for
		// example, a slider value of 1 moves the nest up to y = 500.
		int steps = Mathf.Max(nest.transform.childCount - 3, 0);
		
		nest.transform.localPosition = new Vector3(nest.transform.localPosition.x, value * steps * -offset.y, nest.transform.localPosition.z);
		
	}
	
	private void UpdateScreen() {
		// Stops a rebuild still in progress, so two coroutines never add rows to the same lists.
		StopAllCoroutines();
		StartCoroutine(UpdateScreenCoroutine());
	}
	
	
	private IEnumerator UpdateScreenCoroutine() {
		
		slider.sliderValue = 0;
		
		tabBtn0.color = tab == 0 ? new Color(0.6f, 1, 0.4f) : new Color(0.7f, 0.7f, 0.7f, 0.4f);
		tabBtn1.color = tab == 1 ? new Color(0.6f, 1, 0.4f) : new Color(0.7f, 0.7f, 0.7f, 0.4f);
		
		// GetComponentsInChildren also returns the nest itself, which must stay; Destroy is
		// deferred until after the current frame's update.
		foreach (Transform t in nest.GetComponentsInChildren<Transform>()) {
			if (t != nest.transform) {
				Destroy(t.gameObject);
			}
		}
		currentItems = new List<Item>();
		currentItemsBtns = new List<GameObject>();
		
		foreach (Item item in (specialItems.Count == 0 ? GameLibrary.Instance.items : specialItems)) {
			if (specialItems.Count == 0) {
				if (item.hideOnStore) {
					continue;
				}
			}
			if ((tab == 0 && item.itemType == ItemType.Usable) || (tab == 1 && item.itemType == ItemType.Equipment)) {
				currentItems.Add(item);
				// The row index is the item's position in both currentItems and currentItemsBtns,
				// and it is also stored as the button value.
				int index = currentItems.Count - 1;
				
				GameObject listItem = ((GameObject)Instantiate (listPrefab));
				currentItemsBtns.Add(listItem);
				listItem.transform.parent = nest.transform;
				
				listItem.transform.localPosition = initialPosition + offset * index;
					
				listItem.transform.localScale = Vector3.one;
				
				ItemEnchanterList iel = listItem.GetComponent<ItemEnchanterList>();
				
				listItem.GetComponent<GUIButton>().value = index;
				
				iel.itemName.text = Language.Get("Item_Name_" + item.name, "Items");
				iel.itemDescription.text = item.Description;
				iel.itemDescription.text += item.HasRandomModifiers ? Language.Get("Enchanter_RandomMagicProprierties", "Interface") : string.Empty;
				iel.itemSprite.spriteName = item.Image;
				iel.itemPrice.text = "[F0D209]&" + "[000000]" + Helper.NumberToHuman(item.Price);
				
				
			
				if (item.itemType != ItemType.Usable) {
					// Items above the player's top level are still listed, with the level shown in
					// red and the background greyed.
					iel.itemLevel.text = (item.levelRequirement > GameManager.Instance.topLevel ? "[DD2222]":string.Empty) + "Lv." + (item.levelRequirement);
					if (item.levelRequirement > GameManager.Instance.topLevel) {
						iel.background.color = new Color(0.9f, 0.9f, 0.9f);	
					}
				}
				else {
					iel.itemLevel.text = string.Empty;
				}
				
				
				
				
				
		
				yield return 1;
				
			}
		}
	}
	
	
	private void ChangeTab(int i) {
		if (tab != i) {
			tab = i;
			UpdateScreen();
		}
	}
	 
	
	
	
	private void PurchaseItem(int index) {
		// A touch moving by more than 0.2 is treated as a scroll, not a tap.
		if (Mathf.Abs(Helper.TouchScroll()) > 0.2f) {
			return;	
		}
		// The stash holds 20 distinct items; when it is full, buying an item already in it is
		// still allowed.
		if (GameManager.Instance.itemStash.Count >= 20 && !GameManager.Instance.itemStash.ContainsKey(currentItems[index])) {
			Helper.Alert(Language.Get("Stash_Full_Title", "Interface"), Language.Get("Stash_Full", "Interface"));
			return;
		}
		if (GameManager.Instance.gold >= currentItems[index].Price) {
			// Kept for ConfirmPurchaseItem, which the dialog calls without arguments.
			purchaseItemIndex = index;
			string desc = Language.Get("Enchanter_BuyItem", "Interface");
			desc = desc.Replace("[item]", "[22AA22]" + currentItems[index].itemName + "[000000]");
			desc = desc.Replace("[X]", "[F0D209]&" + "[000000]" + Helper.NumberToHuman(currentItems[index].Price)+ "[000000]");
			if (currentItems[index].levelRequirement > GameManager.Instance.topLevel) {
				desc += " " + Language.Get("Enchanter_BuyItem_Prerequesite", "Interface");
			}
			Helper.Question("Buy item", desc, gameObject, "ConfirmPurchaseItem", string.Empty);
		} else {
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("Enchanter_OutOfGold", "Interface"));
		}
	}

	
	
	void ConfirmPurchaseItem () {
		
		// SpendGold decides again, so nothing changes if the gold no longer covers the price.
		if (GameManager.Instance.SpendGold(currentItems[purchaseItemIndex].Price)) {
			hasShopped = true;
			GameManager.Instance.AddItemToStash(currentItems[purchaseItemIndex]);
			currentItemsBtns[purchaseItemIndex].SendMessage("TweenBgColor");
			enchanterer.enabled = true;
			// The enchanter animates for three seconds, then StopAnimation restores its still
			// sprite.
			Invoke("StopAnimation", 3);
			
			if (landscapeMode) {
				// In landscape the stash panel is already visible, so it is refreshed to show the
				// new item.
				ScreenHelper.Instance.GetScreen("Panel-PlayerStash").SendMessage("OnEnable");
			}
			
			MetricsManager.Instance.SendData("ItemBought", currentItems[purchaseItemIndex].itemName);
			if (currentItems[purchaseItemIndex].itemType == ItemType.Usable) {
				MetricsManager.Instance.SendData("GoldSpentWithConsumable", currentItems[purchaseItemIndex].Price.ToString());	
			}
			else {
				MetricsManager.Instance.SendData("GoldSpentWithEquipment", currentItems[purchaseItemIndex].Price.ToString());	
			}
		}
		
	}
	
	
	
	void Stash () {
		ScreenHelper.Instance.GetScreen("Panel-PlayerStash").SetActiveRecursively(!ScreenHelper.Instance.GetScreen("Panel-PlayerStash").active);
		
	}
	
	void Stash (bool b) {
		ScreenHelper.Instance.GetScreen("Panel-PlayerStash").SetActiveRecursively(b);
		
	}
	
	void Close () {
		if (hasShopped) {
			ChatManager.Instance.RandomChat(ChatCategory.ExitEnchanterAfterBuying, 1);
		}
		
		// In portrait with the stash open, Close only hides the stash and the shop stays; clearing
		// specialItems makes the next opening use the library items again.
		if (!ScreenHelper.Instance.GetScreen("Panel-PlayerStash").active || landscapeMode) {
			specialItems.Clear();
			gameObject.SetActiveRecursively(false);
		}
		ScreenHelper.Instance.GetScreen("Panel-PlayerStash").SetActiveRecursively(false);
	}
}
