/*
 * Lists the stash's usable items as buttons and applies the chosen one to a character. OnEnable
 * builds one scrolling button per eligible item, and a button's SelectItem asks for confirmation.
 * ConfirmUseItem then runs or releases the UseItem coroutine. For targetable items, the coroutine
 * opens the choose-target panel and waits for a "choosePlayer" message, which _ChoosePlayer turns
 * into a target. FixedUpdate scrolls and clamps the button list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PlayerUseItemScreen : MonoBehaviour {
	
	[HideInInspector]
	public int playerIndex;
	
	public GameObject listItemPrefab;
	public GameObject nest;
	
	
	
	/// <summary>
	/// Index-aligned with the buttons: a button's value is its position in this list, which
	/// SelectItem passes on as itemIndex.
	/// </summary>
	private List<Item> availableItems;
	private int itemIndex;
	
	private bool confirmedUseItem;
	
	private Character target;
	private GameObject window;
	
	/// <summary>
	/// Waits each frame until confirmedUseItem is set and stops if this object goes inactive first.
	/// Non-targetable items apply to the player at playerIndex.
	/// </summary>
	public IEnumerator UseItem() {
		confirmedUseItem = false;
		while(!confirmedUseItem) {
			if(!gameObject.active) {
				yield break;
			}
			yield return 1;
		}
		
		Item selectedItem = availableItems[itemIndex];
		target = GameManager.Instance.players[playerIndex];

		if(selectedItem.itemType == ItemType.Usable && selectedItem.targetable) {
			target = null;
			
			Messenger.Listen("choosePlayer", gameObject);
	
			MasterManager.Instance.showPlayerSheet = false;
			
			Debug.Log("desativar telas");
			ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").gameObject.SetActiveRecursively(false);
			ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").gameObject.SetActiveRecursively(false);

			PlayerChooseTarget pctScreen = ScreenHelper.Instance.GetScreen("Panel-PlayerChooseTarget").GetComponent<PlayerChooseTarget>();
			if(selectedItem.resurrect) {
				pctScreen.label.text = "Choose a dead target";
			} else {
				pctScreen.label.text = "Choose a target";
			}
			pctScreen.labelDmg.text = string.Empty;
			
			Debug.Log("choose target");
			pctScreen.gameObject.SetActiveRecursively(true);
			// Keeps waiting while the target panel is open and the target is missing or the wrong
			// state: resurrect items need a dead target, others a living one.
			while(pctScreen.gameObject.active && (target == null ||
				(selectedItem.resurrect && !target.isDead) ||
				(!selectedItem.resurrect && target.isDead))) {
				yield return 1;
			}
			
			pctScreen.gameObject.SetActiveRecursively(false);
			
			MasterManager.Instance.showPlayerSheet = true;
			
			Messenger.StopListen("choosePlayer", gameObject);

			// Closing the panel without a valid target ends here with nothing used.
			if(target == null || (selectedItem.resurrect && !target.isDead) || (!selectedItem.resurrect && target.isDead)) {
				Cancel();
				yield break;
			}
		}
		
		selectedItem.UseItem(target.position);
		
		GameManager.Instance.players[playerIndex].GetComponent<PlayerCharacter>().usedItem = true;
		
		if(PlayerOptions.Instance && PlayerOptions.Instance.gameObject.active) {
			ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, SendMessageOptions.DontRequireReceiver);
		}
		
		if(!MasterManager.Instance.battleMode) {
			SaveManager.Instance.SaveCharacters();
		}
		
		itemIndex = -1;
		
		Cancel();
	}
	
	private void SelectItem(int index) {
		itemIndex = index;
		Item thisItem = availableItems[index];
		
		string txt = Language.Get("UseItem_Confirm", "Interface") + " [449944]" + thisItem.itemName + "[000000]? ";
		txt += thisItem.DynamicDescription();
		
		Helper.Question(Language.Get("UseItem_Confirm_Title", "Interface"), txt, gameObject, "ConfirmUseItem", string.Empty);
	}
	
	private void ConfirmUseItem() {
		if(PlayerOptions.Instance && PlayerOptions.Instance.gameObject.active) {
			// StartCoroutine runs UseItem up to its first yield, which resets confirmedUseItem to
			// false. The flag is set only after this call, so the coroutine sees it on its next
			// frame.
			StartCoroutine(UseItem());
		} 
		
		confirmedUseItem = true;
		window.SetActiveRecursively(false);
	}
	
	private void FixedUpdate() {
		float scrollY = Helper.TouchScroll();
		
		if(scrollY != 0) {
			nest.transform.Translate(Vector3.up * scrollY * 15);
		}
		
		// Allows scrolling only beyond 7 buttons at 60 units each. With 10 children, y is clamped
		// to [-180, 0], and with 7 or fewer it stays at 0.
		nest.transform.localPosition = new Vector3(nest.transform.localPosition.x,
			Mathf.Clamp(nest.transform.localPosition.y, -(Mathf.Max(0, nest.transform.childCount-7)) * 60f, 0),
			nest.transform.localPosition.z);
	}
	
	void OnEnable() {
		window = transform.FindChild("Window").gameObject;
		
		if(PlayerOptions.Instance && PlayerOptions.Instance.gameObject.active) {
			playerIndex = PlayerOptions.Instance.playerSelected;
		}
		
		
		// GetComponentsInChildren includes the nest itself, so it is skipped, and only the old
		// buttons are destroyed.
		foreach(Transform child in nest.GetComponentsInChildren<Transform>()) {
			if(nest.transform != child) {
				Destroy(child.gameObject);
			}
		}
		nest.transform.localPosition = new Vector3(nest.transform.localPosition.x, 0, nest.transform.localPosition.z);
		
		int buttonY = -180;
		int key = -1;
		
		availableItems = new List<Item>();
		
		foreach(Item item in GameManager.Instance.itemStash.Keys) {
			// Skips non-usable items and the item named "Grindstone". Items with a positive
			// duration are listed only in battle mode.
			if(item.itemType != ItemType.Usable || item.name == "Grindstone" || (item.duration > 0 && !MasterManager.Instance.battleMode)) {
				continue;
			}
			
			availableItems.Add(item);
			key++;
			
			GameObject listItem = (GameObject)Instantiate(listItemPrefab);
			
			// Positioned under the screen, then reparented to nest. Unity keeps the world position
			// on reparent, so each button starts at its row before scrolling.
			listItem.transform.parent = transform;
			listItem.transform.localPosition = new Vector3(0, buttonY, -1);
			listItem.transform.localScale = Vector3.one;
			
			listItem.transform.parent = nest.transform;
			
			GUIButton guiButton = listItem.GetComponent<GUIButton>();
			guiButton.value = key;
			guiButton.target = "Panel-PlayerUseItem";
			guiButton.callback = "SelectItem";
			
			UISprite icon = listItem.transform.FindChild("Icon").GetComponent<UISprite>();
			icon.spriteName = item.Image;
			icon.MakePixelPerfect();
			
			UILabel label = listItem.transform.GetComponentInChildren<UILabel>();
			label.text = item.itemName + " (x" + GameManager.Instance.itemStash[item] + ")";
			
			// Rows step 59 upward from -180: -180, -121, -62, and so on.
			buttonY += 59;
		}
	}
	
	void OnDisable() {
		Messenger.StopListen("choosePlayer", gameObject);
	}
	
	
	/// <summary>
	/// A negative index clears the target, which keeps UseItem waiting.
	/// </summary>
	public void _ChoosePlayer(MessageChoosePlayer msg) {
		if(msg.index >= 0) {
			target = GameManager.Instance.players[msg.index];
		} else {
			target = null;
		}
	}
	
	private void Cancel() {
		// Stopping coroutines first ends any UseItem still waiting, before the screen is hidden.
		StopAllCoroutines();
		
		gameObject.SetActiveRecursively(false);
	}
}
