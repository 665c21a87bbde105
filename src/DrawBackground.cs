/*
 * Keeps the background panel in step with the current place. Each fixed step compares the wanted
 * background name with the static lastPlace. On a change, a coroutine covers the screen with a
 * grid of fade tiles, swaps in the new background prefab and then removes the tiles one by one.
 * Start only adopts and scales the room background already in the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DrawBackground : MonoBehaviour {

	public GameObject currBackground;
	public GameObject fadeSprite;
	private float timer = 0;
	public static string lastPlace;
	
	void Start() {
		
		lastPlace = "place_room";
		
        currBackground = ScreenHelper.Instance.GetScreen("Panel-Background").transform.FindChild("Background_Room").gameObject;
		
		Transform bg = currBackground.transform.FindChild("bg");
		if (bg != null) {
			UISprite uis = bg.GetComponent<UISprite>();
			uis.MakePixelPerfect();
			// The sprite is first set to its pixel size and then tripled; point filtering keeps
			// the enlarged pixels sharp rather than blurred.
			bg.localScale = currBackground.transform.FindChild("bg").transform.localScale * 3;
			uis.material.mainTexture.filterMode = FilterMode.Point;
		}
	}
	
	void FixedUpdate() {
		
        string backgroundImage = GameManager.Instance.menuScreen ? "place_room" : GameLibrary.Instance.GetPlace(GameManager.Instance.place).backgroundImage;
        if (lastPlace != backgroundImage)
        {
            // This is updated before the coroutine starts, so later fixed steps see no change and
            // do not start it again; the coroutine reads it after its tile loop to choose the
            // prefab.
            lastPlace = backgroundImage;
            StartCoroutine(ChangeBackground());
        }
	}
	
	IEnumerator ChangeBackground() { 
		if (!GameManager.Instance.menuScreen) {
			MediaLibrary.Instance.PlayMusicFromPlace();
		}

		Queue<GameObject> fadeSprites = new Queue<GameObject>();
		Vector3 offset = new Vector3(-384, 325, 0);
		int amount = 69;
		// An aspect ratio at or below 1.2 counts as narrow: 35 tiles in five columns instead of 69
		// in ten.
		if ((float)Screen.width / (float)Screen.height <= 1.2f) {
			offset = new Vector3(-192, 325, 0);
			amount = 35;
		}
		for (int i = 0; i < amount;i++) {
			
			// Tiles sit 96 units apart, filling rows left to right; on a wide screen, i = 23 lands
			// at column 3, row 2, which is (288, -192), plus the offset gives (-96, 133).
			Vector3 position = new Vector3(96 * (i % 10), -96*Mathf.FloorToInt(i / 10), -6.8f) + offset;
			if ((float)Screen.width / (float)Screen.height <= 1.2f) {
				position = new Vector3(96 * (i % 5), -96*Mathf.FloorToInt(i / 5), -6.8f) + offset;
			}
			GameObject go = ((GameObject)Instantiate (fadeSprite, Vector3.zero, transform.rotation));
			go.transform.parent = transform;
			
			go.transform.localPosition = position;
		
			go.transform.localScale = new Vector3(101, 101, 1);
			fadeSprites.Enqueue(go);
			
			yield return new WaitForSeconds(0.009f);
		}
		
		GameManager.Instance.SendMessage("ShowHideRoomGoodies");
		
		Destroy(currBackground);
		
		currBackground = (GameObject)Instantiate(Resources.Load("Backgrounds/" + lastPlace, typeof(GameObject)));
		currBackground.transform.parent = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
		currBackground.transform.localScale = Vector3.one;
		currBackground.transform.localPosition = new Vector3(0, -35, 10);
		
		
		Transform bg = currBackground.transform.FindChild("bg");
		if (bg != null) {
			UISprite uis = bg.GetComponent<UISprite>();
			uis.MakePixelPerfect();
			bg.localScale = currBackground.transform.FindChild("bg").transform.localScale * 3;
			uis.material.mainTexture.filterMode = FilterMode.Point;
		}
		
		Resources.UnloadUnusedAssets();
		
		
		for (int i = 0;i < amount;i++) {
			Destroy(fadeSprites.Dequeue());
			yield return new WaitForSeconds(0.009f);
		}
		
	}
	

}
