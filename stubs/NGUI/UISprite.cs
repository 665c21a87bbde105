// Stand-in for NGUI's UISprite: a sprite widget; holds its atlas and sprite name.
public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName = "";
}
