using UnityEngine;

/// <summary>
/// A dotted path on the map between two nearby places
/// </summary>
public class DotPath : MonoBehaviour
{
    public Place origin;
    public Place destination;
}
