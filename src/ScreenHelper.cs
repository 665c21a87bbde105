using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on the UI root, above every panel (Panel-*), alert and chat balloon.
/// </summary>
public class ScreenHelper : MonoBehaviour
{
    private static ScreenHelper instance;

    private Dictionary<string, GameObject> screens = new Dictionary<string, GameObject>();

    public static ScreenHelper Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The object of that name below the UI root, active or not; null when there is none
    /// </summary>
    public GameObject GetScreen(string name)
    {
        GameObject screen;
        if (screens.TryGetValue(name, out screen) && screen != null && screen.name == name)
            return screen;

        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
        {
            if (t.name == name && t != transform)
            {
                screens[name] = t.gameObject;
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// True while a modal panel (one with a Window) is open
    /// </summary>
    public bool isAnyWindowOpened()
    {
        return GetComponentsInChildren<Window>().Length > 0;
    }
}
