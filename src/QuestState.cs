/// <summary>
/// Five quest states; a field left unset reads as Started.
/// </summary>
public enum QuestState
{
    Started,
    Completed,
    Delivered,
    Failed,
    Restart
}
