using UnityEngine;

/// <summary>
/// Marks a modal panel: while one is active the master is not available (ScreenHelper.isAnyWindowOpened)
/// </summary>
public class Window : MonoBehaviour
{
}
