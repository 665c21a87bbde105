// Stand-in for the ManagedSteam plug-in's global entry class Steamworks: its SteamInterface answers "not available" until a test switches it on.
using ManagedSteam;

public class Steamworks
{
	// Test hook: a test may set SteamInterface.IsAvailable, fill SteamInterface.Apps.subscribedApps and raise the callbacks, or put a fresh Steam here.
	public static Steam SteamInterface = new Steam();
}
