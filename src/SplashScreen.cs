/*
 * Plays the startup logo sequence. Start syncs achievements, applies the saved sound volume and
 * then runs TwoBrands. That coroutine fades in from black using a 1x1 black texture and animates
 * each logo in turn. It finally loads the "Loading" scene.
 */
using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
    public GameObject logoBehold;
    public GameObject logoParadox;

    void Start()
    {
        Achievement.syncAchievements();
        // "soundVolume" defaults to 1, full volume, when no preference has been saved.
        audio.volume = PlayerPrefs.GetFloat("soundVolume", 1);
        StartCoroutine(TwoBrands());
    }

    IEnumerator TwoBrands()
    {
        logoBehold.SetActive(false);
        // A single black pixel serves as the camera fade overlay texture, and Apply is needed for
        // the SetPixel change to take effect.
        Texture2D newTex = new Texture2D(1,1);
        newTex.SetPixel(0,0,Color.black);
        newTex.Apply();
        iTween.CameraFadeAdd(newTex, -1);
        iTween.CameraFadeFrom(1, 2f);
        yield return new WaitForSeconds(1.5f);
        logoParadox.GetComponent<UISpriteAnimation>().enabled = true;
        yield return new WaitForSeconds(2f);
        // The 0.25 s wait matches this fade, so the logo swap and the sound start while the screen
        // is fully black.
        iTween.CameraFadeTo(1, 0.25f);
        yield return new WaitForSeconds(0.25f);
        logoParadox.SetActive(false);
        logoBehold.SetActive(true);
        audio.Play();
        iTween.CameraFadeTo(0, 0.25f);
        yield return new WaitForSeconds(0.25f);
        logoBehold.GetComponent<UISpriteAnimation>().enabled = true;
        yield return new WaitForSeconds(1.5f);
        Application.LoadLevel("Loading");
    }

    /// <summary>
    /// Shorter variant that shows only logoBehold and plays the sound at the start instead of at a
    /// swap.
    /// </summary>
    IEnumerator OneBrand()
    {
        logoParadox.SetActive(false);
        audio.Play();
        Texture2D newTex = new Texture2D(1, 1);
        newTex.SetPixel(0, 0, Color.black);
        newTex.Apply();
        iTween.CameraFadeAdd(newTex, -1);
        iTween.CameraFadeFrom(1, 2f);
        yield return new WaitForSeconds(1.5f);
        logoBehold.GetComponent<UISpriteAnimation>().enabled = true;
        yield return new WaitForSeconds(1.5f);
        Application.LoadLevel("Loading");
    }
}
