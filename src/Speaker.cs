/// <summary>
/// Speaker kinds: master, player, monster, or an NPC on the left or right.
/// </summary>
public enum Speaker
{
    Master,
    Player,
    Monster,
    NPCLeft,
    NPCRight
}
