/*
 * Sets an NPC balloon to a fixed width of 242 and a height from 80 to 225 by text length. For
 * example, 75 characters gives a height of 152.5.
 */
using UnityEngine;

public class ChatBaloonNPC : MonoBehaviour 
{
	public UILabel textLabel;
	public UISprite sprite;
	public Transform background;
	public bool showNextButton;

	// Use this for initialization
	void Start () 
	{
		ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActiveRecursively(showNextButton);
		float height = Mathf.Lerp(80,225,(((textLabel.text.Length / 25f)/6.0f)));
		background.localScale = new Vector3(242,height,1);
	}
}
