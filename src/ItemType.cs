/// <summary>
/// Tells an item apart as Equipment or Usable; a default value is Equipment.
/// </summary>
public enum ItemType
{
    Equipment,
    Usable
}
