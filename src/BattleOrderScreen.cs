/*
 * Rebuilds a row of icons on each enable, one per living character in initiativeRoll order; Update
 * then dims every icon whose character is not acting. order and icons are parallel lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleOrderScreen : MonoBehaviour {

	public GameObject iconPrefab;
	public Transform nest;
	
	private List<Character> order = new List<Character>();
	private List<UISprite> icons = new List<UISprite>();
	
	void OnEnable() {
		UpdateOrder();
	}
	
	// The living characters in initiative order, the one acting highlighted
	void UpdateOrder() {
		// GetComponentsInChildren also returns nest itself, so nest is skipped.
		foreach (Transform t in nest.GetComponentsInChildren<Transform>()) {
			if (t != nest) {
				Destroy(t.gameObject);
			}
		}
		order.Clear();
		icons.Clear();
		if (!MasterManager.Instance.battleMode) {
			return;
		}
		foreach (Character c in BattleManager.Instance.initiativeRoll) {
			if (c == null || c.isDead) {
				continue;
			}
			GameObject icon = (GameObject)Instantiate(iconPrefab);
			icon.transform.parent = nest;
			// Icons step 50 per shown icon, so a dead second of three puts the third at x 50.
			icon.transform.localPosition = new Vector3(order.Count * 50, 0, -1);
			icon.transform.localScale = Vector3.one;
			UISprite sprite = icon.GetComponent<UISprite>();
			UISprite charSprite = c.GetComponentInChildren<UISprite>();
			sprite.atlas = charSprite.atlas;
			sprite.spriteName = charSprite.spriteName;
			sprite.MakePixelPerfect();
			icon.GetComponentInChildren<UILabel>().text = c.charName;
			order.Add(c);
			icons.Add(sprite);
		}
	}
	
	void Update() {
		for (int i = 0; i < order.Count; i++) {
			if (order[i] != null) {
				// Multiplying a Color by 0.6 scales alpha too, giving (0.6, 0.6, 0.6, 0.6).
				icons[i].color = order[i].myTurn ? Color.white : Color.white * 0.6f;
			}
		}
	}
}
