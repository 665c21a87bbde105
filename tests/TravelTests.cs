/*
 * Tests the map, the road between places, resting and mining through the same Play host, starting
 * from a party placed in a named place. Travel goes leg by leg along neighbour links: the first
 * Select on a marker shows the route and its price, a second Select sets off, and each leg costs
 * gold, may roll dice for an encounter and moves GameManager.place. extraLucky and
 * extraMiningChance are set so rolls pass or fail for sure, and a searched Random seed orders two
 * dice thrown in one frame. Parties here start with 100 gold.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Travel on the map, random encounters on the road, rest (camp and inn), mining.
public class TravelTests
{
    /// <summary>
    /// Path of the map's markers inside the scroll view; a place name and "/icon" are added to it.
    /// </summary>
    const string Nest = "Panel-Map/Panel-MapScroll/Scrollable/Nest/";

    // Selects a marker on the open map; a second call on the same marker travels
    static void Select(Play play, string placeName)
    {
        play.Do("click " + Nest + placeName + "/icon");
    }

    // Travels to a neighbour on the open map and waits until the arrival chat is over (a leg takes 4.5 seconds)
    static void Trip(Play play, string placeName)
    {
        Select(play, placeName);
        // The second Select on the same marker sets off.
        Select(play, placeName);
        play.Do("wait 10");
    }

    // A quest taken as the quest screen does; its opening chat clicked through
    static Quest StartQuest(Play play, string name)
    {
        Quest template = GameManager.Instance.currentCampaign.quests.Find(q => q.name == name);
        // Instantiate makes a copy so the campaign's template stays as it is; Unity names the copy
        // with a "(Clone)" suffix, so the name is set back for lookups by name.
        Quest quest = ((GameObject)Object.Instantiate(template.gameObject)).GetComponent<Quest>();
        quest.name = template.name;
        GameManager.Instance.currentQuest = quest;
        quest.Startup();
        play.Do("wait 2");
        // Stops when the Next button is gone or after 10 steps, so a longer chat cannot keep the
        // test looping.
        for (int i = 0; i < 10 && Game.Find("Panel-GoToNextChat/Button-Next") != null; i++)
            play.Do("click Panel-GoToNextChat/Button-Next", "wait 1");
        play.Do("click Panel-Quest/Button-Close");
        return quest;
    }

    static int LitPaths()
    {
        // A path counts as lit when its sprite is drawn opaque white.
        return Object.FindObjectsOfType<DotPath>().Count(p => p.GetComponent<UISprite>().color.Equals(new Color(1f, 1f, 1f, 1f)));
    }

    static string RestDescription()
    {
        return ScreenHelper.Instance.GetScreen("Panel-Rest").GetComponent<RestScreen>().description.text;
    }

    static Place Place(string name)
    {
        return GameLibrary.Instance.GetPlace(name);
    }

    [Fact]
    public void MapShowsThePlacesAndTravelsLegByLeg()
    {
        using var play = Play.Party("Place_Town");
        GameManager game = GameManager.Instance;
        game.extraLucky = 10;   // every roll passes: a quiet road
        play.Master("Map");
        string screen = play.Screen();
        // These four markers are on the map from the start.
        foreach (string shown in new[] { "Town", "Fields", "Forest", "Cave" })
            Assert.Contains("[" + Nest + shown + "/icon]", screen);
        Assert.DoesNotContain("Farmville", screen);   // only after a visit
        Assert.DoesNotContain("Lair", screen);        // not on the map
        // The map has three path lines.
        Assert.Equal(3, Object.FindObjectsOfType<DotPath>().Length);

        Select(play, "Forest");
        screen = play.Screen();
        Assert.Contains("placeNameLabel: Forest (", screen);
        Assert.Contains("(lv.3)", screen);
        Assert.Contains("&[000000]15", screen);   // 5 to the fields, 10 on to the forest
        // Two paths are lit: town to fields and fields to forest.
        Assert.Equal(2, LitPaths());

        Select(play, "Forest");
        // After the first leg: 100 - 5 = 95 at the fields.
        play.Do("wait 3");
        Assert.Equal("Place_Fields", game.place);
        Assert.Equal(95, game.gold);
        // After the second leg: 95 - 10 = 85 at the forest.
        play.Do("wait 6");
        Assert.Equal("Place_Forest", game.place);
        Assert.Equal(85, game.gold);
        Assert.Equal(3, game.campaignDuration);
        screen = play.Screen();
        Assert.DoesNotContain("Panel-Map", screen);
        Assert.Contains("You arrive at a place you have never seen before.", screen);
        play.Do("wait 2");
        // The forest's background has been loaded.
        Assert.NotNull(ScreenHelper.Instance.GetScreen("Panel-Background").transform.FindChild("place_forest(Clone)"));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.name == "music_open-places");
    }

    [Fact]
    public void TooLittleGoldGivesTheGetMoreGoldAlert()
    {
        using var play = Play.Party("Place_Town");
        // 10 is less than the 15 the trip to the forest costs.
        GameManager.Instance.gold = 10;
        play.Master("Map");
        Select(play, "Forest");
        Select(play, "Forest");
        play.Do("wait 5");
        Assert.Contains("[" + Play.OpenAlert() + "/Button-GetGold]", play.Screen());
        Assert.Equal("Place_Town", GameManager.Instance.place);
        Assert.Equal(10, GameManager.Instance.gold);
    }

    [Fact]
    public void StopHaltsTheTripAtTheNextPlace()
    {
        using var play = Play.Party("Place_Town");
        GameManager.Instance.extraLucky = 10;
        play.Master("Map");
        Select(play, "Forest");
        Select(play, "Forest");
        // Stop during the first leg halts the party at the fields, having paid only its 5.
        play.Do("click Panel-Map/Button-Stop", "wait 8");
        Assert.Equal("Place_Fields", GameManager.Instance.place);
        Assert.Equal(95, GameManager.Instance.gold);
        Assert.DoesNotContain("Panel-Map", play.Screen());
    }

    [Fact]
    public void AQuestPlaceOffTheMapTakesThePartyStraightThere()
    {
        using var play = Play.Party("Place_Town");
        // The map is opened with Quest_End running, and the party goes straight to Place_Lair.
        StartQuest(play, "Quest_End");
        play.Master("Map");
        Assert.Equal("Place_Lair", GameManager.Instance.place);
        Assert.DoesNotContain("Panel-Map", play.Screen());
    }

    [Fact]
    public void ALowRollOnTheRoadStartsABattleThenTheQuestArrives()
    {
        using var play = Play.Party("Place_Town");
        Quest hunt = StartQuest(play, "Quest_Hunt");
        GameManager.Instance.extraLucky = -20;   // every roll fails
        play.Master("Map");
        Select(play, "Fields");
        Select(play, "Fields");
        play.Do("wait 1");
        // With the party on the way to the fields the range shown is 5-20; extraLucky -20 makes
        // the roll fail, so a battle follows the arrival.
        Assert.Contains("labelChance: 5-20", play.Screen());
        play.Do("wait 4");
        Assert.Equal("Place_Fields", GameManager.Instance.place);
        Assert.DoesNotContain("Panel-Map", play.Screen());
        // Ok accepts the battle alert.
        play.Answer("Ok");
        play.Do("wait 2");
        Assert.True(MasterManager.Instance.battleMode);
        Assert.NotEmpty(GameManager.Instance.monsters);
        Assert.False(hunt.questAlert);
        // Up to 60 rounds; each player turn attacks the first living monster through its slot key.
        for (int i = 0; i < 60 && Game.Find("Panel-Victory") == null; i++)
        {
            if (Game.Find("Panel-PlayerBattle/Button-Attack") != null)
                play.Do("click Panel-PlayerBattle/Button-Attack",
                    "click Panel-Scene/MonsterSlot" + GameManager.Instance.monsters.First(m => !m.Value.isDead).Key);
            play.Do("wait 1");
        }
        play.Do("wait 3", "click Panel-Victory/Button-Close", "wait 2");
        Assert.True(hunt.questAlert);   // ArrivingAt: the wolves are here
    }

    [Fact]
    public void QuestsThatFightOnTheRoadSkipTheRoll()
    {
        using var play = Play.Party("Place_Town");
        // With Quest_Deliver running, no dice panel and no random battle alert appear for five
        // seconds on the road.
        StartQuest(play, "Quest_Deliver");
        GameManager.Instance.extraLucky = -20;
        play.Master("Map");
        Select(play, "Fields");
        Select(play, "Fields");
        for (int i = 0; i < 10; i++)
        {
            Assert.Null(Game.Find("Panel-RollDice"));
            Assert.Null(Game.Find("Panel-Map/Panel-MapScroll/Scrollable/RandomBattleAlert(Clone)"));   // no roll, no random battle
            play.Do("wait 0.5");
        }
        Assert.Equal("Place_Fields", GameManager.Instance.place);
        Assert.NotNull(Play.OpenAlert());   // the quest's own battle on the road
    }

    [Fact]
    public void TheEncounterThresholdFollowsPlaceAndPartyLevels()
    {
        using var play = Play.Party("Place_Fields");
        GameManager game = GameManager.Instance;
        game.extraLucky = 10;
        play.Master("Map");
        // Town has no monsters, so the trip there rolls nothing.
        Select(play, "Town");
        Select(play, "Town");
        for (int i = 0; i < 20; i++)
        {
            Assert.Null(Game.Find("Panel-RollDice"));   // no monsters in town, no roll
            play.Do("wait 0.5");
        }

        Place("Place_Fields").level = 30;   // far above the party: the most encounters, 10-20
        play.Master("Map");
        Select(play, "Fields");
        Select(play, "Fields");
        string screen = play.Screen();
        Assert.Contains("labelChance: 10-20", screen);
        Assert.Contains("spbonusLabel: +10", screen);   // the party's luck
        play.Do("wait 10");

        foreach (Character player in game.players.Values) player.level = 10;   // far above the forest: the fewest, 2-20
        play.Master("Map");
        Select(play, "Forest");
        Select(play, "Forest");
        Assert.Contains("labelChance: 2-20", play.Screen());
    }

    [Fact]
    public void TheMapFindsTheShortestPath()
    {
        using var play = Play.Party("Place_Town");
        // Linking Farmville and Cave both ways and marking Farmville visited opens a shorter
        // route.
        Place("Place_Farmville").nearbyPlaces.Add("Place_Cave");
        Place("Place_Cave").nearbyPlaces.Add("Place_Farmville");
        GameManager.Instance.AddPlaceVisited("Place_Farmville");
        play.Master("Map");
        Select(play, "Cave");
        Assert.Contains("&[000000]25", play.Screen());   // through the farm (10 + 15), not the fields and the forest (5 + 10 + 15)
        // Two paths are lit: town to farm and farm to cave.
        Assert.Equal(2, LitPaths());

        // Selecting the place the party is in shows no price and lights no path.
        Select(play, "Town");
        Assert.DoesNotContain("&[000000]", play.Screen());   // here already: no path, no price
        Assert.Equal(0, LitPaths());
    }

    [Fact]
    public void CampingRestsTheLivingForFree()
    {
        using var play = Play.Party("Place_Fields");
        GameManager game = GameManager.Instance;
        Character hurt = game.players[0], dead = game.players[1];
        // The hurt player starts at 3 HP and 0 MP.
        hurt.hpTarget = hurt.hp = 3;
        hurt.mpTarget = hurt.mp = 0;
        dead.isDead = true;
        dead.hpTarget = dead.hp = 0;
        play.Master("Camp");
        Assert.Contains("title: " + Language.Get("Rest_Camp_Title", "Interface"), play.Screen());
        Assert.DoesNotContain("Button-Tavern", play.Screen());   // the tavern is the inn's
        play.Do("click Panel-Rest/Button-Rest", "wait 2");
        // Camping adds half the maximum, rounded: 3 + round(maxHP x 0.5).
        Assert.Equal(3 + Mathf.RoundToInt(hurt.maxHP * 0.5f), hurt.hpTarget);
        Assert.Equal(Mathf.RoundToInt(hurt.maxMP * 0.5f), hurt.mpTarget);
        Assert.True(dead.isDead);
        // The dead player stays dead at 0 HP.
        Assert.Equal(0, dead.hpTarget);
        // Camping is free: gold stays at 100.
        Assert.Equal(100, game.gold);
        Assert.DoesNotContain("Panel-Rest", play.Screen());
    }

    [Fact]
    public void TheInnRestsEveryoneForGold()
    {
        using var play = Play.Party("Place_Town");
        GameManager game = GameManager.Instance;
        Character hurt = game.players[0];
        hurt.hpTarget = hurt.hp = 3;
        play.Master("Inn");
        // The inn costs the place level per player: 1 x 2 = 2.
        Assert.EndsWith("&[000000]2", RestDescription());   // level 1 town, two players
        play.Do("click Panel-Rest/Button-Rest", "wait 2");
        Assert.Equal(hurt.maxHP, hurt.hpTarget);
        // 100 - 2 = 98.
        Assert.Equal(98, game.gold);
    }

    [Fact]
    public void TheInnCostsThePlaceLevelPerPlayerAndRefusesAShortPurse()
    {
        using var play = Play.Party("Place_Town");
        GameManager game = GameManager.Instance;
        Place("Place_Town").level = 4;
        game.gold = 7;
        Character hurt = game.players[0];
        hurt.hpTarget = hurt.hp = 3;
        play.Master("Inn");
        // 4 x 2 = 8, one more than the 7 the party has.
        Assert.EndsWith("&[000000]8", RestDescription());
        play.Do("click Panel-Rest/Button-Rest");
        Assert.Contains("[" + Play.OpenAlert() + "/Button-GetGold]", play.Screen());
        Assert.Equal(3, hurt.hpTarget);
        Assert.Equal(7, game.gold);
    }

    [Fact]
    public void RestingWhenNobodyNeedsItOnlyChats()
    {
        using var play = Play.Party("Place_Town");
        play.Master("Inn");
        play.Do("click Panel-Rest/Button-Rest", "wait 1");
        string screen = play.Screen();
        // With nobody hurt, resting only chats and takes no gold.
        Assert.Contains("Nobody here needed to rest.", screen);
        Assert.DoesNotContain("Panel-Rest", screen);
        Assert.Equal(100, GameManager.Instance.gold);
    }

    [Fact]
    public void MiningASpotPutsAGrindstoneInTheStash()
    {
        using var play = Play.Party("Place_Town");
        GameManager game = GameManager.Instance;
        game.extraLucky = 10;
        play.Master("Map");
        Trip(play, "Fields");
        Mining mining = Object.FindObjectsOfType<Mining>()[0];
        // The indexes of the active spots; the first one is dug below.
        int[] spots = Enumerable.Range(0, mining.miningSpots.Count).Where(i => mining.miningSpots[i].active).ToArray();
        Assert.NotEmpty(spots);
        Assert.Contains("[Mining/MiningSpot" + spots[0] + "]", play.Screen());

        game.extraLucky = 0;
        game.extraMiningChance = 1;   // a sure find
        play.Do("click Mining/MiningSpot" + spots[0], "wait 1");
        Assert.NotNull(Game.Find("Panel-RollDice"));
        play.Do("wait 3");
        // Exactly one grindstone lands in the stash.
        Assert.Equal(1, game.itemStash[GameLibrary.Instance.GetItem("Grindstone")]);
        Assert.Contains("You dig out a grindstone.", play.Screen());
        // The dug spot turns inactive.
        Assert.False(mining.miningSpots[spots[0]].active);
    }

    [Fact]
    public void AFailedDigFindsNothingAndTheSpotsAreKeptForTheSavedGame()
    {
        using var play = Play.Party("Place_Town");
        GameManager game = GameManager.Instance;
        game.extraLucky = 10;
        play.Master("Map");
        Trip(play, "Fields");
        Mining mining = Object.FindObjectsOfType<Mining>()[0];
        int spot = mining.miningSpots.FindIndex(s => s.active);
        game.extraLucky = 0;
        game.extraMiningChance = -1;   // a sure miss
        play.Do("click Mining/MiningSpot" + spot, "wait 4");
        Assert.Empty(game.itemStash);
        Assert.Contains("Nothing but rocks.", play.Screen());
        bool[] left = mining.miningSpots.Select(s => s.active).ToArray();
        // At least one spot is still active, so the saved state has something to compare.
        Assert.Contains(true, left);

        // Restart and then Continue load the saved game.
        play.Restart();
        play.Do("click Panel-Menu/Button-Continue", "wait 3");
        Assert.Equal("Place_Fields", GameManager.Instance.place);
        Assert.Equal(left, Object.FindObjectsOfType<Mining>()[0].miningSpots.Select(s => s.active).ToArray());
    }

    [Fact]
    public void TwoSpotsDugAtOnceRollTheirOwnDice()
    {
        using var play = Play.Party("Place_Fields");
        Mining mining = Object.FindObjectsOfType<Mining>()[0];
        // The first two spots are forced active so both can be dug.
        mining.miningSpots[0].SetActiveRecursively(true);
        mining.miningSpots[1].SetActiveRecursively(true);
        GameManager.Instance.extraMiningChance = -0.2f;   // a find needs 10 or more on the dice
        // Searches seeds 0 to 99 for one whose first two Random.Range(1, 21) draws, each from 1 to
        // 20, are a hit then a miss; the lambda sets the seed itself for each try, and the outer
        // assignment resets the generator to the found seed, so the two clicks draw those same
        // numbers. First throws if no seed in the range fits.
        Random.seed = Enumerable.Range(0, 100).First(seed => { Random.seed = seed; return Random.Range(1, 21) >= 10 && Random.Range(1, 21) < 10; });
        mining.miningSpots[0].SendMessage("OnClick");     // both tapped in the same frame
        mining.miningSpots[1].SendMessage("OnClick");
        play.Do("wait 5");
        Assert.Equal(1, Play.InStash("Grindstone"));      // one find, one miss
    }
}
