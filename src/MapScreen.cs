using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Script responsible for the map.
/// It handles the drag of the map, the travel between places,
/// and the random encounter calculation.
/// </summary>
public class MapScreen : MonoBehaviour {
	
	/// <summary>
	/// The place selected by the player, it is
	/// the destination of the next trip.
	/// </summary>
	public string placeSelected;
	
	/// <summary>
	/// The master place marker prefab from which
	/// the map markers are instantiated.
	/// </summary>
	public GameObject markerPrefab;
	
	/// <summary>
	/// Label for the place name.
	/// </summary>
	public UILabel placeNameLabel;
	
	/// <summary>
	/// Label for the place description.
	/// </summary>
	public UILabel descriptionLabel;
	
	/// <summary>
	/// The travel button.
	/// </summary>
	public GameObject travelBtn;
	
	/// <summary>
	/// The close button.
	/// </summary>
	public GameObject closeBtn;
	
	/// <summary>
	/// The stop button.
	/// </summary>
	public GameObject stopBtn;
	
	/// <summary>
	/// The scrollable map container.
	/// </summary>
	public Transform scrollable;
	
	/// <summary>
	/// Top left corner of the map that contains
	/// all the positions of the places (coordinates).
	/// </summary>
	public Transform topLeft;
	
	/// <summary>
	/// Bottom right corner of the map that contains
	/// all the positions of the places (coordinates).
	/// </summary>
	public Transform bottomRight;
	
	/// <summary>
	/// The minimum clamp position that the map can scroll.
	/// </summary>
	public Vector3 fromClamp;
	
	/// <summary>
	/// The maximum clamp position that the map can scroll.
	/// </summary>
	public Vector3 toClamp;
	
	/// <summary>
	/// The current place marker.
	/// </summary>
	public Transform currPlaceMarker;
	
	/// <summary>
	/// The selected place marker.
	/// </summary>
	public Transform selectedPlaceMarker;
	
	/// <summary>
	/// The prefab of the master dot path.
	/// </summary>
	public GameObject dotPathPrefab;
	
	/// <summary>
	/// List of paths between town map markers.
	/// </summary>
	private List<GameObject> paths;
	
	/// <summary>
	/// The horse prefab, that is instantiated during the travel.
	/// </summary>
	public GameObject horse;
	
	/// <summary>
	/// The random battle alert.
	/// It recreates a beating heart looking effect every once in a while
	/// during the travel.
	/// </summary>
	public GameObject randomBattleAlert;
	
	/// <summary>
	/// Indicates if the characters are travelling or not.
	/// </summary>
	private bool travelling;
	
	/// <summary>
	/// If false, disables the close button while the players
	/// are travelling.
	/// Otherwise it allows the player to close the map while travelling.
	/// </summary>
	private bool stop;
	
	/// <summary>
	/// List of the places that are part of the current path.
	/// </summary>
	private List<Place> currentPath;
	
	/// <summary>
	/// Function called when the drag is done over the play area.
	/// It drags the map elements.
	/// </summary>
	/// <value>Delta of the dragging (in world units).</value>
	private void OnDrag(Vector2 delta)
	{
		// While travelling, the coroutine controls the view through FocusOn.
		if (travelling) {
			return;
		}
		scrollable.transform.localPosition += (Vector3)delta;
	}
	
	/// <summary>
	/// Clamp the map so that it can't
	/// be dragged toooo far away.
	/// </summary>
	private void ClampMap()
	{
		Vector3 pos = scrollable.transform.localPosition;
		pos.x = Mathf.Clamp(pos.x, fromClamp.x, toClamp.x);
		pos.y = Mathf.Clamp(pos.y, fromClamp.y, toClamp.y);
		scrollable.transform.localPosition = pos;
	}
	
	/// <summary>
	/// Some updates and shortcuts
	/// </summary>
	void Update()
	{
		// If Esc, close the map screen
		if (Input.GetKeyDown (KeyCode.Escape) && !travelling) {
			Close ();
		}
		
		// OnDrag does not clamp, so this per-frame clamp pulls the map back after any drag past
		// the bounds.
		ClampMap ();
	}
	
	/// <summary>
	/// Function called when the screen is enabled.
	/// It restores the positions of the map and wake up
	/// the map animators.
	/// </summary>
	void OnEnable()
	{
		// With a quest pending from this place, the map is skipped and the party is moved straight
		// to the quest location.
		if(GameManager.Instance.place == "Place_Room" && GameManager.Instance.currentQuest != null)
		{
			GameManager.Instance.place = GameManager.Instance.currentQuest.wherePlaceName;
			gameObject.SetActiveRecursively(false);
			return;
		}
		
		if(GameManager.Instance.currentQuest != null && !GameManager.Instance.currentQuest.where.showOnMap)
		{
			GameManager.Instance.place = GameManager.Instance.currentQuest.wherePlaceName;
			gameObject.SetActiveRecursively(false);
			return;
		}
		
		// This must be cleared before SelectPlace(GameManager.Instance.place) below; otherwise a
		// leftover equal name would make that call start a trip instead of selecting.
		placeSelected = string.Empty;
		
		currentPath = new List<Place>();
		
		
		// Aspect 1.2 or narrower uses half the clip width and allows wider horizontal scrolling
		// (±330 instead of ±175).
		if((float)Screen.width / Screen.height <= 1.2f){
			ScreenHelper.Instance.GetScreen("Panel-MapScroll").GetComponent<UIPanel>().clipRange = new Vector4(0, 61, 320, 330);
			transform.FindChild("WindowBackground").localScale = new Vector3(340, 390, 1);
			fromClamp.x = -330;
			toClamp.x = 330;
		} else {
			ScreenHelper.Instance.GetScreen("Panel-MapScroll").GetComponent<UIPanel>().clipRange = new Vector4(0, 61, 640, 330);
			transform.FindChild("WindowBackground").localScale = new Vector3(660, 390, 1);
			fromClamp.x = -175;
			toClamp.x = 175;
		}
			
		travelling = false;
		stopBtn.SetActiveRecursively(false);
		
		ScreenHelper.Instance.GetScreen("Panel-MapScroll").SetActiveRecursively(true);
		// Markers and paths must exist before SelectPlace, which recolours the paths list.
		PopulateMap();
		
		// The current place can be different now...
		SelectPlace(GameManager.Instance.place);
		
		FocusOn(GameLibrary.Instance.GetCurrentPlace().position);
	}
	
	/// <summary>
	/// Indicates if the place should
	/// should be show on map or not.
	/// </summary>
	/// <returns><c>true</c>, if it should be show, <c>false</c> otherwise.</returns>
	/// <param name="p">The place that will be verified.</param>
	bool ShowOnMap(Place p)
	{
		if(!p.showOnMap)
			return false;
		if(p.showOnlyAfterVisit && !GameManager.Instance.IsPlaceVisited(p.name))
			return false;		
	
		return true;
	}
	
	/// <summary>
	/// Populates the map with the master place markers,
	/// and calculates the possible paths that can be made.
	/// </summary>
	void PopulateMap()
	{
		// GetComponentsInChildren also returns the nest itself, hence the check. Destroy happens
		// at the end of the frame.
		Transform nest = scrollable.transform.FindChild("Nest");
		
		var childrens = nest.GetComponentsInChildren<Transform>();		
		foreach(Transform t in childrens)
		{
			if(t != nest)
				Destroy(t.gameObject);
		}

		// Paths are parented to scrollable, not the nest, so they are removed separately.
		if(paths != null && paths.Count > 0)
		{
			foreach(GameObject obj in paths)
			{
				Destroy(obj);
			}
		}
		
		paths = new List<GameObject>();

		Place currentPlace = GameLibrary.Instance.GetCurrentPlace();
		List<string> auxPaths = new List<string>();
		
		foreach(Place p in GameLibrary.Instance.places)
		{
			if( !ShowOnMap(p) )
				continue;
			
			GameObject newMarker = 
				(GameObject)Instantiate(markerPrefab, Vector3.zero, Quaternion.identity);
			
			newMarker.transform.parent = nest;
			newMarker.transform.localPosition = PositionOnMap(p.position);
			newMarker.transform.localScale = Vector3.one;
			
			newMarker.name = p.placeName;
			GameObject icon = newMarker.transform.FindChild("icon").gameObject;
			icon.GetComponent<UISprite>().spriteName = p.icon;
			icon.GetComponent<UISprite>().MakePixelPerfect();
			icon.GetComponent<GUIButton>().valueString = p.name;
			
			GameObject star = newMarker.transform.FindChild("star").gameObject;
			// No quest: star places that have a campaign quest. Started quest: star its location.
			// Completed quest: star its delivery place.
			bool show = GameManager.Instance.currentQuest == null 
							&& p.GetQuests().Exists(obj => obj.isCampaignQuest)
						|| (GameManager.Instance.currentQuest != null 
							&& GameManager.Instance.currentQuest.questState == QuestState.Started
							&& GameManager.Instance.currentQuest.where.placeName == p.placeName)
						|| (GameManager.Instance.currentQuest != null 
							&& GameManager.Instance.currentQuest.questState == QuestState.Completed
							&& GameManager.Instance.currentQuest.deliveryPlace.placeName == p.placeName);
			star.SetActiveRecursively(show);
			star.GetComponent<UISprite>().MakePixelPerfect();
			
			if(star.active)
			{
				iTween.ScaleTo(star, 
					iTween.Hash("scale", new Vector3(24, 24, 0),
					"time", 0.6f,
					"looptype", iTween.LoopType.pingPong,
					"easetype", iTween.EaseType.easeInOutCirc));
			}
			
			foreach(Place nearbyPlace in p.GetNearbyPlaces())
			{
				if( !ShowOnMap(nearbyPlace) )
					continue;
				
				// Each edge is stored once, as neighbour name + place name. Testing both orders
				// keeps a two-way link from being drawn twice.
				if( auxPaths.Contains(nearbyPlace.name + p.name) )
					continue;
				
				if( auxPaths.Contains(p.name + nearbyPlace.name) )
					continue;
				
				GameObject go = 
					(GameObject)Instantiate(dotPathPrefab, 
								base.transform.position, 
								Quaternion.identity);
		
				go.transform.parent = scrollable;
				// Paths sit 0.5 further along z than the markers, which PositionOnMap puts at z
				// -1.
				go.transform.localPosition = PositionOnMap(p.position) + Vector3.forward * 0.5f;
				// Length is round(32 * map distance) * 24, so it is always a whole multiple of 24.
				// Example: a distance of 0.25 gives 8 * 24 = 192.
				go.transform.localScale = 
					new Vector3(Mathf.RoundToInt(32 * Vector2.Distance(nearbyPlace.position, p.position)) * 24, 
					 			24, 
								1);
				
				// The sprite's x axis is turned toward the neighbour, matching the length set in
				// its x scale.
				go.transform.rotation = 
					Quaternion.FromToRotation(
						newMarker.transform.right, 
						PositionOnMap(nearbyPlace.position) - PositionOnMap(p.position)
						);
				
				go.GetComponent<UISprite>().color = new Color(0.1f, 0.1f, 0.1f, 0.3f);

				auxPaths.Add(nearbyPlace.name + p.name);
				
				go.GetComponent<DotPath>().origin = p;
				go.GetComponent<DotPath>().destination = nearbyPlace;				
				paths.Add(go);
			}
		}
		
		currPlaceMarker.localPosition = PositionOnMap(currentPlace.position);
	}
	
	/// <summary>
	/// Selects the place.
	/// If the place is the current you are in, it will
	/// start the travel to the selected place.
	/// </summary>
	/// <param name="placeName">Name of the place, the place Id, not the display name.</param>
	void SelectPlace(string placeName)
	{
		if(travelling)
			return;
		
		if(placeSelected == placeName)
		{
			// Pressed the Travel button, so start travel
			StartTravel();
			return;
		}
		
		// Place selected, but not pressed travel btn yet
		placeSelected = placeName;
		
		Place place = GameLibrary.Instance.GetPlace(placeSelected);
		
		placeNameLabel.text = place.placeName
									   + " (" + (place.QuestCompletedPercentage * 100f).ToString("0") 
										+ "%)";
		
		descriptionLabel.text = place.description + " (lv." + place.Level + ")";
		
		selectedPlaceMarker.localPosition = PositionOnMap(place.position);
		
		currentPath = FindPath(GameManager.Instance.place, placeSelected);
		foreach(GameObject obj in paths)
		{
			obj.GetComponent<UISprite>().color = new Color(0.1f, 0.1f, 0.1f, 0.3f);
		}
		
		int i = 0;
		foreach(Place node in currentPath)
		{
			// Find runs at once, so the captured i is the current index. Edges are stored in one
			// orientation only, so both directions are tested. The last node has no successor and
			// matches nothing.
			GameObject foundPath = paths.Find(obj => {
				DotPath curr = obj.GetComponent<DotPath>();
			
				if( currentPath.Count > i + 1 )
				{
					return (curr.origin.name == node.name && curr.destination.name == currentPath[i+1].name)
						|| (curr.origin.name == currentPath[i+1].name && curr.destination.name == node.name);
				}
				
				return false;
			});
			
			if(foundPath != null)
				foundPath.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
			
			i++;
		}
		
		// An empty path (same place or unreachable) greys the button.
		if(currentPath.Count == 0)
		{
			travelBtn.GetComponentInChildren<UILabel>().text = Language.Get("Map_Travel_Button", "Interface");
			travelBtn.GetComponentInChildren<UISprite>().color = new Color(0.8f, 0.8f, 0.8f);
			travelBtn.GetComponentInChildren<UILabel>().color = new Color(0.3f, 0.3f, 0.3f);
		}
		else
		{
			if(TravelPrice() > 0)
			{
				travelBtn.GetComponentInChildren<UILabel>().text = Language.Get("Map_Travel_Button", "Interface") + " [F0D209]&[000000]" + Helper.NumberToHuman(TravelPrice());
			}
			else
			{
				travelBtn.GetComponentInChildren<UILabel>().text = Language.Get("Map_Travel_Button", "Interface");
			}
			
			travelBtn.GetComponentInChildren<UISprite>().color = new Color(0.6f, 1, .5f);
			travelBtn.GetComponentInChildren<UILabel>().color = new Color(0f, 0f, 0f);
		}
	}
	
	/// <summary>
	/// The travel price.
	/// </summary>
	public int TravelPrice() 
	{
		if(currentPath.Count == 0)
			return 0;
		
		List<Place> newPath = new List<Place>(currentPath);
		// The origin is dropped because only the places entered are paid for. Example: legs priced
		// 10 and 25 with lessTravelCost 0.2 give RoundToInt(35 * 0.8) = 28.
		newPath.RemoveAt(0);
		int travelPrice = 0;
		newPath.ForEach(obj => travelPrice += obj.TravelPrice);
		travelPrice = Mathf.RoundToInt(travelPrice*(1-GameManager.Instance.lessTravelCost));
		return travelPrice;
	}
	
	/// <summary>
	/// Checks if the teams has money
	/// enough to travel, if not throws a warning,
	/// if yes starts the travel.
	/// </summary>
	public void StartTravel()
	{
		// Gold is checked against the whole-route total before anything is spent. Travel then
		// rounds and spends each leg on its own, so the amount actually paid can differ slightly
		// from this total.
		if(GameManager.Instance.gold >= TravelPrice())
		{
			StartCoroutine(Travel());
		}else{			
			Helper.AlertGetMoreGold(Language.Get("OutOfGold", "Interface"), Language.Get("Map_OutOfGold", "Interface"));
		}
	}
	
	/// <summary>
	/// Travel between the current and selected place.
	/// It verifies the battles on the road and
	/// after the arrival (quest arrival and others).
	/// </summary>
	IEnumerator Travel()
	{
		if(currentPath.Count == 0)
			yield break;
		
		// Calculate the travel time
		float travelTime = 4.5f;
		// Example: increaseTravelSpeed 0.2 gives 4.5 - 0.9 = 3.6 seconds per leg.
		travelTime = travelTime - (travelTime * GameManager.Instance.increaseTravelSpeed);
		
		travelling = true;
		stop = false;
		
		// Check if this is the first time in the place
		bool isNewPlace = false;
		
		travelBtn.SetActiveRecursively(false);
		closeBtn.SetActiveRecursively(false);
		
		List<Place> travelPath = new List<Place>(currentPath);
		// The origin is removed so each iteration is one leg into the next place.
		travelPath.RemoveAt(0);
		
		// If it is not a direct travel, enable the stop button for
		// n travels on the road
		if(travelPath.Count > 1)
		{
			stopBtn.SetActiveRecursively(true);
		}
		
		int i = 0;
		// Start travel, on each node calculate the battle encounter (per place)
		foreach(Place placeSelected in travelPath)
		{
			// Hide stop button when on last place
			if(i == travelPath.Count-1)
			{
				stopBtn.SetActiveRecursively(false);
			}

			selectedPlaceMarker.localPosition = PositionOnMap(placeSelected.position);
			currPlaceMarker.localPosition = PositionOnMap(GameLibrary.Instance.GetCurrentPlace().position);
			
			// Spend gold for this single travel
			GameManager.Instance.SpendGold(Mathf.RoundToInt((placeSelected.travelPrice*(1-GameManager.Instance.lessTravelCost))));
			
			FocusOn( Vector2.Lerp(placeSelected.position, GameLibrary.Instance.GetCurrentPlace().position, 0.5f) );
			
			// encounter calculates based on lvl of enemys in the place
			// 2 is the min value (dice > 2), 10 is the maxvalue 20-10 = 10 rate of battle
			// All conditions will have precedence over the calculated value (Quest Special)
			int probBattleEncounter = Mathf.Clamp(placeSelected.Level - GameManager.Instance.levelAvg + 5, 2, 10);						
			// A value of 0 means no roll was made, and every battle check below requires rand !=
			// 0.
			int rand = 0;
			
			Quest currQuest = GameManager.Instance.currentQuest;
			// While these quests are active no roll is made, so rand stays 0 and this leg has no
			// random battle.
			if( currQuest != null 
			  && currQuest.questState == QuestState.Started
			  && (currQuest.questType == QuestType.Escort
				 || currQuest.questType == QuestType.Deliver
				 || (currQuest.questType == QuestType.Rescue
				 	&& currQuest.wherePlaceName == placeSelected.name)))
			{
				// do nothing
			}
			else
			{
				if(placeSelected.elements.isDungeon == false && placeSelected.monsters.Count > 0)
				{
					rand = Random.Range(1, 20+1);
					StartCoroutine(Helper.RollDice(rand, probBattleEncounter, Helper.SPBonus()));

					// The bonus is added after the dice animation starts, so it affects the
					// outcome, not the roll shown.
					rand += Helper.SPBonus();
				}
			}
			
			GameObject go; 
			
			go = (GameObject)Instantiate(horse, currPlaceMarker.transform.position, Quaternion.identity);
			go.transform.parent = scrollable;
			if(placeSelected.isSurroundedByWater || GameLibrary.Instance.GetCurrentPlace().isSurroundedByWater)
			{
				// use boat
				go.GetComponent<UISprite>().spriteName = "icon-boat1";
				go.GetComponent<UISpriteAnimation>().namePrefix = "icon-boat";
			}
			go.GetComponent<UISprite>().MakePixelPerfect();
			// The sprite is turned 180 degrees about y when the destination lies further right.
			go.transform.localRotation = Quaternion.Euler(0, 
				GameLibrary.Instance.GetCurrentPlace().position.x > placeSelected.position.x ? 0 : 180,
				0);
			
			iTween.MoveTo(go, iTween.Hash("position", selectedPlaceMarker.transform.position, "time", travelTime,
					"easetype", iTween.EaseType.linear));

			// On a battle, the mount and sound end halfway, where the alert appears.
			Destroy(go, 
				rand != 0 && rand < probBattleEncounter?  travelTime/2    : travelTime);
			MediaLibrary.Instance.PlayAudio("effect_horse", 
				rand != 0 && rand < probBattleEncounter? travelTime/2    : travelTime);

			yield return new WaitForSeconds(travelTime/2);
			
			if(rand != 0 && rand < probBattleEncounter)
			{
				Vector3 middle = PositionOnMap(Vector2.Lerp(placeSelected.position, GameLibrary.Instance.GetCurrentPlace().position, 0.5f));
				// alert of random encounter
				go = (GameObject)Instantiate(randomBattleAlert, scrollable.position, Quaternion.identity);
				go.transform.parent = scrollable;
				go.transform.localPosition = middle + Vector3.back + Vector3.down*35f;
				go.GetComponent<UISprite>().MakePixelPerfect();
				Destroy(go, travelTime/2);
				
				MediaLibrary.Instance.PlayAudio("effect_attack");
			}
			
			// This is read before the place is set. Only the value from the final leg reaches the
			// chat choice after the loop.
			isNewPlace = !GameManager.Instance.IsPlaceVisited(placeSelected.name);
			
			// The place changes halfway through each leg. From the next iteration on,
			// GetCurrentPlace returns this node, which the marker, focus and boat checks rely on.
			GameManager.Instance.place = placeSelected.name;
			
			yield return new WaitForSeconds(travelTime/2);
			
			// Increase ellapsed campaign time
			GameManager.Instance.IncreaseCampaignDuration(1);
			
			// Auto save
			SaveManager.Instance.SaveGameStats();
			Resources.UnloadUnusedAssets();
			
			// Close also stops this coroutine and leaves travelling true. OnEnable resets it the
			// next time the map opens.
			if(rand < probBattleEncounter && rand != 0)
			{
				Helper.Alert(Language.Get("Quest_BeingAttacked_Title", "Interface"), 
					 Language.Get("Quest_BeingAttacked", "Interface") );
				
				BattleManager.Instance.StartRandomEncounter(placeSelected.name);
				Close ();				
				yield break;
			}
			
			// Quest conditions
			if(GameManager.Instance.currentQuest != null
				&& !placeSelected.elements.isDungeon) // if dungeon is a loop
			{
				// Arrival is checked only at the final place. Places passed on the way can trigger
				// a quest battle instead.
				if(i == travelPath.Count-1)
				{
					if(GameManager.Instance.currentQuest.ArrivingAt(placeSelected.name))
					{
						Close ();
						yield break;
					}
				}
				else
				{
					if(GameManager.Instance.currentQuest.HaveBattleAtPlace(placeSelected.name))
					{
						Close ();
						yield break;
					}
				}
			}
			
			// Player want to stop on the road.
			if(stop)
			{
				Close();
				yield break;
			}
			
			
			i++;
		}
		
		if( isNewPlace )
			ChatManager.Instance.RandomChat(ChatCategory.NewPlace, 1f);
		else
			ChatManager.Instance.RandomChat(ChatCategory.OldPlace, 0.3f);
		
		travelling = false;
		Close ();

	}
	
	/// <summary>
	/// Closes the screen.
	/// </summary>
	void Close()
	{
		// This also stops Travel and any dice animation still running.
		StopAllCoroutines();
		gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Stops the current travel.
	/// </summary>
	void Stop()
	{
		stopBtn.SetActiveRecursively(false);
		stop = true;
	}
	
	/// <summary>
	/// Gets the position of the place on the map.
	/// </summary>
	/// <returns>The position on map (x,y) and z = -1f.</returns>
	/// <param name="position">The position of the place, containing
	/// its coordinates.</param>
	Vector3 PositionOnMap(Vector2 position)
	{
		Vector3 t_l = topLeft.localPosition;
		Vector3 b_r = bottomRight.localPosition;
		// Place coordinates run 0..1 between the two corners; (0.5, 0.5) is the midpoint.
		// Mathf.Lerp clamps t, so values outside that range stick to the edges.
		return new Vector3( Mathf.Lerp(t_l.x, b_r.x, position.x), Mathf.Lerp(t_l.y, b_r.y, position.y), -1f );
	}
	
	/// <summary>
	/// Focuses on the specified position.
	/// It just updates the scrollable container
	/// Nest possition.
	/// </summary>
	/// <param name="position">The position to which the map
	/// in the screen will be focused on.</param>
	void FocusOn(Vector2 position)
	{
		Vector3 pos = PositionOnMap(position);
		// Moving the container by the negated point brings that place to its origin, raised by 35.
		// z is zeroed so focusing never changes depth.
		Vector3 nest = -pos + Vector3.up*35f;
		nest.z = 0;
		scrollable.transform.localPosition = nest;
		
		ClampMap();
	}
	
	/// <summary>
	/// Disables the clipping panel of the map.
	/// </summary>
	void OnDisable()
	{
		// OnEnable turns this panel back on.
		ScreenHelper.Instance.GetScreen("Panel-MapScroll").SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Calculates all possible paths between
	/// the origin and the destination.
	/// </summary>
	/// <returns>A path for traveling from one to the other.</returns>
	/// <param name="originName">Origin name.</param>
	/// <param name="destinationName">Destination name.</param>
	List<Place> FindPath(string originName, string destinationName)
	{
		Place origin = GameLibrary.Instance.GetPlace(originName);
		Place destination = GameLibrary.Instance.GetPlace(destinationName);

		if(destination.name == origin.name)
			return new List<Place>();
		
		List<List<Place>> paths = new List<List<Place>>();
		paths.Add(new List<Place>(new [] {origin}));
		
		while(paths.Count > 0)
		{
			List<Place> path = paths[0];
			paths.RemoveAt(0);
			
			foreach(string nearbyPlaceName in path[path.Count-1].nearbyPlaces)
			{
				Place nearbyPlace = GameLibrary.Instance.GetPlace(nearbyPlaceName);
				// Only the nodes of this one path are checked, so loops are cut but a place can
				// still be reached by several queued branches.
				if(!path.Contains(nearbyPlace))
				{
					List<Place> newList = new List<Place>(path);
					newList.Add(nearbyPlace);
					paths.Add(newList);
					// Paths are expanded in queue order, so the first one that reaches the
					// destination has the fewest hops. Index 0 is always the origin.
					if(nearbyPlace == destination)
						return newList;
				}
			}
		}
		// An unreachable destination gives an empty list, the same as origin equal to destination.
		// Callers treat both as "no trip".
		return new List<Place>();
	}
}
