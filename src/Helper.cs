using UnityEngine;
using System.Collections;
using System.Globalization;

/// <summary>
/// Small tools used all over the game: popups (alert, question), floating labels, dice rolls,
/// the party's aggro share and luck, experience curve, seats at the table and in the battle line.
/// </summary>
public static class Helper
{
	// Localized text: "Key".Get("Sheet")
	public static string Get(this string key, string sheet)
	{
		return Language.Get(key, sheet);
	}

	#region Popups

	public static void Alert(string title, string text)
	{
		OpenAlert(MediaLibrary.Instance.panelAlert, title, text);
	}

	// An alert whose button opens Panel-GetGold (MasterManager.GetMoreGold)
	public static void AlertGetMoreGold(string title, string text)
	{
		AlertWindow alert = OpenAlert(MediaLibrary.Instance.panelAlertGetMoreGold, title, text);
		alert.target = MasterManager.Instance.gameObject;
		alert.yesMethod = "GetMoreGold";
	}

	// Sends yesMethod (or noMethod, when given) to target once the user answers
	public static void Question(string title, string text, GameObject target, string yesMethod, string noMethod = "")
	{
		AlertWindow question = OpenAlert(MediaLibrary.Instance.panelQuestion, title, text);
		question.target = target;
		question.yesMethod = yesMethod;
		question.noMethod = noMethod;
	}

	static AlertWindow OpenAlert(GameObject prefab, string title, string text)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = ScreenHelper.Instance.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		AlertWindow alert = go.GetComponent<AlertWindow>();
		alert.titleLabel.text = title;
		alert.textLabel.text = text;
		return alert;
	}

	#endregion

	#region Floating labels

	// A text that floats up from position and goes away after a second
	public static void LabelEffect(string text, Vector3 position, float scale)
	{
		CreateLabelEffect(text, position, scale, Vector3.up * 0.5f);
	}

	// Floats from position to position + offset, in that color
	public static void LabelEffect(string text, Vector3 position, float scale, Vector3 offset, Color color)
	{
		CreateLabelEffect(text, position, scale, offset).color = color;
	}

	static UILabel CreateLabelEffect(string text, Vector3 position, float scale, Vector3 offset)
	{
		GameObject prefab = MediaLibrary.Instance.GetEffectByName("LabelEffect");
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = ScreenHelper.Instance.transform;
		go.transform.position = position;
		go.transform.localScale = prefab.transform.localScale * scale;
		UILabel label = go.GetComponentInChildren<UILabel>();
		label.text = text;
		iTween.MoveTo(go, iTween.Hash("position", position + offset, "time", 1f));
		Object.Destroy(go, 1f);
		return label;
	}

	#endregion

	#region Dice

	// Shows the roll on Panel-RollDice and waits until the panel closes itself
	public static IEnumerator RollDice(int roll, int success, int bonus)
	{
		GameObject screen = ScreenHelper.Instance.GetScreen("Panel-RollDice");
		screen.SetActiveRecursively(true);
		screen.GetComponent<RollDiceScreen>().SetNumber(roll, success, bonus);
		while (screen.active)
		{
			yield return null;
		}
	}

	// The party's luck, added to every roll
	public static int SPBonus()
	{
		int bonus = GameManager.Instance.extraLucky;
		foreach (Character player in GameManager.Instance.players.Values)
		{
			if (!player.isDead)
			{
				bonus += player.luck;
			}
		}
		return bonus;
	}

	#endregion

	#region Party

	// Share of the living party's total aggro; addToTotal counts the aggro in (someone not yet at the table, a skill)
	public static float Exposure(int aggro, bool addToTotal)
	{
		int total = addToTotal ? aggro : 0;
		foreach (Character player in GameManager.Instance.players.Values)
		{
			if (!player.isDead)
			{
				total += player.aggro;
			}
		}
		return total > 0 ? (float)aggro / total : 1f;
	}

	public static int ExpToNextLevel(int level)
	{
		return 50 * level * level + 50;
	}

	// Next occupied chair (0-4) after index, wrapping around; -1 gives the first one
	public static int GetNextPlayer(int index, bool forward = true)
	{
		for (int i = 1; i <= 5; i++)
		{
			int chair = Mathf.RoundToInt(Mathf.Repeat(index + (forward ? i : -i), 5));
			if (GameManager.Instance.players.ContainsKey(chair))
			{
				return chair;
			}
		}
		return index;
	}

	public static int GetFirstEmptyChair()
	{
		for (int i = 0; i < 5; i++)
		{
			if (!GameManager.Instance.players.ContainsKey(i))
			{
				return i;
			}
		}
		return -1;
	}

	#endregion

	#region Monsters

	// The next occupied monster slot to the left (lower) or right of position; outside 0-6 when there is none
	public static int NextMonsterNeighbour(int position, bool left)
	{
		do
		{
			position += left ? -1 : 1;
		}
		while (position >= 0 && position < GameManager.Instance.monsterSlots.Count && !GameManager.Instance.monsters.ContainsKey(position));
		return position;
	}

	public static int AvailableMonsterSlot()
	{
		for (int i = 0; i < GameManager.Instance.monsterSlots.Count; i++)
		{
			if (!GameManager.Instance.monsters.ContainsKey(i))
			{
				return i;
			}
		}
		return -1;
	}

	#endregion

	#region Input and text

	// Vertical scroll of a dragging touch this frame, in screen heights; 0 when none
	public static float TouchScroll()
	{
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
		{
			return Input.GetTouch(0).deltaPosition.y / Screen.height;
		}
		return 0f;
	}

	// 950, 12.5k, 3.2M
	public static string NumberToHuman(int number)
	{
		if (number >= 1000000)
		{
			return (number / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
		}
		if (number >= 10000)
		{
			return (number / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "k";
		}
		return number.ToString();
	}

	#endregion
}
