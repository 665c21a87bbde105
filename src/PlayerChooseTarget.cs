/*
 * Cancel constructs a MessageChoosePlayer with -1, then hides this object.
 */
using UnityEngine;

public class PlayerChooseTarget : MonoBehaviour {
	public UILabel label;
	public UILabel labelDmg;
	
	void Cancel() {
		new MessageChoosePlayer(-1);
		gameObject.SetActiveRecursively(false);
	}
}
