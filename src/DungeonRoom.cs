using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DungeonRoom
{
    public Vector2 positionOnMap;       //0..1 inside the dungeon map
    public int roomType;                //0 not yet visited, >0 known, 5 a vendor
    public List<int> nearbyRooms = new List<int>();     //Indexes in Dungeon.rooms
    public bool isKey;
    public string bossName = string.Empty;              //A boss fights here (needs the key)
}
