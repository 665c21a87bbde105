using UnityEngine;
 
using System;

/// <summary>
/// The features available at a place in the campaign world
/// </summary>
[Serializable]
public class PlaceElements
{	
	public bool haveInn;
	public bool haveBlacksmith;
	public bool haveEnchanter;
	public bool haveMiningSpots;
	public bool haveGatheringSpots;
	public bool haveStrangeGuy;
	public bool canBattle = true;
	public bool canRest = true;
	public bool canTravel = true;
	public bool isDungeon = false;
}
