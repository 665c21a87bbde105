/*
 * Detects horizontal swipes from the left mouse button, or from the first touch on Android and
 * iOS, and logs a message when the drag goes past minX.
 */
using UnityEngine;

public class Swipe : MonoBehaviour {

	public float minX;

    [HideInInspector]
    public Vector2 startPos, endPos;

	void Update ()
    {

        if ((Application.platform != RuntimePlatform.Android) && (Application.platform != RuntimePlatform.IPhonePlayer))
        {
            if (Input.GetMouseButtonDown(0))
                startPos = Input.mousePosition;
            else if (Input.GetMouseButtonUp(0))
            {
                endPos = Input.mousePosition;
                // Start minus end, so a leftward drag gives a positive x: from x 300 to x 100
                // gives 200.
                this.swipe(startPos - endPos);
            }
        }
        else if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
                startPos = Input.GetTouch(0).position;
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                this.swipe(startPos - Input.GetTouch(0).position);
        }
	}

    void swipe(Vector2 pos)
    {
        // With minX 50, an x of 200 logs "esquerda" and -200 logs "direita"; anything from -50 to
        // 50 logs nothing.
        if (pos.x > minX)
            Debug.Log("esquerda");
        else if (pos.x < -minX)
            Debug.Log("direita");
    }
}
