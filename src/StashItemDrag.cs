/*
 * Makes one stash or equipment slot clickable and draggable, and handles drops onto it. The slot
 * index decides the data: 0 to 19 read the stash list, and 20 and up read the selected character's
 * equipped items. Dragging sets the static isDragging flag, destroys this slot's collider and
 * moves the slot under the mouse. Releasing or dropping clears the flag, snaps the slot back and
 * re-adds a 50x50 box collider. OnDrop picks stash-to-equipment, equipment-to-equipment,
 * equipment-to-stash or trash handling, then refreshes the stash view.
 */
using System;

public class StashItemDrag : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Static, so a drag on any slot blocks clicks on every slot and stops every slot's Update from
    /// restoring its collider.
    /// </summary>
    public static bool isDragging = false;

    public PlayerStash playerStash;
    /// <summary>
    /// Negative means no item, 0 to 19 are stash slots, and 20 or more are equipment slots, so 23
    /// reads equippedItems[3].
    /// </summary>
    public int index;

    public Item item
    {
        get
        {
            // A null result here makes the drag, press and drop checks treat the slot as holding
            // nothing to move.
            if (index < 0)
            {
                return null;
            }
            Item currentItem;
            if (index < 20)
            {
                // Cases where I check ".Count > 0" are because it will return an exception as objects being dragging. Super rare but, yeah, you know.
                currentItem = playerStash.currentStash.Count > index ? playerStash.currentStash[index] : null;
            }
            else
            {
                // Equipment slots read the character chosen in PlayerOptions, with the stash's 20
                // slots subtracted.
                currentItem = GameManager.Instance.players[PlayerOptions.Instance.playerSelected].equippedItems[index - 20];
            }

            return currentItem;
        }
    }

    void OnEnable()
    {
        if (collider == null)
        {
            gameObject.AddComponent<UnityEngine.BoxCollider>();
            gameObject.GetComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(50f, 50f, 1f);
        }
    }

    void Update()
    {
        // Colliders stay removed while any slot drags; once dragging stops, a missing collider is
        // re-added on the next frame.
        if (!isDragging)
        {
            if (collider == null)
            {

                gameObject.AddComponent<UnityEngine.BoxCollider>();
                gameObject.GetComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(50f, 50f, 1f);
            }
        }
    }

    void OnClick()
    {
        if (!isDragging)
        {
            // A plain click selects the slot; the end of a drag does not.
            playerStash.ChooseItem(index);
        }
    }

    void OnDrag(UnityEngine.Vector2 delta)
    {
        if (item != null)
        {
            isDragging = true;
            // The dragged slot drops its collider for the whole drag; release, drop or Update
            // restores it.
            UnityEngine.Object.Destroy(collider);
            transform.position = UnityEngine.Camera.mainCamera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
            // A z of -5 keeps the dragged slot in front; release puts it back at z -1.
            transform.localPosition = new UnityEngine.Vector3(transform.localPosition.x, transform.localPosition.y, -5);
            // Dragging a slot that is not selected also selects it.
            if (playerStash.itemSelected != index)
                playerStash.ChooseItem(index);
        }
    }

    void OnPress(bool isDown)
    {
        if (!isDown && item != null)
        {
            transform.localPosition = new UnityEngine.Vector3(0, 0, -1);
            isDragging = false;
            if (!collider)
            {

                gameObject.AddComponent<UnityEngine.BoxCollider>();
                gameObject.GetComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(50f, 50f, 1f);
            }
        }
    }

    /// <summary>
    /// Runs on the slot that receives the drop; go is the dragged object, so otherObject is the
    /// source and this slot is the target.
    /// </summary>
    void OnDrop(UnityEngine.GameObject go)
    {
        Character playerChar = null;
        if (PlayerOptions.Instance)
        {
            playerChar = GameManager.Instance.players[PlayerOptions.Instance.playerSelected];
        }

        StashItemDrag otherObject = go.GetComponent<StashItemDrag>();

        if (otherObject != null && otherObject.index < 20 && index >= 20 && otherObject.item != null && playerChar != null)
        {
            // stash to equipment
            if (otherObject.item.itemType == ItemType.Equipment)
            {
                // The character's level must reach the item's level requirement, or the equip is
                // refused with an alert.
                if (otherObject.item.levelRequirement > playerChar.level)
                {
                    Helper.Alert("Stash_EquipLevel_Title".Get("Interface"), "Stash_EquipLevel".Get("Interface"));
                }
                else if (item == null)
                {
                    // For an empty target, Equip does the move into equipment slot index minus 20.
                    playerChar.Equip(otherObject.item, index - 20);
                    playerStash.DeselectItem();
                    ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, UnityEngine.SendMessageOptions.DontRequireReceiver);

                }
                else if (item != null)
                {
                    // We switch
                    Item help = playerChar.equippedItems[index - 20];
                    // For an occupied target, the two items swap places, the old equipment goes
                    // into the stash, and items and characters are both saved here.
                    playerChar.equippedItems[index - 20] = otherObject.item;
                    GameManager.Instance.RemoveItemFromStash(otherObject.item);
                    GameManager.Instance.AddItemToStash(help);
                    SaveManager.Instance.SaveItems();
                    SaveManager.Instance.SaveCharacters();
                    playerStash.DeselectItem();
                    ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, UnityEngine.SendMessageOptions.DontRequireReceiver);

                }
            }
            else
            {
                // Items that are not equipment cannot go into an equipment slot.
                Helper.Alert("Stash_ErrorOnEquip_Title".Get("Interface"), "Stash_ErrorOnEquip".Get("Interface"));
            }
        }
        else if (otherObject != null && otherObject.index >= 20 && index >= 20 && otherObject.item != null && playerChar != null)
        {
            // equip to equip
            playerStash.DeselectItem();
            playerChar.MoveEquipment(otherObject.index - 20, index - 20);
        }
        else if (otherObject != null && otherObject.index >= 20 && index < 20 && otherObject.item != null && playerChar != null)
        {
            // equip to stash
            if (GameManager.Instance.itemStash.Count >= 20 && !GameManager.Instance.itemStash.ContainsKey(otherObject.item))
            {
                // The stash takes 20 entries; an item already present as a key is let through even
                // when the stash is full.
                Helper.Alert("Stash_Full_Title".Get("Interface"), "Stash_Full".Get("Interface"));
            }
            else
            {
                playerStash.DeselectItem();
                playerChar.Unequip(otherObject.item, otherObject.index - 20);
                ScreenHelper.Instance.GetScreen("Panel-PlayerSheet").SendMessage("UpdateStats", 0, UnityEngine.SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (otherObject != null && gameObject.name == "Trash")
        {
            // item to trash
            playerStash.TrashItem(otherObject.item);
            playerStash.DeselectItem();
        }
        // Every drop refreshes the stash, even one that matched no branch; the player view
        // refreshes only when a character was found.
        playerStash.UpdateStash();
        if (playerChar != null)
        {
            playerStash.UpdatePlayer();
        }
        // Same reset as a release in OnPress: snap to local origin at z -1 and restore the
        // collider.
        transform.localPosition = new UnityEngine.Vector3(0, 0, -1);
        isDragging = false;
        if (!collider)
        {
            gameObject.AddComponent<UnityEngine.BoxCollider>();
            gameObject.GetComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(50f, 50f, 1f);
        }

    }
}
