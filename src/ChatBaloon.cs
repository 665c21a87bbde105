/*
 * Lays out a speech balloon once, at Start. It moves the balloon to the target point and sizes its
 * background to the printed text. It then aligns the background and text by screen aspect and
 * player index. It also shows or hides the shared next-chat panel according to showNextButton.
 */
using UnityEngine;

public class ChatBaloon : MonoBehaviour 
{
	public UILabel textLabel;
	public Vector3 target;
	public Transform background;
	public bool showNextButton;
	public int playerIndex;
	
	// Use this for initialization
	void Start ()
	{
		transform.position = target;
		// Offsets the balloon 0.01 units back along Z from the target.
		transform.Translate(Vector3.back*0.01f);
		
		// Recentres the background and text at world x 0 before the aspect-specific layout below.
		background.position = new Vector3(0,background.position.y,background.position.z);
		textLabel.transform.position = new Vector3(0,textLabel.transform.position.y,textLabel.transform.position.z);
		ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActiveRecursively(showNextButton);
		
		Vector2 stringSize = textLabel.font.CalculatePrintedSize(textLabel.text);
		// The printed size is scaled by the font size so it can be compared with lineWidth.
		stringSize *= textLabel.font.size;
		
		float width  = Mathf.Min(stringSize.x, textLabel.lineWidth)+15;
		// Width is capped at one line, and height grows 10 per wrapped line. Example: with
		// lineWidth 200 and text 450 wide, width is 215, lines are ceil(2.25) = 3, and height is
		// 55.
		float height = 10*Mathf.CeilToInt(stringSize.x/textLabel.lineWidth)+25;
		
		background.localScale = new Vector3(width,height,1);
		
		// Aspect Ratio
		textLabel.pivot = UIWidget.Pivot.Center;
		// Places the text half the background height above the background origin.
		textLabel.transform.localPosition = background.transform.localPosition+new Vector3(0,height/2f,0);
		
		// Screens at or below a 1.2 width-to-height ratio get the per-player layout; wider screens
		// centre everything.
		if (((float)Screen.width/(float)Screen.height) <= 1.2f)
		{
			// 4:3
			if (playerIndex == 0)
			{
				// Player 1 : Move Left
				background.GetComponent<UISlicedSprite>().pivot = UIWidget.Pivot.BottomLeft;
				// Anchoring bottom-left at x -1.42 makes the balloon extend rightward from the
				// left edge, with the text left-aligned just inside it at -1.3.
				background.transform.position = new Vector3(-1.42f,background.position.y,background.position.z);
				
				textLabel.pivot = UIWidget.Pivot.Left;
				textLabel.transform.position = new Vector3(-1.3f,textLabel.transform.position.y,textLabel.transform.position.z);
			}
			else if ((playerIndex == 1)||(playerIndex == 3))
			{
				// Player 2 and 4 : Ignore
				textLabel.pivot = UIWidget.Pivot.Center;
				// A centred balloon is kept at least 260 wide.
				background.localScale = new Vector3(Mathf.Max(width,260),height,1);
			}
			else if (playerIndex == 4)
			{
				// Player 3: Move right
				background.GetComponent<UISlicedSprite>().pivot = UIWidget.Pivot.BottomRight;
				// Mirrors the index-0 layout: anchored bottom-right at x 1.42, with the text
				// right-aligned at 1.3.
				background.transform.position = new Vector3(1.42f,background.position.y,background.position.z);
				
				textLabel.pivot = UIWidget.Pivot.Right;
				textLabel.transform.position = new Vector3(1.3f,textLabel.transform.position.y,textLabel.transform.position.z);
			}
		}
		else
		{
			background.transform.localPosition = new Vector3(0,background.transform.localPosition.y,background.transform.localPosition.z);
			textLabel.pivot = UIWidget.Pivot.Center;
			textLabel.transform.localPosition = new Vector3(0,textLabel.transform.localPosition.y,textLabel.transform.localPosition.z);
		}
	}
}
