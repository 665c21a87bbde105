/// <summary>
/// Seven kinds of quest; the default, zero, is Travel.
/// </summary>
public enum QuestType
{
    Travel,
    Slay,
    Collect,
    Battle,
    Deliver,
    Escort,
    Rescue
}
