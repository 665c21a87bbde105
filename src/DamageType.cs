/// <summary>
/// Kinds of damage an attack deals; goodies add a resistance to each.
/// </summary>
public enum DamageType
{
    Physical,
    Magical,
    Nature,
    Divine
}
