/*
 * Refreshes the status bar on every fixed-timestep tick. It shows gold, and it shows the campaign
 * duration with one "+" per game-plus level, blanked on the menu screen. It also dims or lights
 * the shop button.
 */
using UnityEngine;

public class StatusBar : MonoBehaviour {
	public UILabel
		campaignDurationLabel,
		goldLabel,
		shopButton;
	public UISpriteAnimation
		shopArrowAnimation;

	void FixedUpdate()
	{
		goldLabel.text = "&" + Helper.NumberToHuman(GameManager.Instance.gold);

		if(!GameManager.Instance.menuScreen)
		{
			campaignDurationLabel.text = Language.Get("Campaign_Duration", "Interface") + " " + GameManager.Instance.campaignDuration + " ";
			for(int i = 0; i < GameManager.Instance.gamePlus; i++)
				campaignDurationLabel.text += "+";
		}
		else
			campaignDurationLabel.text = string.Empty;

		// Each branch also checks the arrow's current active state, so the colour and animation
		// switch only when availability changes, not on every tick.
		if((MasterManager.Instance.isAvailable || GameManager.Instance.menuScreen) && !shopArrowAnimation.gameObject.active)
		{
			shopButton.color = Color.white;
			shopArrowAnimation.gameObject.SetActiveRecursively(true);
		}
		else if(!MasterManager.Instance.isAvailable && !GameManager.Instance.menuScreen && shopArrowAnimation.gameObject.active)
		{
			shopButton.color = Color.white * 0.6f;
			shopArrowAnimation.gameObject.SetActiveRecursively(false);
		}
	}
}
