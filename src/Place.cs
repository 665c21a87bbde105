using UnityEngine;
 
using System;
using System.Collections.Generic;

/// <summary>
/// A place in the campaign world
/// </summary>
public class Place : MonoBehaviour
{	
	public bool showOnlyAfterVisit;
	public bool showOnMap = true;
	public PlaceMusic placeMusic;
	public PlaceElements elements;
	
	public string icon;
	public int level;
	public int travelPrice;
	public Vector2 position;
	
	public List<string> nearbyPlaces;
	public List<string> monsters;
	
	public string backgroundImage;
	public string frontImage;
	
	public bool isSurroundedByWater;
	
	/// <summary>
	/// Caching of place name
	/// </summary>
	public string placeName
	{
		get
		{
			return Language.Get(name, "Places");
		}
	}
	
	/// <summary>
	/// Caching of place description
	/// </summary>
	public string description
	{
		get
		{
			return Language.Get(name + "_Description", "Places");
		}
	}
	
	
	/// <summary>
	/// Caching of place level, if needed, adds game plus dependence
	/// </summary>
	public int Level
	{
		get
		{
			return level + 30 * GameManager.Instance.gamePlus;
		}
	}
		
	/// <summary>
	/// Caching of place travel price
	/// </summary>
	public int TravelPrice
	{
		get
		{
			return Mathf.RoundToInt(travelPrice * (1f + GameManager.Instance.lessTravelCost));
		}
	}
	
	/// <summary>
	/// List containing the quests for this place
	/// </summary>
	public List<Quest> quests
	{
		get
		{
			List<Quest> quests = new List<Quest>();
			quests.AddRange(GameManager.Instance.currentCampaign.quests.FindAll(obj => obj.originPlaceName == name && GameManager.Instance.currentCampaign.places.Exists(p => p.name == obj.deliveryPlaceName) && GameManager.Instance.currentCampaign.places.Exists(p => p.name == obj.wherePlaceName)));
			return quests;
		}
	}
	
	/// <summary>
	/// Percentage of quests started or completed in this place,0 to 100%
	/// </summary>
	public float QuestCompletedPercentage
	{
		get
		{
			if (quests.Count > 0)
				return 1f - (GetQuests().Count / (float) quests.Count);
			else
				return 1f;
		}
	}
	
	/// <summary>
	/// List with all Characters that can appear in this place
	/// </summary>
	/// <returns>
	/// A <see cref="List<Character>"/>
	/// </returns>
	public List<Character> GetMonsters()
	{
		List<Character> monsters = new List<Character>();
		foreach (string m in this.monsters)
		{
			if (GameLibrary.Instance.dicMonster.ContainsKey(m))
				monsters.Add(GameLibrary.Instance.GetMonster(m));
		}
		return monsters;
	}
	
	/// <summary>
	/// Get a list with all the active quests on this place
	/// </summary>
	/// <returns>
	/// A <see cref="List<Quest>"/> of the still not completed quests on this place
	/// </returns>
	public List<Quest> GetQuests()
	{
		List<Quest> quests = new List<Quest>();
		quests.AddRange(this.quests.FindAll(obj => !GameManager.Instance.IsQuestCompleted(obj.name) && (obj.preRequisites == null || !obj.preRequisites.Exists(obj1 => obj1 != null?!GameManager.Instance.IsQuestCompleted(obj1.name):false))));
		return quests;
	}
	
	/// <summary>
	/// Get the higher level of any monster in this place
	/// </summary>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
	public int GetHigherLevelOfMonster()
	{
		List<Character> monsters = GetMonsters();
		monsters.Sort(delegate(Character x, Character y) {
			return y.Level - x.Level;
		});
		
		if (monsters.Count > 0)
			return monsters[0].Level;
		else
			return Level;
	}
	
	/// <summary>
	/// Get a list with all the places nearby this one
	/// </summary>
	/// <returns>
	/// A list with all nearby places
	/// </returns>
	public List<Place> GetNearbyPlaces()
	{
		List<Place> places = new List<Place>();
		foreach (string p in nearbyPlaces)
		{
			Place place = GameLibrary.Instance.GetPlace(p);
			if (place != null)
				places.Add(place);
		}
		return places;
	}
}
