/*
 * Runs a shop panel that groups goodies by type into categories and shows one category at a time
 * on a fixed row of buttons. It can preview a selected goodie in the scene, and buy or reactivate
 * it. Start builds listByCategory once, and OnEnable slides the panel in and shows category 0
 * through the ShowCategory coroutine. Selection state is kept in currentCategory, currBtnIndex,
 * the selectedSceneGoodie preview, and sameCategoryAlreadyActive, whose sprite is hidden while a
 * preview stands in for it. ShowCategory, SelectGoodie, Buy and Close each destroy the preview and
 * restore that hidden sprite before going on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShopScreen : MonoBehaviour
{
	public UILabel 
		buyBtn;
	public UISprite
		buyBtnBg;
	public GameObject
		tipBaloon;
	public UILabel
		categoryTitle,
		goodieDescription;
	public List<ShopItem> 
		btns;

	/// <summary>
	/// Maps each GoodieType's integer value to its goodies, in GameManager order. A list is created
	/// only when its first goodie is added, so every list has at least one entry, which
	/// ShowCategory's currList[0] relies on.
	/// </summary>
	Dictionary<int, List<Goodie>> listByCategory;
	/// <summary>
	/// currBtnIndex indexes both btns and the current category's list, and is -1 once ShowCategory
	/// has run with nothing selected.
	/// </summary>
	int 
		currentCategory,
		currBtnIndex;
	Vector3
		initialPosition;
	float
		timerTipBaloon;
	GameObject 
		selectedSceneGoodie,
	    sameCategoryAlreadyActive;

	void Awake()
	{
		// Close leaves the panel at (0,-5,0), so OnEnable restores this position before animating,
		// keeping initialPosition as the tween's end point.
		initialPosition = transform.position;
	}

	void Start() 
	{
		listByCategory = new Dictionary<int, List<Goodie>>();
		foreach(Goodie g in GameManager.Instance.goodies)
		{
			if(!listByCategory.ContainsKey((int)g.goodieType))
				listByCategory[(int)g.goodieType] = new List<Goodie>();
			listByCategory[(int)g.goodieType].Add(g);
		}
	}

	void OnEnable()
	{
		transform.position = initialPosition;
		// MoveFrom puts the panel at (0,-5,0) and animates it back to initialPosition over one
		// second, the reverse of Close's slide.
		iTween.MoveFrom(this.gameObject, new Vector3(0, -5f, 0f), 1f);

		if(GameManager.Instance.menuScreen)
			ScreenHelper.Instance.GetScreen("Panel-Menu").SendMessage("Close");

		// Key 0 must exist in listByCategory, or the dictionary lookup in ShowCategory throws.
		StartCoroutine(ShowCategory(0));
		HideBaloon();
	}
	
	IEnumerator ShowCategory(int index)
	{
		yield return new WaitForSeconds(0.05f);
		
		// Returns the previously selected button to its plain look before the buttons are
		// refilled.
		if(currBtnIndex != -1)
		{
			btns[currBtnIndex].btnColor.enabled = true;
			btns[currBtnIndex].background.color = Color.white;
		}
		if(selectedSceneGoodie != null)
		{
			Destroy(selectedSceneGoodie);
			selectedSceneGoodie = null;
		}

		// Shows again the scene sprite that SelectGoodie hid for an excludable preview.
		if(sameCategoryAlreadyActive != null && sameCategoryAlreadyActive.GetComponentInChildren<UISprite>())
		{
			sameCategoryAlreadyActive.GetComponentInChildren<UISprite>().enabled = true;
		}

		currBtnIndex = -1;
		currentCategory = index;
		List<Goodie> currList = listByCategory[currentCategory];

		// Buttons past the category's size are hidden; for example, with 6 buttons and 4 goodies,
		// buttons 0-3 are filled and 4-5 deactivated.
		for(int i = 0; i < btns.Count; i++)
		{
			if(currList.Count > i)
			{
				btns[i].gameObject.SetActiveRecursively(true);
				
				Goodie g = currList[i];
				btns[i].sprite.spriteName = g.Image;
				btns[i].sprite.MakePixelPerfect();
				
				btns[i].sprite.transform.localPosition = g.buttonShopOffset + Vector3.back;

				// && binds tighter than ||, so the green owned look goes to active goodies and to
				// bought ones with a negative Duration; a bought goodie with Duration -1 stays
				// green even while inactive.
				if(g.isActive || g.bought && g.Duration < 0)
				{
					btns[i].btnColor.enabled = false;
					btns[i].background.color = new Color(0.6f, 1f, 0.5f);

					// The hourglass is shown only for timed goodies, those with Duration above 0.
					if(g.Duration > 0)
						btns[i].hourglassPanel.SetActiveRecursively(true); 
					else
						btns[i].hourglassPanel.SetActiveRecursively(false);
				} 
				else 
				{
					btns[i].background.color = Color.white;
					btns[i].btnColor.enabled = true;

					btns[i].hourglassPanel.SetActiveRecursively(false);
				}
			} 
			else 
			{
				btns[i].gameObject.SetActiveRecursively(false);
			}
		}

		categoryTitle.text = Goodie.GoodieTypeTitle(currList[0].goodieType);
		// Switching category starts the balloon fade at once instead of leaving the old
		// description up.
		if(tipBaloon.active)
			StartHidingBaloon();

		// The buy button stays greyed until SelectGoodie picks a goodie.
		buyBtn.text = Language.Get("Shop_Buy", "Interface");
		buyBtn.color = Color.white * 0.3f;
		buyBtnBg.color = Color.white * 0.9f;
	}

	void NextCategory()
	{
		// Mathf.Repeat wraps into [0,20), so 19 steps to 0, and the loop skips values with no
		// category. At least one key in 0..19 must exist for the loop to stop.
		currentCategory = Mathf.RoundToInt(Mathf.Repeat(currentCategory + 1, 20f));

		while(!listByCategory.ContainsKey(currentCategory))
			currentCategory = Mathf.RoundToInt(Mathf.Repeat(currentCategory + 1, 20f));
		
		StartCoroutine(ShowCategory(currentCategory));
	}
	
	void PreviousCategory()
	{
		// Repeat(-1, 20) gives 19, so stepping back from category 0 wraps to the highest present
		// key below 20.
		currentCategory = Mathf.RoundToInt(Mathf.Repeat(currentCategory - 1, 20f));
		
		while(!listByCategory.ContainsKey(currentCategory))
			currentCategory = Mathf.RoundToInt(Mathf.Repeat(currentCategory - 1, 20f));
		
		StartCoroutine(ShowCategory(currentCategory));
	}

	void SelectGoodie(int index)
	{
		// The old selection is unhighlighted only when it is not shown as owned, that is when it
		// is neither active nor bought with a negative Duration, so green buttons keep their
		// color.
		if(currBtnIndex != -1 && !listByCategory[currentCategory][currBtnIndex].isActive)
		{
			if(!listByCategory[currentCategory][currBtnIndex].bought || listByCategory[currentCategory][currBtnIndex].Duration >= 0)
			{
				btns[currBtnIndex].btnColor.enabled = true;
				btns[currBtnIndex].background.color = Color.white;
			}
		}
		if(selectedSceneGoodie != null)
		{
			Destroy(selectedSceneGoodie);
			selectedSceneGoodie = null;
		}
		if(sameCategoryAlreadyActive != null && sameCategoryAlreadyActive.GetComponentInChildren<UISprite>())
		{
			sameCategoryAlreadyActive.GetComponentInChildren<UISprite>().enabled = true;
		}
		
		currBtnIndex = index;
		Goodie g = listByCategory[currentCategory][currBtnIndex];
		
		// Bracketed hex codes set the label's text color for the name and the description.
		goodieDescription.text = "[000000]" + g.itemName + "[444444]: " + g.Description;
		if(g.Duration > 0)
		{
			if(g.isActive)
				goodieDescription.text += " " + (g.whenDeactivate - System.DateTime.Now).TotalMinutes.ToString("0") + " " + Language.Get("Shop_MinutesLeft", "Interface");
			else
				goodieDescription.text += " " + Language.Get("Shop_Duration", "Interface").Replace("[X]", g.Duration.ToString());
		} else {
			// Duration of 0 or below is described as permanent.
			goodieDescription.text += " " + Language.Get("Shop_Permanent", "Interface");
		}
		tipBaloon.SetActiveRecursively(true);
		iTween.PunchScale(tipBaloon, tipBaloon.transform.localScale * 0.15f, 0.6f);
		// Resetting the timer gives the balloon its full four seconds, and the colors are made
		// opaque again because Update's fade may have left them transparent.
		timerTipBaloon = 0;
		foreach(UISprite sprt in tipBaloon.GetComponentsInChildren<UISprite>())
			sprt.color = Color.white;

		// A goodie that is neither active nor owned gets a yellow highlight to mark it as
		// selected.
		if(!g.isActive)
		{
			if(!g.bought || g.Duration >= 0)
			{
				btns[currBtnIndex].btnColor.enabled = false;
				btns[currBtnIndex].background.color = new Color(0.9f, 0.8f, 0.3f);
			}
		}

		if(!g.isActive)
		{
			if(g.bought && g.Duration < 0)
			{
				buyBtn.text = Language.Get("Shop_Reactivate", "Interface");
				buyBtn.color = Color.black;
				buyBtnBg.color = new Color(0.6f, 1f, 0.5f);
			}
			else
			{
				buyBtn.text = Language.Get("Shop_BuyFor", "Interface") + " [F0D209]&[000000]" + Helper.NumberToHuman(g.Price);
				buyBtn.color = Color.black;
				buyBtnBg.color = new Color(0.6f, 1f, 0.5f);
			}

			// The preview is parented to the scene panel at the goodie's position, shifted -0.3 on
			// z.
			GameObject sceneScreen = ScreenHelper.Instance.GetScreen("Panel-Scene");
			selectedSceneGoodie = (GameObject) Instantiate(MediaLibrary.Instance.sceneGoodieShine, sceneScreen.transform.position, Quaternion.identity);
			selectedSceneGoodie.transform.parent = sceneScreen.transform;
			selectedSceneGoodie.transform.localScale = Vector3.one;
			selectedSceneGoodie.transform.localPosition = g.position + Vector3.back * 0.3f;
			selectedSceneGoodie.transform.FindChild("Panel-Sprite/Sprite").GetComponent<UISprite>().spriteName = g.Image;
			selectedSceneGoodie.transform.FindChild("Panel-Sprite/Sprite").GetComponent<UISprite>().MakePixelPerfect();
			selectedSceneGoodie.transform.FindChild("Panel-Shine/Shine").GetComponent<UISprite>().MakePixelPerfect();

			// For excludable types, the active scene object whose name equals the type name has
			// its sprite hidden so that only the preview shows.
			if(Goodie.isTypeExcludable(g.goodieType))
			{
				sameCategoryAlreadyActive = GameManager.Instance.sceneGoodies.Find(obj => obj.name == g.goodieType.ToString() && obj.active);
				if(sameCategoryAlreadyActive != null)
					sameCategoryAlreadyActive.GetComponentInChildren<UISprite>().enabled = false;
			}
			else
			{
				sameCategoryAlreadyActive = null;
			}
		} else {
			// An active goodie gets no preview, and the button shows it as active in grey.
			buyBtn.text = Language.Get("Shop_Active", "Interface");
			buyBtn.color = Color.white * 0.3f;
			buyBtnBg.color = Color.white * 0.9f;
		}
	}

	void Update() 
	{
		// Between 4 and 4.5 seconds alpha is Lerp(1,0,(t-4)/0.5), so at t=4.25 it is 0.5; after
		// that the balloon is hidden. StartHidingBaloon sets t to 4 so the fade begins right away.
		if(tipBaloon.active)
		{
			timerTipBaloon += Time.deltaTime;
			if(timerTipBaloon > 4f && timerTipBaloon <= 4.5f)
				foreach(UISprite sprt in tipBaloon.GetComponentsInChildren<UISprite>()) {
					sprt.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, (timerTipBaloon - 4)/0.5f));
				}
			else if(timerTipBaloon > 4.5f && tipBaloon.active)
				HideBaloon();
		}
		// Clears the hourglass on buttons whose timed goodie stopped being active while the shop
		// is open.
		for(int i = 0; i < btns.Count; i++) {
			if(listByCategory[currentCategory].Count > i && !listByCategory[currentCategory][i].isActive && btns[i].hourglassPanel.active)	
				btns[i].hourglassPanel.SetActiveRecursively(false);
		}
	}

	void StartHidingBaloon()
	{
		timerTipBaloon = 4f;
	}

	void HideBaloon()
	{
		tipBaloon.SetActiveRecursively(false);
	}

	void Buy()
	{
		if(currBtnIndex != -1 && !listByCategory[currentCategory][currBtnIndex].isActive)
		{
			Goodie g = listByCategory[currentCategory][currBtnIndex];

			// Because || short-circuits, a bought goodie with Duration of 0 or below is
			// reactivated for free, and SpendGold runs only when that fails.
			if((listByCategory[currentCategory][currBtnIndex].bought && listByCategory[currentCategory][currBtnIndex].Duration <= 0) || GameManager.Instance.SpendGold(g.Price))
			{
				// Only one goodie of an excludable type may be active, so every active goodie in
				// this category is switched off first.
				if(Goodie.isTypeExcludable(g.goodieType))
				{
					foreach(Goodie gd in listByCategory[currentCategory])
					{
						if(gd.isActive)
							gd.isActive = false;
					}
				}
				if(selectedSceneGoodie != null)
				{
					Destroy(selectedSceneGoodie);
					selectedSceneGoodie = null;
				}

				// This check runs before bought is set below, so these achievements are reported
				// only on the first purchase.
				if(g.goodieType == GoodieType.DungeonMaster && !g.bought)
				{
					Achievement.report("knightspp.achievement.master1");
					Achievement.report("knightspp.achievement.master5");
				}

				// Checked before g.bought is set, and g is excluded, so this fires when g is the
				// last goodie not yet bought.
				if(!GameManager.Instance.goodies.Exists(obj => !obj.bought && obj != g))
					Achievement.report("knightspp.achievement.allgoodies");

				// g.name must match a ChatCategory member, or Enum.Parse throws.
				if(g.goodieType == GoodieType.DungeonMaster)
					ChatManager.Instance.RandomChat((ChatCategory) Enum.Parse(typeof(ChatCategory), g.name), 1f);

				g.Activate();
				g.bought = true;
				
				btns[currBtnIndex].btnColor.enabled = false;
				btns[currBtnIndex].background.color = new Color(0.6f, 1f, 0.5f);

				MasterManager.Instance.AnimateMasterSprite(false);

				if(sameCategoryAlreadyActive != null)
					sameCategoryAlreadyActive.GetComponentInChildren<UISprite>().enabled = true;
				// The category is redrawn so that goodies switched off above lose their green
				// look.
				StartCoroutine(ShowCategory(currentCategory));

				
				GameManager.Instance.SendMessage("UpdateGoodiesOnScreen");
				GameManager.Instance.SendMessage("ShowHideRoomGoodies");

				MetricsManager.Instance.SendData("RoomItemBought", g.itemName);
				MetricsManager.Instance.SendData("GoldSpentWithRoom", g.Price.ToString());

				SaveManager.Instance.SaveGoodies();
			} else {
				Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("Shop_OutOfGold", "Interface"));
			}
		}
	}

	void Close()
	{
		HideBaloon();
		if(selectedSceneGoodie != null)
		{
			Destroy(selectedSceneGoodie);
			selectedSceneGoodie = null;
		}
		if(sameCategoryAlreadyActive != null && sameCategoryAlreadyActive.GetComponentInChildren<UISprite>())
		{
			sameCategoryAlreadyActive.GetComponentInChildren<UISprite>().enabled = true;
		}
		// Slides out over one second, and Disable is invoked after the same second so the panel is
		// deactivated only when the tween ends.
		iTween.MoveTo(this.gameObject, iTween.Hash("position", new Vector3(0f, -5f, 0f), "time", 1f, "easetype", iTween.EaseType.easeInExpo));
		if(GameManager.Instance.exitFromShop)
			SaveManager.Instance.ContinueSavedGame();
		else
			ScreenHelper.Instance.GetScreen("Panel-Menu").SetActiveRecursively(true);
		Invoke("Disable", 1f);
	}

	void Disable()
	{
		gameObject.SetActiveRecursively(false);
	}
}
