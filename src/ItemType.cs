public enum ItemType
{
    Equipment,
    Usable,
    None = Equipment,
    Gear = Equipment
}
