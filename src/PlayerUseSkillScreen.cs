/*
 * Lists the selected player's active skills that have a level of at least 1 as buttons. Picking
 * one stores it as that character's selectedSkill and closes the screen. OnEnable rebuilds the
 * list each time, and skills the player can't afford with current MP are shown dimmed with no
 * button.
 */
using UnityEngine;


public class PlayerUseSkillScreen : MonoBehaviour {
	
	[HideInInspector]
	public int playerIndex;
	
	public GameObject listItemPrefab;
	public GameObject nest;
	
	
	
	private void SelectSkill(int index) {
		GameManager.Instance.players[playerIndex].GetComponent<PlayerCharacter>().selectedSkill = 
			GameManager.Instance.players[playerIndex].skills[index];
		
		gameObject.SetActiveRecursively(false);
	}
	
	void OnEnable() {
		foreach(Transform child in nest.GetComponentsInChildren<Transform>()) {
			if(nest.transform != child) {
				Destroy(child.gameObject);
			}
		}

		int buttonY = -185;
		int key = -1;
		
		foreach(Skill skill in GameManager.Instance.players[playerIndex].skills) {
			// The key is incremented before the skip, so it stays the index into skills that
			// SelectSkill reads, even when passive or unlearned skills are hidden.
			key++;
			
			if(skill.skillType == SkillType.Passive || skill.Level <= 0) continue;
			
			GameObject listItem = (GameObject)Instantiate(listItemPrefab);
			
			listItem.transform.parent = transform;
			listItem.transform.localPosition = new Vector3(0, buttonY, -1);
			listItem.transform.localScale = Vector3.one;
			
			GUIButton guiButton = listItem.GetComponent<GUIButton>();
			guiButton.value = key;
			
			listItem.transform.parent = nest.transform;
			
			UISprite icon = listItem.transform.FindChild("Icon").GetComponent<UISprite>();
			icon.spriteName = skill.image;
			icon.GetComponent<UISpriteAnimation>().namePrefix = skill.image;
			icon.MakePixelPerfect();
			
			UILabel label = listItem.transform.GetComponentInChildren<UILabel>();
			label.text = skill.SkillName + " - MP: " + skill.ManaCost;
			// Destroying the GUIButton leaves the row visible at half brightness but not
			// clickable.
			if(GameManager.Instance.players[playerIndex].mp < skill.ManaCost) {
				Destroy(listItem.GetComponent<GUIButton>());
                label.color = Color.white * 0.5f;
			}
			
			// Rows step 67 upward from -185.
			buttonY += 67;
		}
	}
	
	private void Cancel() {
		gameObject.SetActiveRecursively(false);
	}
}
