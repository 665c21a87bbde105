/*
 * Provides sound, music and effect prefabs loaded from Resources, and keeps the music and sound
 * volumes in PlayerPrefs. Each sound gets a new GameObject with an AudioSource, which is destroyed
 * after a set time except in the looping variant. Only one music object is tracked. PlayMusic
 * fades the old track out over 0.25 seconds, and StartMusic then fades the new one in to
 * musicVolume.
 */
using UnityEngine;

public class MediaLibrary : MonoBehaviour {
	private static MediaLibrary instance;
	/// <summary>
	/// The single current music object. PlayMusic replaces it, and MusicVolume and
	/// PlayMusicFromPlace inspect it.
	/// </summary>
	private GameObject music;
	public float musicVolume;
	public float soundVolume;
	public GameObject panelAlert;
	public GameObject panelAlertGetMoreGold;
	public GameObject panelAlertWithItem;
	public GameObject panelQuestion;
	public GameObject panelChatBaloon;
	public GameObject panelChatBaloonNPCRight;
	public GameObject panelChatBaloonNPCLeft;
	public GameObject sceneGoodie;
	public GameObject sceneGoodieShine;
	public GameObject questUpdateAlert;
	
	public static MediaLibrary Instance {
		get {
			 return instance; 
		}
	}
	
	void Awake() {
		instance = this;
	}
	
	void Start() {
		// Both volumes default to 1 when nothing has been stored yet.
		musicVolume = PlayerPrefs.GetFloat("musicVolume",1);
		soundVolume = PlayerPrefs.GetFloat("soundVolume",1);
		// Everything under Effects/ is loaded up front; the returned array is discarded.
		Resources.LoadAll("Effects/");
	}
	
	public AudioClip GetAudio(string name) {
		// Returns null when no clip exists at "Audio/" + name; the callers check for this and log
		// it.
		AudioClip clip = (AudioClip)Resources.Load("Audio/"+name, typeof(AudioClip));
		
		return clip;
	}
	
	public void MusicVolume(float value) {
		musicVolume = value;
		// Only the running music is adjusted. A sound volume change affects only sounds created
		// afterwards.
		if(music)
			music.audio.volume = musicVolume;
		PlayerPrefs.SetFloat("musicVolume", musicVolume);
	}
	
	public void SoundVolume(float value) {
		soundVolume = value;
		PlayerPrefs.SetFloat("soundVolume", soundVolume);
	}
	
	/// <summary>
	/// The looping source is never scheduled for destruction, so the caller owns the returned
	/// AudioSource. An empty name returns null without logging.
	/// </summary>
	public AudioSource PlayAudioOnLoop(string name) {
		if(name.Length == 0)
			return null;
		AudioClip clip = GetAudio(name);
		if(clip == null)
		{
			Debug.LogError("There is no audio called "+name);
			return null;
		}
		GameObject audioGameObject = new GameObject(clip.name);
		AudioSource audioSource = audioGameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = soundVolume;
		audioSource.loop = true;
		audioSource.Play();
		return audioSource;
	}
	
	public void PlayAudioPitch(string name, float pitch) {
		AudioClip clip = GetAudio(name);
		if(clip == null)
		{
			Debug.LogError("There is no audio called "+name);
			return;
		}
		GameObject audioGameObject = new GameObject(clip.name);
		AudioSource audioSource = audioGameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = soundVolume;
		audioSource.loop = false;
		audioSource.pitch = pitch;
		audioSource.Play();
		// The temporary object is removed once the clip's length has elapsed.
		Destroy(audioGameObject, clip.length);
	}
	
	public void PlayAudio(string name) {
		AudioClip clip = GetAudio(name);
		if(clip!=null)
			PlayAudio(name, clip.length);
		else 
			Debug.LogError("There is no audio called "+name);
	}
	
	public void PlayAudio(string name, float duration) {
		if(name.Length == 0)
			return;
		AudioClip clip = GetAudio(name);
		if(clip == null)
		{
			Debug.LogError("There is no audio called "+name);
			return;
		}
		GameObject audioGameObject = new GameObject(clip.name);
		AudioSource audioSource = audioGameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = soundVolume;
		// Loops only when the duration exceeds the clip: a 2 s clip with a duration of 5 s loops
		// and is cut at 5 s, while a duration of 1 s cuts it short.
		audioSource.loop = duration > clip.length;
		audioSource.Play();
		Destroy(audioGameObject, duration);
	}

  public void PlayMusicFromPlace() {
		PlayMusicFromPlace(false);
	}
	
	public void PlayMusicFromPlace(bool priority)
	{
		// Battle music keeps playing unless priority is true.
		if(!priority && music != null && music.audio.clip.name == "music_battle")
			return;
		// A placeMusic value not listed in the switch leaves the current music unchanged.
		switch(GameLibrary.Instance.GetCurrentPlace().placeMusic){
			case PlaceMusic.ClosedPlaces:
				PlayMusic("music_closed-places");
			break;
			
			case PlaceMusic.OpenPlaces:
				PlayMusic("music_open-places");
			break;
				
			case PlaceMusic.Village:
				PlayMusic("music_village");
			break;
		}
	
	}
	
	public void PlayMusic(string name) {
		PlayMusic(name, true);
	}
	
	public void PlayMusic(string name, bool loop) {
		// Prevent same music queue
		if(music != null && music.audio.clip.name == name)
			return;
		// Fade old music
		if(music)	
		{
			// The old track fades to 0 over 0.25 s and is destroyed at the same moment.
			iTween.AudioTo(music, iTween.Hash("volume",0,"time",0.25f));
			Destroy(music, .25f);
		}
		// Load music
		AudioClip clip = GetAudio(name);
		// Create music game object
		GameObject audioGameObject = new GameObject(clip.name);
		AudioSource audioSource = audioGameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.loop = loop;
		// The new track starts silent and is not yet playing. StartMusic runs after the 0.25 s
		// fade-out and fades it in.
		audioSource.volume = 0;
		audioSource.playOnAwake = false;
		this.music = audioGameObject;
		Invoke("StartMusic",0.25f);
	}
	

	
	private void StartMusic()
	{
		music.audio.Play();
		iTween.AudioTo(music, iTween.Hash("volume",musicVolume,"time",0.25f));
	}
	
	public GameObject GetEffectByName(string name) {
		// Returns the prefab itself, not an instance; a missing effect is logged and null is
		// returned.
		GameObject effect = (GameObject)Resources.Load("Effects/"+name, typeof(GameObject));
		if(effect == null) {
			Debug.LogError("Could not find Effect called "+name);
		}
		return effect;
	}
}
