/*
 * Draws a clickable map of the current dungeon on each enable: one icon per room, placed between
 * two corner markers, plus an arrow on the current room. Icon buttons pass their room index to
 * ChooseRoom. ChooseRoom checks the boss key and reachability, moves to the room and closes the
 * panel a second later.
 */
using UnityEngine;

public class DungeonScreen : MonoBehaviour {

	public UILabel dungeonName;
	public Transform topLeft;
	public Transform bottomRight;
	public Transform nest;
	public Transform currRoomArrow;
	public GameObject foundKeyGo;
	
	public UISprite dungeonMap;
	
	public GameObject mapIconPrefab;
	
	private Dungeon currPlace;
	
	private bool isAvailable;
	
	void OnEnable() {
		isAvailable = true;
		
		currPlace = GameLibrary.Instance.GetCurrentPlace().GetComponent<Dungeon>();
		
		dungeonName.text = currPlace.placeName;
		dungeonMap.spriteName = currPlace.dungeonMap;
		// Clears icons left from a previous enable; GetComponentsInChildren also returns nest
		// itself, hence the check.
		foreach (Transform t in nest.GetComponentsInChildren<Transform>()) {
			if (t != nest) {
				Destroy(t.gameObject);
			}
		}
		int i = 0;
		foreach (DungeonRoom room in currPlace.rooms) {
			GameObject newIcon = (GameObject)Instantiate(mapIconPrefab, Vector3.zero, Quaternion.identity);
			newIcon.transform.parent = nest;
			// positionOnMap is a 0 to 1 fraction between the corners, e.g. x 0.5 with corners at
			// -100 and 100 gives 0.
			newIcon.transform.localPosition = new Vector3(Mathf.Lerp(topLeft.localPosition.x, bottomRight.localPosition.x, room.positionOnMap.x), Mathf.Lerp(topLeft.localPosition.y, bottomRight.localPosition.y, room.positionOnMap.y), -1);
			newIcon.transform.localScale = Vector3.one;
			GameObject icon = newIcon.transform.FindChild("icon").gameObject;
			// Sprite priority: key (only once found), then boss, then store (type 5), then any
			// other nonzero type as known, and zero as unknown.
			icon.GetComponent<UISprite>().spriteName = room.isKey && currPlace.foundKey ? "icon-key" : room.bossName.Length > 0 ? "icon-boss" : room.roomType == 5 ? "icon-store" : room.roomType > 0 ? "icon-known" : "icon-unknown";
			icon.GetComponent<UISprite>().MakePixelPerfect();
			icon.transform.localScale *= 3;
			icon.GetComponent<GUIButton>().target = gameObject.name;
			icon.GetComponent<GUIButton>().callback = "ChooseRoom";
			icon.GetComponent<GUIButton>().value = i;
			Destroy(newIcon.transform.FindChild("star").gameObject);
			
			// check if room is available
			if (room.roomType > 0 || room.nearbyRooms.Exists(delegate(int obj) {
				return currPlace.rooms[obj].roomType > 0;
			})) {
				icon.GetComponent<UISprite>().color = Color.white;
			} else {
				Color c = icon.GetComponent<UISprite>().color;
				c.a = 0.5f;
				icon.GetComponent<UISprite>().color = c;
			}
			
			i++;
		}
		
		foundKeyGo.SetActiveRecursively(currPlace.foundKey);
		UpdateCurrentPosMarker();
	}
	
	private void UpdateCurrentPosMarker() {
		// Uses the same mapping as the icons, raised 22 units so the arrow sits above the room.
		currRoomArrow.localPosition = Vector3.up*22 + new Vector3(Mathf.Lerp(topLeft.localPosition.x, bottomRight.localPosition.x, currPlace.currentRoom.positionOnMap.x), Mathf.Lerp(topLeft.localPosition.y, bottomRight.localPosition.y, currPlace.currentRoom.positionOnMap.y), -1);
	}
	
	
	void ChooseRoom(int id) {
		if (!isAvailable) {
			return;
		}
		if (id == currPlace.roomIndex) {
			return;
		}
		// check whether user has found the boss key first
		if (currPlace.rooms[id].bossName.Length > 0 && !currPlace.foundKey) {
			Helper.Alert("Key", "You need to find the key, before entering the boss lair.");
			return;
		}
		// check if room is reachable
		if (currPlace.rooms[id].roomType == 0 && !currPlace.rooms[id].nearbyRooms.Exists(delegate(int obj) {
			return currPlace.rooms[obj].roomType > 0;
		})) {
			return;
		}
				
		currPlace.GoToRoom(id);
		// Locking before the delayed Close stops a second click or Exit during the one-second
		// wait.
		isAvailable = false;
		UpdateCurrentPosMarker();
		Invoke("Close", 1);
	}
	
	void OnDisable() {	}

	void Close() {
		gameObject.SetActiveRecursively(false);
	}
	
	void Exit() {
		if (isAvailable) {
			currPlace.Exit();
			gameObject.SetActiveRecursively(false);
		}
	}
	
}
