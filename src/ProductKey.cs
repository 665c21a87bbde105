using UnityEngine;

/// <summary>
/// A gold pack button of the get gold screen: key of the offer, its button (value = offer id) and price
/// </summary>
public class ProductKey : MonoBehaviour
{
    public string key;
    public GUIButton button;
    public UILabel priceTag;
}
