/*
 * Offers the party a rest: OnEnable picks an inn if the current place has one, else a camp, and
 * sets the texts and price. Rest refuses when no living player lacks HP or MP, charges for an inn,
 * restores every player by a goodie-boosted share, saves and closes.
 */
using UnityEngine;

public class RestScreen : MonoBehaviour {

	public UILabel title;
	public UILabel description;
	
	private bool isInn;
	private int price;
	
	// An inn where the place has one, a camp elsewhere
	void OnEnable() {
		Place place = GameLibrary.Instance.GetCurrentPlace();
		isInn = place.elements.haveInn;
		transform.FindChild("Button-Tavern").gameObject.SetActive(isInn);
		// Price is max(1, level) per player: level 0 with 3 players costs 3, level 5 with 4
		// players costs 20.
		price = isInn ? Mathf.Max(1, place.Level) * GameManager.Instance.players.Count : 0;
		title.text = Language.Get(isInn ? "Rest_Inn_Title" : "Rest_Camp_Title", "Interface");
		description.text = Language.Get(isInn ? "Rest_Inn" : "Rest_Camp", "Interface") + (isInn ? " [F0D209]&[000000]" + Helper.NumberToHuman(price) : string.Empty);
	}
	
	void Rest() {
		bool tooRested = true;
		foreach (Character c in GameManager.Instance.players.Values) {
			if (!c.isDead && (c.hpTarget < c.maxHP || c.mpTarget < c.maxMP)) {
				tooRested = false;
			}
		}
		if (tooRested) {
			ChatManager.Instance.RandomChat(ChatCategory.TooRested, 1f);
			Close();
			return;
		}
		if (isInn && !GameManager.Instance.SpendGold(price)) {
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("Rest_OutOfGold", "Interface"));
			return;
		}
		
		// The inn restores everything, a camp half, goodies rest better
		float amount = isInn ? 1f : 0.5f;
		foreach (Goodie g in GameManager.Instance.goodies) {
			if (g.isActive) {
				amount *= 1f + g.IncreaseRest;
			}
		}
		foreach (Character c in GameManager.Instance.players.Values) {
			// A camp with one +50% goodie gives 0.5 × 1.5 = 0.75; an inn's 1 can only grow and is
			// capped back to 1.
			c.Rest(Mathf.Min(amount, 1f));
		}
		SaveManager.Instance.SaveCharacters();
		Close();
	}
	
	void Close() {
		gameObject.SetActiveRecursively(false);
	}
}
