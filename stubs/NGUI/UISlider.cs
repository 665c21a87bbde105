// Stand-in for NGUI's UISlider: holds a value 0..1; a change (or ForceUpdate) sends functionName(value) to eventReceiver.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	[SerializeField]
	float rawValue = 1f;

	public float sliderValue
	{
		get { return rawValue; }
		set { Set(value, false); }
	}

	public void ForceUpdate()
	{
		Set(rawValue, true);
	}

	void Set(float input, bool force)
	{
		float val = Mathf.Clamp01(input);
		if (!force && val == rawValue)
			return;
		rawValue = val;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, rawValue, SendMessageOptions.DontRequireReceiver);
	}
}
