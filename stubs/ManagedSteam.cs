// Stand-in for the ManagedSteam plug-in (Steam API): not available, nothing subscribed; only a test's own call switches it on or raises a callback.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
	public class Steam
	{
		public bool IsAvailable;
		public Apps Apps = new Apps();
		public User User = new User();
		public AppID AppID = new AppID(231740);
	}

	public class Apps
	{
		// Test hook: the app ids IsSubscribedApp answers true for.
		public HashSet<uint> subscribedApps = new HashSet<uint>();
		// The app ids InstallDLC was asked for, for a test to read.
		public List<uint> installedDLC = new List<uint>();

		public event Action<DlcInstalled> DlcInstalled;

		public bool IsSubscribedApp(AppID appID)
		{
			return subscribedApps.Contains(appID.AsUInt32);
		}

		public void InstallDLC(AppID appID)
		{
			installedDLC.Add(appID.AsUInt32);
		}

		// Test hook: Steam reports that a DLC was installed.
		public void RaiseDlcInstalled(uint appID)
		{
			if (DlcInstalled != null)
				DlcInstalled(new DlcInstalled { AppID = new AppID(appID) });
		}
	}

	public class User
	{
		public event Action<MicroTxnAuthorizationResponse> MicroTxnAuthorizationResponse;

		public SteamID GetSteamID()
		{
			return new SteamID(76561197960265728UL);
		}

		// Test hook: the user authorized the purchase with this order id in the Steam overlay.
		public void RaiseMicroTxnAuthorizationResponse(ulong orderID)
		{
			if (MicroTxnAuthorizationResponse != null)
				MicroTxnAuthorizationResponse(new MicroTxnAuthorizationResponse { OrderID = orderID });
		}
	}
}

namespace ManagedSteam.CallbackStructures
{
	public struct DlcInstalled
	{
		public AppID AppID;
	}

	public struct MicroTxnAuthorizationResponse
	{
		public ulong OrderID;
	}
}

namespace ManagedSteam.SteamTypes
{
	public struct AppID
	{
		public uint AsUInt32;

		public AppID(uint value)
		{
			AsUInt32 = value;
		}

		public static bool operator ==(AppID a, AppID b) { return a.AsUInt32 == b.AsUInt32; }
		public static bool operator !=(AppID a, AppID b) { return a.AsUInt32 != b.AsUInt32; }
		public override bool Equals(object obj) { return obj is AppID && ((AppID)obj).AsUInt32 == AsUInt32; }
		public override int GetHashCode() { return (int)AsUInt32; }
	}

	public struct SteamID
	{
		public ulong AsUInt64;

		public SteamID(ulong value)
		{
			AsUInt64 = value;
		}
	}
}
