using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A campaign: its world (places), its quests, where it starts and where a game over leads.
/// </summary>
public class Campaign : MonoBehaviour
{
    public List<Place> places;
    public List<Quest> quests;
    public string initialPlace;     //Place name
    public string gameOverPlace;    //Place name
    public Quest initialQuest;
    public Quest endQuest;
}
