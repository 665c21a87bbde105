using UnityEngine;

/// <summary>
/// Forwards NGUI's OnClick as a message: callback is sent to target (a screen below the UI root or any
/// object of that name; empty: this button's own object) with valueString when it is set, else with value
/// as int (methods that take no argument are called without it). A disabled GUIButton ignores clicks.
/// </summary>
public class GUIButton : MonoBehaviour
{
    public string target;
    public string callback;
    public float value;
    public string valueString;

    void OnClick()
    {
        if (!enabled)
            return;

        GameObject receiver = gameObject;
        if (target.Length > 0)
        {
            receiver = ScreenHelper.Instance.GetScreen(target);
            if (receiver == null)
                receiver = GameObject.Find(target);
        }

        if (valueString.Length > 0)
            receiver.SendMessage(callback, valueString);
        else
            receiver.SendMessage(callback, (int)value);
    }
}
