/*
 * Grants Steam DLC rewards once per player. When the Steam interface is available, Start registers
 * a DLC-installed callback and checks subscription to two app IDs. A subscription found at start,
 * or a matching install callback later, leads to the same install routine. Each routine uses a
 * Crypt key as a once-only flag, so gold and goodies are granted only while that key is absent.
 */
using UnityEngine;
using System.Collections.Generic;
using ManagedSteam.SteamTypes;

public class DLCManager : MonoBehaviour 
{
	void Start () 
	{
		if (Steamworks.SteamInterface != null && Steamworks.SteamInterface.IsAvailable)
        {
			Debug.Log("Steam available");
            // Registering here lets a DLC installed later in the session still reach ListenToDLC.
            Steamworks.SteamInterface.Apps.DlcInstalled += ListenToDLC;
			AppID appID = new AppID(238650);
			if (Steamworks.SteamInterface.Apps.IsSubscribedApp(appID))
			{
				Debug.Log("Subscribe deluxe");
				InstallDeluxe();
			}
			AppID appID2 = new AppID(239240);
			if (Steamworks.SteamInterface.Apps.IsSubscribedApp(appID2))
			{
				Debug.Log("Subscribe preorder");
				InstallPreOrder();	
			}
        }
	}
	
	private void ListenToDLC(ManagedSteam.CallbackStructures.DlcInstalled info)
	{
		AppID appID = new AppID(238650);
		if (info.AppID == appID)
		{
			InstallDeluxe();
		}
		AppID appID2 = new AppID(239240);
		if (info.AppID == appID2)
		{
			InstallPreOrder();	
		}
	}

	private void InstallDeluxe()
	{
		Debug.Log("Try Install deluxe");
		AppID appID = new AppID(238650);
		// Start and the callback can both reach this method, so the key check keeps the gold and
		// goodies from being granted twice.
		if (!Crypt.Instance.hasKey("isDeluxeEdition"))
		{
			Debug.Log("Not installed deluxe");
			Steamworks.SteamInterface.Apps.InstallDLC(appID);
			Crypt.Instance.setPlayerPrefs("isDeluxeEdition", "true");
			
			//Goodies	
			Goodie leftTardis = GameManager.Instance.goodies.Find(obj => obj.name == "Left_Tardis");
			// Every goodie of the same goodieType is marked inactive first, including this one,
			// before it is bought and activated.
			DeactiaveOtherGoodies(leftTardis);
			leftTardis.bought = true;
			leftTardis.Activate();
			
			Goodie improbabilityDrive = GameManager.Instance.goodies.Find(obj => obj.name == "Books_ImprobabilityDrive");
			DeactiaveOtherGoodies(improbabilityDrive);
			improbabilityDrive.bought = true;
			improbabilityDrive.Activate();
			
			Goodie johnny5 = GameManager.Instance.goodies.Find(obj => obj.name == "Pet_Johnny5");
			DeactiaveOtherGoodies(johnny5);
			johnny5.bought = true;
			johnny5.Activate();
			
			Goodie future = GameManager.Instance.goodies.Find(obj => obj.name == "Wall_Future");
			DeactiaveOtherGoodies(future);
			future.bought = true;
			future.Activate();
			
			GameManager.Instance.GainGold(800);
		}

        // This sits outside the key check, so it runs on every call, including after the flag has
        // been set.
        GameLibrary.Instance.playersTypes.Find(c => c.name == "Player-SpecialGuest").questPreRequesite.Clear();
        GameLibrary.Instance.GetPlace("Place_Farmville").showOnlyAfterVisit = false;
	}
	
	private void InstallPreOrder()
	{
		Debug.Log("Try install preorder");
		AppID appID = new AppID(239240);
		// Same once-only flag pattern as InstallDeluxe, with its own key.
		if (!Crypt.Instance.hasKey("isPreOrderEdition"))
		{
			Debug.Log("Not installed preorder");
			Crypt.Instance.setPlayerPrefs("isPreOrderEdition", "true");
			Steamworks.SteamInterface.Apps.InstallDLC(appID);
			GameManager.Instance.GainGold(800);
		}
	}
	
	private void DeactiaveOtherGoodies(Goodie g)
	{
		List<Goodie> gs = GameManager.Instance.goodies.FindAll(obj => obj.goodieType == g.goodieType);
		foreach (Goodie goodie in gs)
		{
			goodie.isActive = false;
		}
	}
}
