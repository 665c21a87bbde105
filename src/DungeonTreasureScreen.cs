/*
 * Hides every reward widget and plays the victory intro when enabled. Show then reveals only the
 * widgets that have something to display, and Close resumes place music.
 */
using UnityEngine;

public class DungeonTreasureScreen : MonoBehaviour {

	public UILabel goldLabel;
	public UILabel itemName;
	public UILabel itemDescription;
	public UISprite itemSprite;
	
	void OnEnable() {
		
		goldLabel.gameObject.SetActiveRecursively(false);
		itemName.gameObject.SetActiveRecursively(false);
		itemDescription.gameObject.SetActiveRecursively(false);
		itemSprite.gameObject.SetActiveRecursively(false);
		
		MediaLibrary.Instance.PlayMusic("music_victory-intro", false);
	}
	
		
	public void Show(int gold, Item item) {
		// Zero or negative gold leaves the label hidden; a null item keeps the name, description
		// and sprite hidden.
		if (gold > 0) {
			goldLabel.gameObject.SetActiveRecursively(true);
			goldLabel.text = "& " + Helper.NumberToHuman(gold);
		}
		if (item != null) {
			itemName.gameObject.SetActiveRecursively(true);
			itemDescription.gameObject.SetActiveRecursively(true);
			itemSprite.gameObject.SetActiveRecursively(true);
			itemName.text = item.itemName;
			itemDescription.text = item.Description;
			itemSprite.spriteName = item.Image;
			itemSprite.MakePixelPerfect();
		} 
		
	}
	
	void Close() {
		gameObject.SetActiveRecursively(false);
		MediaLibrary.Instance.PlayMusicFromPlace(true);
	}
}
