/*
 * Enabling the panel restarts the defeat banner's punch and slow looping pulse; disabling it
 * resumes the current place's music.
 */
using UnityEngine;

public class DefeatScreen : MonoBehaviour {

	public GameObject defeat;
	
	void OnEnable() {
		
		iTween.Stop(defeat);
		
		defeat.transform.localScale = new Vector3(260, 70, 1);
		
		iTween.PunchScale(defeat, iTween.Hash("amount", defeat.transform.localScale * 0.5f, "time", 1f, "ignoretimescale", true));
		
		// The one-second delay lets the punch finish; the loop then swings the scale between 260
		// by 70 and 312 by 84.
		iTween.ScaleTo(defeat, iTween.Hash("scale", defeat.transform.localScale * 1.2f, "time",50f, "delay", 1f, "looptype", iTween.LoopType.pingPong));
	}
	
	void OnDisable() {
		
		MediaLibrary.Instance.PlayMusicFromPlace(true);
		
	}
	
	void Close() {
		gameObject.SetActiveRecursively(false);
	}

}
