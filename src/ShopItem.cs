using UnityEngine;

/// <summary>
/// A goodie button of the room shop
/// </summary>
public class ShopItem : MonoBehaviour
{
    public UISprite sprite;             //The goodie's image
    public UISprite background;
    public UIButtonColor btnColor;      //Hover colour, off while the goodie is active
    public GameObject hourglassPanel;   //Shown while a timed goodie is active
}
