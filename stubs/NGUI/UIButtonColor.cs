// Stand-in for NGUI's UIButtonColor: the hover/press tint of a button; tints nothing.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
}
