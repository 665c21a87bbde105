/*
 * Shows the end-of-campaign screen. Enabling it resets a timer and starts a staggered animation
 * that reveals the duration label and then the description. Close takes effect only once the timer
 * passes 2.35 seconds. It records the game-plus unlock, sends metrics, may report an achievement
 * and hides the screen. Hiding the screen triggers OnDisable, which saves the game and loads the
 * Credits scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CampaignComplete : MonoBehaviour 
{
	public GameObject titleSprite;
	public UILabel congratulationsLabel;
	public UILabel descriptionLabel;
	/// <summary>
	/// Seconds since the last OnEnable; Close does nothing until this exceeds 2.35.
	/// </summary>
	private float timerToClose = 0f;

	void Update()
	{
		timerToClose += Time.deltaTime;
	}

	public void OnEnable()
	{
		timerToClose = 0f;
		StartCoroutine(AnimateScreen());
		congratulationsLabel.text = GameManager.Instance.campaignDuration +" days";
		// Both labels start hidden; AnimateScreen shows the first after 1.0 seconds and the second
		// after 2.1 seconds (1.0 + 1.1).
		congratulationsLabel.gameObject.SetActiveRecursively(false);
		descriptionLabel.gameObject.SetActiveRecursively(false);
	}

	private IEnumerator AnimateScreen()
	{
		iTween.Stop(titleSprite);
		titleSprite.transform.localScale = new Vector3(270f, 60f, 1f);
		// Slow 25-second grow to 110% of the base scale, delayed 0.6 seconds, runs alongside the
		// immediate punch on the next line.
		iTween.ScaleTo(titleSprite,iTween.Hash("scale",titleSprite.transform.localScale*1.1f,"time",25f,"looptype",iTween.LoopType.none,"delay",0.6f,"ignoretimescale",true));
		iTween.PunchScale(titleSprite,iTween.Hash("amount",titleSprite.transform.localScale*0.2f,"time",0.5f,"ignoretimescale",true));
		
		yield return new WaitForSeconds(1.0f);
		congratulationsLabel.gameObject.SetActiveRecursively(true);		
		iTween.PunchScale(congratulationsLabel.gameObject,iTween.Hash("amount",congratulationsLabel.transform.localScale*0.3f,"time",0.5f,"ignoretimescale",true));
		yield return new WaitForSeconds(1.1f);
		descriptionLabel.gameObject.SetActiveRecursively(true);		
		iTween.PunchScale(descriptionLabel.gameObject,iTween.Hash("amount",descriptionLabel.transform.localScale*0.3f,"time",0.5f,"ignoretimescale",true));
	}

	private void Close()
	{
		// 2.35 seconds is past the 2.1 seconds at which the description appears, so both labels
		// are already visible when closing is accepted.
		if (timerToClose > 2.35f)
		{
			// Enable Game + 
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame+"gamePlusAvailable","1");
			MetricsManager.Instance.SendData("Campaign","End");
			MetricsManager.Instance.SendData("CampaignDuration",GameManager.Instance.campaignDuration.ToString());
			
			if (GameManager.Instance.campaignDuration <= 365)
				Achievement.report("knightspp.achievement.fastcampaign");
			
			Helper.Alert(Language.Get("GamePlus_Available_Title","Interface"),Language.Get("GamePlus_Available","Interface"));
			
			// Deactivating this object fires OnDisable, which saves and moves to the credits.
			gameObject.SetActiveRecursively(false);
		}
	}

	void OnDisable()
	{
		// This runs on every disable, so saving always happens before the scene change.
		SaveManager.Instance.SaveGame();

		Application.LoadLevel("Credits");
	}
}
