// Stand-in for NGUI's UIPanel: holds its clipping rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}
