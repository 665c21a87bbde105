/*
 * Holds a sprite name and public numeric bonuses, as extra amounts and reductions, on a Unity
 * component; it computes nothing, so other code reads these values.
 */
using UnityEngine;

public class Master : MonoBehaviour
{
	public string sprite;
	
	public float extraXP;
	public float extraGold;
	public float extraGoldInApp;
	public float extraHP;
	public float extraMP;
	/// <summary>
	/// Unlike the other bonuses, this one is an integer.
	/// </summary>
	public int extraInitiative;
	public float extraChanceDrop;
	public float extraBlacksmithChance;
	public float extraXPQuestSlay;
	public float extraGoldQuestCollect;
	public float extraGoodieDuration;
	
	public float lessTravellingTime;
	public float lessEnchanterCost;
	public float lessBlacksmithCost;
	public float lessCraftingTime;
	public float lessMonstersHP;
	public float lessResurectCost;
	public float lessPlayerCost;
	
	public float automaticRegen;
}
