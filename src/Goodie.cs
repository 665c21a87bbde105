/*
 * Models a buyable goodie that can be switched on for a limited time, along with its type,
 * position, shop button offset and purchase flags. Activate stamps an expiry time from the current
 * clock plus Duration. Calling UpdateDuration repeatedly turns the goodie off once that time has
 * passed. Both state changes call GameManager.Instance.UpdateGoodies. Static helpers map a
 * GoodieType to a localized title and to whether that type is excludable.
 */
using System;
using UnityEngine;

public class Goodie : Item
{
    public GoodieType goodieType;
    /// <summary>
    /// Expiry moment, set only by Activate and compared against local DateTime.Now in
    /// UpdateDuration.
    /// </summary>
    public DateTime whenDeactivate;
    public Boolean isActive = false;
    public Vector3 position;
    public Boolean bought = false;
    public Boolean showOnlyOnBedroom = false;
    public Vector3 buttonShopOffset = new Vector3(0, 0, 0);


    public int Duration
    {
        // A negative base duration is returned unchanged, and the global extra time is added only
        // otherwise. For example, 30 with an extra 10 gives 40 minutes, while -1 stays -1.
        get { return duration < 0 ? duration : duration + GameManager.Instance.extraGoodieDuration; }
    }


    public void Activate()
    {
        isActive = true;
        // Duration counts minutes, so a Duration of 40 expires 40 minutes from now.
        whenDeactivate = DateTime.Now + TimeSpan.FromMinutes(Duration);
        GameManager.Instance.UpdateGoodies();
    }


    public void UpdateDuration()
    {
        // Goodies whose effective Duration is zero or negative are never switched off by this
        // check.
        if (Duration <= 0)
            return;

        // Notifying only on the active-to-inactive transition means UpdateGoodies runs once per
        // expiry, not on every call.
        if (isActive && DateTime.Now > whenDeactivate)
        {
            isActive = false;
            GameManager.Instance.UpdateGoodies();
        }
    }


    public static string GoodieTypeTitle(GoodieType gType)
    {
        switch (gType)
        {
            case GoodieType.Door:
                return Language.Get("Goodies_Type_Door", "Items");
            case GoodieType.Drinks:
                return Language.Get("Goodies_Type_Drinks", "Items");
            case GoodieType.Floor:
                return Language.Get("Goodies_Type_Floor", "Items");
            case GoodieType.FurnitureLeft:
                return Language.Get("Goodies_Type_Left", "Items");
            case GoodieType.FurnitureRight:
                return Language.Get("Goodies_Type_Right", "Items");
            case GoodieType.Objects:
                return Language.Get("Goodies_Type_Objects", "Items");
            case GoodieType.Rug:
                return Language.Get("Goodies_Type_Rug", "Items");
            case GoodieType.Snacks:
                return Language.Get("Goodies_Type_Snacks", "Items");
            case GoodieType.Table:
                return Language.Get("Goodies_Type_Table", "Items");
            case GoodieType.Window:
                return Language.Get("Goodies_Type_Window", "Items");
            case GoodieType.DungeonMaster:
                return Language.Get("Goodies_Type_Master", "Items");
            case GoodieType.Books:
                return Language.Get("Goodies_Type_Books", "Items");
            case GoodieType.Pet:
                return Language.Get("Goodies_Type_Pet", "Items");
            case GoodieType.Wall:
                return Language.Get("Goodies_Type_Wall", "Items");
        }
        // Types without a case here get an empty title.
        return string.Empty;
    }


    public static Boolean isTypeExcludable(GoodieType gType)
    {
        switch (gType)
        {
            case GoodieType.Door:                   return true;
            case GoodieType.Drinks:                 return false;
            case GoodieType.Floor:                  return true;
            case GoodieType.FurnitureLeft:          return true;
            case GoodieType.FurnitureRight:         return true;
            case GoodieType.Objects:                return false;
            case GoodieType.Rug:                    return true;
            case GoodieType.Snacks:                 return false;
            case GoodieType.Table:                  return true;
            case GoodieType.Window:                 return true;
            case GoodieType.DungeonMaster:          return true;
            case GoodieType.Books:                  return true;
            case GoodieType.Pet:                    return true;
            case GoodieType.Wall:                   return true;
        }
        // Unlisted types count as not excludable, the same as Drinks, Objects and Snacks.
        return false;
    }
}
