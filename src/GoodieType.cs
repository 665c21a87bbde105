/// <summary>
/// Kinds of room goodie; each scene goodie object is named after its kind.
/// </summary>
public enum GoodieType
{
    DungeonMaster,
    Table,
    Door,
    Rug,
    Wall,
    Window,
    Floor,
    FurnitureLeft,
    FurnitureRight,
    Books,
    Pet,
    Objects,
    Drinks,
    Snacks
}
