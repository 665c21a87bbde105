// Stand-in for NGUI's UIWidget: base of the drawn widgets; holds color, pivot and material, draws nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		Left,
		Center,
		Right,
		BottomLeft,
		BottomRight,
	}

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;

	Material mMaterial;

	public Material material
	{
		get
		{
			if (mMaterial == null)
				mMaterial = new Material();
			return mMaterial;
		}
	}

	public virtual void MakePixelPerfect()
	{
	}
}
