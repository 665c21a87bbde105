// Stand-in for NGUI's UISpriteAnimation: the name prefix of a sprite's frames; does not animate.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public string namePrefix = "";
}
