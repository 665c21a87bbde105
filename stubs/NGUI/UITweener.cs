// Stand-in for NGUI's UITweener: base of the Tween* components; does not animate.
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public void Reset()
	{
	}
}
