/*
 * Shows the three save slots when the panel is enabled, reading each slot's values from
 * Crypt.Instance under keys prefixed with the slot number, and handles the slot and game-plus
 * buttons. ChooseButton continues a saved game, starts a new one in an empty slot, or in override
 * mode asks before replacing an occupied slot. GamePlus asks through a question dialog and
 * ConfirmGamePlus rewrites the slot's keys, then continues through ChooseButton. ignoreInput
 * blocks button presses while a dialog is open, and currentSelectedGame carries the slot across
 * the dialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadGameScreen : MonoBehaviour
{
	/// <summary>
	/// When true, choosing an occupied slot asks before replacing it, and the last-played icon is
	/// not moved.
	/// </summary>
	public bool isOverride;
	public GameObject lastplayedGameIcon;
	public List<UILabel> labels;
	public List<UILabel> labelsPlace;
	public List<GameObject> gamePlusBtns;
	
	/// <summary>
	/// Slot waiting for game-plus confirmation, or -1 when none.
	/// </summary>
	private int currentSelectedGame;
	private bool ignoreInput;

	
	private void OnEnable()
	{
		ignoreInput = false;
		// Slot i is present when SavedGame_i exists; its other values use keys such as "1place"
		// for slot 1.
		for(int i = 0; i < 3; i++)
		{
			if(Crypt.Instance.hasKey("SavedGame_" + i))
			{
				int days = Crypt.Instance.getPlayerPrefsInt(i + "campaignDuration");
				string place = Crypt.Instance.getPlayerPrefs(i + "place");
				string placeName = GameLibrary.Instance.GetPlaceFromAllCampaigns(place).placeName;
				int gamePlus = Crypt.Instance.getPlayerPrefsInt(i + "gamePlus");
				// Three days with gamePlus 2 reads "3 days ++".
				labels[i].text = days + (days > 1 ? " days" : " day" ) + " ";

				for(int j = 0; j < gamePlus; j++)
					labels[i].text += "+";
				
				labelsPlace[i].text = placeName;
				labels[i].color = Color.black;
				
				gamePlusBtns[i].SetActiveRecursively(Crypt.Instance.hasKey(i + "gamePlusAvailable"));
			}
			else
			{
				labels[i].text = Language.Get("LoadGame_Empty", "Interface");
				labelsPlace[i].text = string.Empty;
				// Multiplying black by 0.3 also scales alpha, giving a faded (0, 0, 0, 0.3) label
				// for an empty slot.
				labels[i].color = Color.black * 0.3f;
				gamePlusBtns[i].SetActiveRecursively(false);
			}
			
			if(!isOverride && i == Crypt.Instance.getPlayerPrefsInt("LastPlayedGame", "0"))
			{
				// Moves the icon to 0.09 units below that slot's label height, keeping its x and
				// z.
				lastplayedGameIcon.transform.position = new Vector3(lastplayedGameIcon.transform.position.x, labels[i].transform.position.y - 0.09f, 	lastplayedGameIcon.transform.position.z);
				if(Crypt.Instance.hasKey(i + "gamePlusAvailable"))
				{
					lastplayedGameIcon.SetActiveRecursively(false);
				}
			}
		}
	}
	
	//Linked to the load game panel.
	private void ChooseButton(int index)
	{
		if(ignoreInput)
		{
			return;
		}
		
		// Set first, so the slot is already chosen whichever branch runs.
		GameManager.Instance.currentSavedGame = index;
		
		if(Crypt.Instance.hasKey("SavedGame_" + index))
		{
			if(!isOverride)
			{
				SaveManager.Instance.ContinueSavedGame();
				Close();
			}
			else
			{
				// Stays blocked until the dialog calls ConfirmOverride or Close; Close leaves the
				// flag set, and OnEnable clears it next time.
				ignoreInput = true;
				Helper.Question(Language.Get("GameManager_Override_Title", "Interface"), Language.Get("GameManager_Override", "Interface"), gameObject, "ConfirmOverride", "Close");
			}
		}
		else
		{
			GameManager.Instance.CreateNewGame();
			Close();
		}
	}
	
	private void ConfirmOverride()
	{
		GameManager.Instance.CreateNewGame();
		Close();
	}

	private void GamePlus(int index)
	{
		if(ignoreInput)
		{
			return;
		}
			
		currentSelectedGame = index;
		// Other buttons are ignored until ConfirmGamePlus or CancelGamePlus runs.
		ignoreInput = true;
		Helper.Question(Language.Get("GamePlus_Upgrade_Title", "Interface"), Language.Get("GamePlus_Upgrade", "Interface"), gameObject, "ConfirmGamePlus", "CancelGamePlus");
	}

	private void CancelGamePlus()
	{
		currentSelectedGame = -1;
		ignoreInput = false;
	}
	
	private void ConfirmGamePlus()
	{
		if(currentSelectedGame < 0)
		{
			return;
		}
		
		int index = currentSelectedGame;
		
		// A gamePlus of 1 becomes 2, quest progress keys are removed, and the slot's place is
		// reset to the first campaign's initial place.
		if(Crypt.Instance.hasKey(index + "gamePlusAvailable"))
		{
			Crypt.Instance.deleteKey(index + "gamePlusAvailable");
			Crypt.Instance.setPlayerPrefs(index + "gamePlus", (Crypt.Instance.getPlayerPrefsInt(index + "gamePlus") + 1).ToString());
			Crypt.Instance.deleteKey(index + "QuestsCompleted");
			Crypt.Instance.deleteKey(index + "Quest");
			Crypt.Instance.setPlayerPrefs(index + "InitialQuestNotCompleted", "1");
			Crypt.Instance.setPlayerPrefs(index + "place", GameLibrary.Instance.campaigns[0].initialPlace);
			
			gamePlusBtns[index].SetActiveRecursively(false);
			MetricsManager.Instance.SendData("NewGamePlus", Crypt.Instance.getPlayerPrefs(index + "gamePlus"));
		}
		
		// Cleared before calling ChooseButton, which would otherwise return at once.
		ignoreInput = false;
		currentSelectedGame = -1;
		ChooseButton(index);
	}
		
	private void Close()
	{
		gameObject.SetActiveRecursively(false);
	}
}
