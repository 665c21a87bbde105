/*
 * Plays a cinematic by spawning a prefab under this screen with boss music. It waits frame by
 * frame until that object is destroyed, then hides the screen and restores the location's music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CinematicsScreen : MonoBehaviour 
{
	public TweenPosition blackTop;
	public TweenPosition blackBottom;

	void OnEnable()
	{
		// Rewinds the black-bar tweens so they replay each time the screen is shown.
		blackTop.Reset();
		blackBottom.Reset();
	}

	public IEnumerator StartCinematics(GameObject cinematicsPrefab)
	{
		MediaLibrary.Instance.PlayMusic("music_boss");
		GameObject go = (GameObject)Instantiate(cinematicsPrefab);
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		
		while(go != null)
			yield return 1;

		gameObject.SetActiveRecursively(false);
		MediaLibrary.Instance.PlayMusicFromPlace(true);
		yield break;
	}
}
