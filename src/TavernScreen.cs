/*
 * Runs a tavern panel in which characters off the table, kept in tavernPlayers, are shown as a
 * strip of slots, while seated characters sit in GameManager.players keyed by chair 0-4. OnEnable
 * records each chair's class name. PopulateTavern rebuilds the slots and calls ShowCurrent, which
 * scrolls the strip to slot curr. AddToGroup and RemoveFromGroup move characters between the two
 * collections and number tavern characters from 5. Close compares the table with what was recorded
 * to pick a chat line, then saves, and it needs at least two seated characters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TavernScreen : MonoBehaviour
{
	public int
		curr;
	public GameObject
		selectedWindow;
	public UILabel
		playerDescription;
	public GameObject
		slotPrefab;
	public Transform
		slotNest;
	public List<GameObject>
		removeBtns;
	public GameObject
		tipGo;

	/// <summary>
	/// Holds the class name for chairs 0-4 at opening, with an empty string for an empty chair.
	/// </summary>
	List<string> initialStateOfGroup;

	void OnEnable()
	{
		MediaLibrary.Instance.PlayMusic("music_tavern");

		tipGo.SetActiveRecursively(false);

		// Selection starts in the middle; for example, 5 tavern characters give curr 2.
		curr = GameManager.Instance.tavernPlayers.Count/2;

		initialStateOfGroup = new List<string>();
		for(int i = 0; i < 5; i++)
		{
			if(GameManager.Instance.players.ContainsKey(i))
				initialStateOfGroup.Add(GameManager.Instance.players[i].characterClass.name);
			else
				initialStateOfGroup.Add(string.Empty);
		}

		PopulateTavern(false);
	}

	void PopulateTavern(bool newPlayerOnTavern)
	{
		// removeBtns is indexed by chair and needs at least 5 entries.
		for(int i = 0; i < 5; i++)
			removeBtns[i].SetActiveRecursively(GameManager.Instance.players.ContainsKey(i));

		if(GameManager.Instance.tavernPlayers.Count == 0)
			StartCoroutine(AnimateTip());
		else
			tipGo.SetActiveRecursively(false);

		// GetComponentsInChildren includes slotNest itself, so it is skipped to keep the
		// container.
		foreach(Transform t in slotNest.GetComponentsInChildren<Transform>())
		{
			if(t != slotNest.transform)
				Destroy(t.gameObject);
		}

		int slotIndex = 0;
		foreach(Character ch in GameManager.Instance.tavernPlayers)
		{
			GameObject go = (GameObject) Instantiate(slotPrefab);
			go.transform.parent = slotNest;
			go.transform.localScale = Vector3.one;
			// Slots are spaced 85 units apart, the same step ShowCurrent scrolls by.
			go.transform.localPosition = new Vector3(slotIndex * 85f, 0f, 0f);

			UISprite charSprt = go.transform.FindChild("charSprite").GetComponent<UISprite>();
			UISprite classSprt = go.transform.FindChild("classSprite").GetComponent<UISprite>();

			charSprt.spriteName = ch.spriteName;
			charSprt.MakePixelPerfect();
			charSprt.transform.localScale = charSprt.transform.localScale * 3f;

			classSprt.spriteName = ch.characterClass.poseSprite + "_front";
			// The class sprite is placed at the character sprite's world position plus hatOffset,
			// then scaled three times like the character.
			classSprt.transform.position = charSprt.transform.position + ch.hatOffset;
			classSprt.MakePixelPerfect();
			classSprt.transform.localScale = classSprt.transform.localScale * 3f;

			GUIButton btn = go.GetComponent<GUIButton>();
			btn.value = slotIndex;

			slotIndex++;
		}

		ShowCurrent(newPlayerOnTavern);
	}

	IEnumerator AnimateTip()
	{
		tipGo.transform.localScale = Vector3.one;
		yield return new WaitForSeconds(0.3f);

		tipGo.SetActiveRecursively(true);
		iTween.PunchScale(tipGo, new Vector3(0.2f, 0.2f, 0f), 0.4f);

		yield return new WaitForSeconds(3f);

		iTween.ScaleBy(tipGo, new Vector3(0.9f, 0.9f, 0f), 0.15f);
		yield return new WaitForSeconds(0.15f);

		tipGo.SetActiveRecursively(false);
	}

	void ShowCurrent(bool newPlayerOnTavern)
	{
		// With an empty list, curr is 0, which is not below Count, so the window is hidden.
		if(curr < GameManager.Instance.tavernPlayers.Count)
		{
			if(newPlayerOnTavern)
				Invoke("AnimateSelectedWindow", 0.15f);
			else
				selectedWindow.SetActiveRecursively(true);

			Character ch = GameManager.Instance.tavernPlayers[curr];
			playerDescription.text = ch.charName + ", " + ch.characterClass.className + ", Lvl " + ch.level;
		} else
			selectedWindow.SetActiveRecursively(false);

		// Slot curr is moved to the nest's origin; for example, curr 2 moves x to -170.
		iTween.MoveTo(slotNest.gameObject, iTween.Hash("isLocal", true, "x", curr * -85f, "time", 0.5f));
	}

	void AnimateSelectedWindow()
	{
		selectedWindow.SetActiveRecursively(true);
		iTween.PunchScale(selectedWindow, new Vector3(0.3f, 0.3f, 0f), 0.4f);
	}

	void SelectSlot(int i)
	{
		curr = i;
		ShowCurrent(false);
	}

	void AddToGroup()
	{
		// At most five characters can sit at the table.
		if(GameManager.Instance.players.Count >= 5)
		{
			Helper.Alert(Language.Get("Tavern_Max_Title", "Interface"), Language.Get("Tavern_Max", "Interface"));
			return;
		}

		int pos = Helper.GetFirstEmptyChair();

		Character ch = GameManager.Instance.tavernPlayers[curr];
		ch.position = pos;
		ch.transform.parent = GameManager.Instance.chairs[pos].transform.parent;

		ch.transform.localPosition = GameManager.Instance.chairs[pos].transform.localPosition + Vector3.forward * 0.1f + Vector3.down * 20f;
		GameManager.Instance.players.Add(pos, ch);
		GameManager.Instance.tavernPlayers.RemoveAt(curr);
		// Clamps curr into range; for example, removing index 2 of 3 leaves curr 1, and an empty
		// list gives 0.
		curr = Mathf.Max(Mathf.Min(curr, GameManager.Instance.tavernPlayers.Count-1), 0);

		RearrangePlayersPosition();

		PopulateTavern(false);
	}

	void RemoveFromGroup(int index)
	{
		Character ch = GameManager.Instance.players[index];
		ch.transform.Translate(1000f, 0f, 0f);
		// The returning character is inserted at curr, so it becomes the selected slot, and
		// PopulateTavern(true) animates the window.
		GameManager.Instance.tavernPlayers.Insert(curr, ch);

		GameManager.Instance.players.Remove(index);

		RearrangePlayersPosition();

		PopulateTavern(true);
	}

	void RearrangePlayersPosition()
	{
		// Tavern characters are numbered from 5 upward, after chairs 0-4; OpenSheet's curr + 5
		// depends on this order.
		int position = 5;
		foreach(Character ch in GameManager.Instance.tavernPlayers)
		{
			ch.position = position;
			position++;
		}
	}

	void DeletePlayer()
	{
		// Deleting is refused unless more than two characters exist in all.
		if(GameManager.Instance.allPlayers.Count > 2)
		{
			Helper.Question(Language.Get("Tavern_ConfirmDelete_Title", "Interface"), Language.Get("Tavern_ConfirmDelete", "Interface") + " [339933]" + GameManager.Instance.tavernPlayers[curr].charName + ", " + GameManager.Instance.tavernPlayers[curr].characterClass.className + " [000000]?", gameObject, "ConfirmDeletePlayer", string.Empty);
		}
		else
		{
			Helper.Alert(Language.Get("Tavern_Min_Title", "Interface"), Language.Get("Tavern_Min", "Interface"));
		}
	}

	void ConfirmDeletePlayer()
	{
		Destroy(GameManager.Instance.tavernPlayers[curr].gameObject);
		GameManager.Instance.tavernPlayers.RemoveAt(curr);
		curr = Mathf.Max(Mathf.Min(curr, GameManager.Instance.tavernPlayers.Count-1), 0);
		SaveManager.Instance.SaveCharacters();
		PopulateTavern(false);

		ChatManager.Instance.RandomChat(ChatCategory.DeletePlayer, 1f);
	}

	void ResetSkills()
	{
		Helper.Question(Language.Get("ResetPlayer_ConfirmReseting_Title", "Interface"), Language.Get("ResetPlayer_ConfirmReseting", "Interface") + " [339933]" + GameManager.Instance.tavernPlayers[curr].charName + ", " + GameManager.Instance.tavernPlayers[curr].characterClass.className + "[000000] - [F0D209]&50 ?", gameObject, "ConfirmResetSkills", "Cancel");
	}

	void ConfirmResetSkills()
	{
		// Costs 50 gold, the amount shown in the confirmation prompt.
		if(!GameManager.Instance.SpendGold(50))
		{
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("ResetPlayer_NotEnoughGold", "Interface"));
			return;
		}
		
		Character ch = GameManager.Instance.tavernPlayers[curr];
		int skillPoints = 0;
		// Every skill level is refunded as points; for example, levels 2, 3 and 0 return 5.
		foreach(Skill sk in ch.skills)
		{
			skillPoints += sk.level;
			sk.level = 0;
		}
		
		ch.skillPoints += skillPoints;

		SaveManager.Instance.SaveCharacters();
	}

	void OpenSheet()
	{
		PlayerOptions playerOptions = ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").GetComponent<PlayerOptions>();
		playerOptions.playerSelected = (curr + 5);
		playerOptions.gameObject.SetActiveRecursively(true);
	}

	void Close() 
	{
		if(GameManager.Instance.players.Count >= 2)
		{
			bool changedTable = false;
			for(int i = 0; i < 5; i++)
			{
				// The table counts as changed if any chair was emptied, filled, or now holds a
				// different class name than when the panel opened.
				if((!GameManager.Instance.players.ContainsKey(i) && initialStateOfGroup[i] != string.Empty) ||
				   (GameManager.Instance.players.ContainsKey(i) && initialStateOfGroup[i] != GameManager.Instance.players[i].characterClass.name))
				{
					changedTable = true;
					break;
				}
			}

			if(changedTable)
			{
				// If a seated class name was not in the snapshot at all, the roster changed;
				// otherwise only seats were swapped. Because class names are compared, exchanging
				// two characters of the same class counts as no change.
				if(new List<Character>(GameManager.Instance.players.Values).Exists(obj => !initialStateOfGroup.Contains(obj.characterClass.name)))
					ChatManager.Instance.RandomChat(ChatCategory.TablePlayersModified, 1f);
				else
					ChatManager.Instance.RandomChat(ChatCategory.TableChangedPosition, 1f);
			}

			MediaLibrary.Instance.PlayMusicFromPlace();
			SaveManager.Instance.SaveCharacters();
			gameObject.SetActiveRecursively(false);
		}
		else
		{
			Helper.Alert(Language.Get("Tavern_Min_Title", "Interface"), Language.Get("Tavern_Min", "Interface"));
		}
	}
}
