using UnityEngine;

/// <summary>
/// Destroys its object after a time. Removing this component before Start keeps the object (looping effects).
/// </summary>
public class DestroyOnTime : MonoBehaviour
{
    public float time = 1f;

    void Start()
    {
        Destroy(gameObject, time);
    }
}
