/*
 * Shows the results panel after a victory. SetScreen activates the panel, fills the labels from
 * the rewards passed in and from the first dropped item, then starts AnimateScreen. That coroutine
 * hides every label, punches the victory banner and reveals the rewards in timed steps. Update
 * counts the time since SetScreen reset it, and Close hides the panel only once more than 2.35
 * seconds have passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VictoryScreen : MonoBehaviour
{
    public GameObject victory;
    public UILabel experience;
    public UILabel groupBonus;
    public UILabel gold;
    public UILabel treasure;
    public UISprite item;
    public UILabel itemName;
    public UILabel itemDescription;

    /// <summary>
    /// Kept from the last SetScreen call so AnimateScreen can tell whether to reveal the item row.
    /// </summary>
    List<Item> itemsDropped = new List<Item>();

    /// <summary>
    /// Seconds since the last SetScreen, advanced each frame by Update and checked by Close.
    /// </summary>
    float timerToClose = 0;

    void Update()
    {
        timerToClose += Time.deltaTime;
    }

    public void SetScreen(string experience, string groupBonus, int gold, int eliteTreasure, List<Item> itemsDropped)
    {
        gameObject.SetActiveRecursively(true);

        timerToClose = 0;

        // Experience and group bonus arrive as strings, so a zero is detected only by the exact
        // text "0"; zero values leave their label empty.
        this.experience.text = experience != "0" ? experience + " " + Language.Get("Victory_XpForParty", "Interface") : string.Empty;
        this.groupBonus.text = groupBonus != "0" ? "+" + groupBonus + "% " + Language.Get("Victory_GroupBonus", "Interface") : string.Empty;
        // Elite treasure is subtracted here because it gets its own label, e.g. gold 150 with
        // eliteTreasure 50 shows "& 100" here and "& 50" on the treasure label.
        this.gold.text = gold != 0 ? "& " + (gold - eliteTreasure).ToString() : string.Empty;
        this.treasure.text = eliteTreasure != 0 ? "& " + eliteTreasure + " " + Language.Get("Victory_TreasureFound", "Interface") : string.Empty;

        this.itemsDropped = itemsDropped;
        // Only the first item's image, name and description are shown, prefixed by the total
        // count, e.g. three drops show "x3 " plus the first item's name.
        if (itemsDropped.Count > 0)
        {
            item.gameObject.SetActiveRecursively(true);
            item.spriteName = itemsDropped[0].Image;
            item.MakePixelPerfect();
            itemName.text = "x" + itemsDropped.Count + " " + itemsDropped[0].itemName;
            itemDescription.text = itemsDropped[0].Description;
        }
        else
        {
            item.gameObject.SetActiveRecursively(false);
            itemName.text = string.Empty;
            itemDescription.text = string.Empty;
        }

        StartCoroutine(AnimateScreen());
    }

    IEnumerator AnimateScreen()
    {
        // Every reward element starts hidden even though SetScreen just set them up. The banner
        // punches at once, experience and group bonus appear at 1 s, and gold and treasure follow
        // at 2.1 s without drops or 1.6 s with them. The item row then appears at 2.1 s.
        experience.gameObject.SetActiveRecursively(false);
        groupBonus.gameObject.SetActiveRecursively(false);
        gold.gameObject.SetActiveRecursively(false);
        treasure.gameObject.SetActiveRecursively(false);
        item.gameObject.SetActiveRecursively(false);
        itemName.gameObject.SetActiveRecursively(false);
        itemDescription.gameObject.SetActiveRecursively(false);

        // Stopping old tweens and resetting the base scale keeps repeated calls from compounding;
        // the slow grow targets 1.2 times 250x70, i.e. 300x84, over 25 s after a 0.6 s delay.
        iTween.Stop(victory);
        victory.transform.localScale = new Vector3(250, 70, 1);

        iTween.ScaleTo(victory, iTween.Hash("scale", victory.transform.localScale * 1.2f, "time", 25f, "looptype", iTween.LoopType.none, "delay", 0.6f, "ignoretimescale", true));
        iTween.PunchScale(victory, iTween.Hash("amount", victory.transform.localScale * 0.5f, "time", 0.5f, "ignoretimescale", true));

        yield return new WaitForSeconds(1f);

        experience.gameObject.SetActiveRecursively(true);
        groupBonus.gameObject.SetActiveRecursively(true);

        iTween.PunchScale(experience.gameObject, iTween.Hash("amount", experience.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
        iTween.PunchScale(groupBonus.gameObject, iTween.Hash("amount", groupBonus.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));

        if (itemsDropped.Count == 0)
        {
            yield return new WaitForSeconds(1.1f);

            gold.gameObject.SetActiveRecursively(true);
            treasure.gameObject.SetActiveRecursively(true);

            iTween.PunchScale(gold.gameObject, iTween.Hash("amount", gold.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
            iTween.PunchScale(treasure.gameObject, iTween.Hash("amount", treasure.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
        }
        else
        {
            yield return new WaitForSeconds(0.6f);

            gold.gameObject.SetActiveRecursively(true);
            treasure.gameObject.SetActiveRecursively(true);

            iTween.PunchScale(gold.gameObject, iTween.Hash("amount", gold.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
            iTween.PunchScale(treasure.gameObject, iTween.Hash("amount", treasure.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));

            yield return new WaitForSeconds(0.5f);

            // The description is revealed but, unlike the image and name, not punched.
            item.gameObject.SetActiveRecursively(true);
            itemName.gameObject.SetActiveRecursively(true);
            itemDescription.gameObject.SetActiveRecursively(true);

            iTween.PunchScale(item.gameObject, iTween.Hash("amount", item.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
            iTween.PunchScale(itemName.gameObject, iTween.Hash("amount", itemName.transform.localScale * 0.3f, "time", 0.5f, "ignoretimescale", true));
        }
    }

    void Close()
    {
        // The 2.35 s threshold lies after the last reveal step at 2.1 s in either branch, so
        // earlier calls leave the panel open.
        if (timerToClose > 2.35f)
            gameObject.SetActiveRecursively(false);
    }
}
