using UnityEngine;

/// <summary>
/// A visual effect prefab (with a DestroyOnTime unless it loops) placed on a character by Character.CreateEffect
/// </summary>
public class Effect : MonoBehaviour
{
    public Vector3 offset;          //Position relative to the character's attackEffectOffset (divided by 3)
    public bool canNotInvert;       //Effects are mirrored every other time, unless this is set
}
