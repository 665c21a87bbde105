// Stand-in for NGUI's UILabel: a text widget; holds its text, font and line width.
public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
	public int lineWidth = 0;
}
