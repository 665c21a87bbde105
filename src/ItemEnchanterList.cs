using UnityEngine;
using System.Collections;

/// <summary>
/// A line of the enchanter's item list
/// </summary>
public class ItemEnchanterList : MonoBehaviour
{
    public UILabel itemName;
    public UILabel itemDescription;
    public UILabel itemLevel;
    public UILabel itemPrice;
    public UISprite itemSprite;
    public UISprite background;

    /// <summary>
    /// Flashes the background green when the item is bought
    /// </summary>
    void TweenBgColor()
    {
        StartCoroutine(FlashBackground());
    }

    IEnumerator FlashBackground()
    {
        Color color = background.color;
        background.color = new Color(0.6f, 1f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        background.color = color;
    }
}
