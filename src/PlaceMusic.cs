/// <summary>
/// Music picked by kind of place; a default value is Village.
/// </summary>
public enum PlaceMusic
{
    Village,
    OpenPlaces,
    ClosedPlaces
}
