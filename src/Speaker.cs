public enum Speaker
{
    Master,
    Player,
    Monster,
    NPCLeft,
    NPCRight,
    Npc = NPCLeft,
    MasterNpc = NPCRight,
    Party = Player,
    Enemy = Monster,
    MasterPlayer = Master
}
