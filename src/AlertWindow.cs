using UnityEngine;

/// <summary>
/// The alert and question popups (MediaLibrary.panelAlert, panelAlertGetMoreGold, panelAlertWithItem, panelQuestion).
/// Helper.Alert/Question instantiate the prefab below the UI root, fill the labels and, for a question, the
/// target and the methods sent to it. While any is open alertCount is above 0 (battles and quests wait).
/// Its buttons' GUIButtons are wired here: yes -> Yes, no -> No, ok -> Close.
/// </summary>
public class AlertWindow : MonoBehaviour
{
    public static int alertCount;
    private static int serial;

    public UILabel titleLabel;
    public UILabel textLabel;
    public GUIButton yesButton;
    public GUIButton noButton;
    public GUIButton okButton;

    public GameObject target;       //Receives yesMethod / noMethod
    public string yesMethod;
    public string noMethod;         //Empty: "no" only closes

    private bool closed;

    void Awake()
    {
        // A unique name, so that the buttons can target this alert; numbered from 1 again once none is open
        if (alertCount++ == 0)
            serial = 0;
        name = "Alert-" + (++serial);
        Wire(yesButton, "Yes");
        Wire(noButton, "No");
        Wire(okButton, "Close");
    }

    void Wire(GUIButton button, string callback)
    {
        if (button != null)
        {
            button.target = name;
            button.callback = callback;
        }
    }

    public void Yes()
    {
        Close();
        if (target != null && !string.IsNullOrEmpty(yesMethod))
            target.SendMessage(yesMethod);
    }

    public void No()
    {
        Close();
        if (target != null && !string.IsNullOrEmpty(noMethod))
            target.SendMessage(noMethod, SendMessageOptions.DontRequireReceiver);   //The tavern names a "Cancel" it does not have
    }

    public void Close()
    {
        if (closed)
            return;
        closed = true;
        --alertCount;
        Destroy(gameObject);
    }

    // Destroyed without Close (e.g. with its scene): no longer open either
    void OnDestroy()
    {
        if (!closed)
            --alertCount;
        closed = true;
    }
}
