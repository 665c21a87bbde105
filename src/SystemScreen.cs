/*
 * Runs the settings panel for volume, language and a cloud option. OnEnable snapshots the volumes
 * and moves the selector to the current language. Picking a language opens a question dialog,
 * which calls back by name into this object. Close compares volumes with the snapshot to pick one
 * chat line.
 */
using UnityEngine;

public class SystemScreen : MonoBehaviour
{

	public UISlider
		musicSlider,
		soundSlider;
	public GameObject
		exitButton;
	public Transform
		enButton,
		ptButton,
		esButton,
		itButton,
		deButton,
		selector;

	public UILabel
		cloudBtn;

	public GameObject 
		cloudOptions;

	private string langCode;

	/// <summary>
	/// These are captured on enable, so Close can tell which way each slider moved.
	/// </summary>
	private float currSound;
	private float currMusic;

	void OnEnable()
	{
		currSound = MediaLibrary.Instance.soundVolume;
		currMusic = MediaLibrary.Instance.musicVolume;

		exitButton.SetActiveRecursively(!GameManager.Instance.menuScreen);

		musicSlider.sliderValue = MediaLibrary.Instance.musicVolume;
		musicSlider.ForceUpdate();
		soundSlider.sliderValue = MediaLibrary.Instance.soundVolume;
		soundSlider.ForceUpdate();

		// Any language besides these four falls back to English, for both the selector and
		// langCode.
		if(Language.CurrentLanguage() == LanguageCode.BR)
		{
			selector.position = ptButton.position;
			langCode = "Portuguese";
		}
		else if(Language.CurrentLanguage() == LanguageCode.ES)
		{
			selector.position = esButton.position;
			langCode = "Spanish";
		}
		else if(Language.CurrentLanguage() == LanguageCode.IT)
		{
			selector.position = itButton.position;
			langCode = "Italian";
		}
		else if(Language.CurrentLanguage() == LanguageCode.DE)
		{
			selector.position = deButton.position;
			langCode = "German";
		}
		else
		{
			selector.position = enButton.position;
			langCode = "English";
		}

		cloudOptions.SetActive(false);
	}

	/// <summary>
	/// If a stored email exists, it clears the stored credentials and informs the player. Otherwise
	/// it exits the game and loads the Loading scene. The skip key is removed in both cases.
	/// </summary>
	void Cloud() {
		if (PlayerPrefs.HasKey("paradoxEmail"))
		{
			PlayerPrefs.DeleteKey("paradoxEmail");
			PlayerPrefs.DeleteKey("paradoxPassword");
			PlayerPrefs.DeleteKey("paradoxSkip");
			cloudBtn.text = Language.Get("System_Cloud_Off", "Interface");
			Helper.Alert(Language.Get("System_Cloud_Confirmation_Title", "Interface"), Language.Get("System_Cloud_Confirmation", "Interface"));
		}
		else
		{
			PlayerPrefs.DeleteKey("paradoxSkip");
			GameManager.Instance.ExitGame ();
			Application.LoadLevel ("Loading");
		}
	}

	void OnChangeSound(float value)
	{
		MediaLibrary.Instance.SoundVolume(value);
	}
	
	void OnChangeMusic(float value)
	{
		MediaLibrary.Instance.MusicVolume(value);
	}

	void OnChangeLanguage(string lang)
	{
		// Re-selecting the current language does nothing and shows no dialog.
		if(lang == langCode)
			return;

		langCode = lang;
		// The confirm and cancel handlers are invoked by name on this gameObject. The language
		// name is wrapped in colour markup.
		Helper.Question(Language.Get("System_ChangeLang_Title", "Interface"), Language.Get("System_ChangeLang", "Interface").Replace("[Language]", " [559911]" + lang + "[000000]"), gameObject, "ConfirmLanguageChange", "CancelLanguageChange");
	}

	void ConfirmLanguageChange()
	{
		if(langCode == "Portuguese")
			Language.SwitchLanguage(LanguageCode.BR);
		else if(langCode == "Spanish")
			Language.SwitchLanguage(LanguageCode.ES);
		else if(langCode == "Italian")
			Language.SwitchLanguage(LanguageCode.IT);
		else if(langCode == "German")
			Language.SwitchLanguage(LanguageCode.DE);
		else
			Language.SwitchLanguage(LanguageCode.EN);

		// Saves the name under LangCode, then reloads scene 0.
		Crypt.Instance.setPlayerPrefs("LangCode", langCode);
		Application.LoadLevel(0);
	}

	void CancelLanguageChange()
	{
		// OnChangeLanguage already overwrote langCode, so cancelling restores it from the saved
		// preference.
		langCode = Crypt.Instance.getPlayerPrefs("LangCode");
	}

	void OnDisable()
	{
	}

	void Close() 
	{
		// Only the first matching change produces a chat line. Music outranks sound, and a volume
		// lowered to exactly 0 uses the Off category.
		if(MediaLibrary.Instance.musicVolume > currMusic)
			ChatManager.Instance.RandomChat(ChatCategory.IncreaseMusic, 1f);
		else if(MediaLibrary.Instance.musicVolume < currMusic)
		{
			if(MediaLibrary.Instance.musicVolume == 0)
				ChatManager.Instance.RandomChat(ChatCategory.OffMusic, 1f);
			else
				ChatManager.Instance.RandomChat(ChatCategory.DecreaseMusic, 1f);
		}
		else if(MediaLibrary.Instance.soundVolume > currSound)
			ChatManager.Instance.RandomChat(ChatCategory.IncreaseAudio, 1f);
		else if(MediaLibrary.Instance.soundVolume < currSound)
		{
			if(MediaLibrary.Instance.soundVolume == 0)
				ChatManager.Instance.RandomChat(ChatCategory.OffAudio, 1f);
			else
				ChatManager.Instance.RandomChat(ChatCategory.DecreaseAudio, 1f);
		}


		gameObject.SetActiveRecursively(false);
	}
}
