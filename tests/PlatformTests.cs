// The system panel, music, and the platform services (gold purchase, DLC, metrics, achievements, leaderboards).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Boomlagoon.JSON;
using ManagedSteam;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that change Steamworks.SteamInterface replace it with a new Steam in finally, so the next
/// test starts from a fresh object.
/// </summary>
public class PlatformTests
{
    // The test's own server on 127.0.0.1, with the host name mapped to it: answers answer(path), keeps "METHOD path body"
    sealed class Server : IDisposable
    {
        /// <summary>
        /// One listener per Server; its serving loop runs on a pool thread.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Written by the serving thread and read by the test thread, hence the concurrent queue.
        /// Each entry is the method, the path with its query, and the body, separated by spaces.
        /// </summary>
        public readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

        public Server(string host, Func<string, string> answer)
        {
            // A TCP socket bound to port 0 gets a free port from the system. The socket is then
            // freed so the HTTP listener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Environment.SetEnvironmentVariable("KNIGHTSPP_HOSTS", host + "=127.0.0.1:" + port);
            Task.Run(async () =>
            {
                // Serves one request at a time until the listener stops.
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes the pending wait throw, which ends the loop.
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    // The whole body is read before answering, so the recorded entry includes it.
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    received.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
                    // The answer is chosen by the path alone, without the query.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer(context.Request.Url.AbsolutePath));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends the written bytes as its body.
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Clearing the variable removes the mapping for later tests; closing the listener ends
            // the serving loop.
            Environment.SetEnvironmentVariable("KNIGHTSPP_HOSTS", null);
            listener.Close();
        }
    }

    /// <summary>
    /// Two offers: id 21 priced in USD and EUR, and id 22 in USD only, so a test sees both a price
    /// in the user's EUR and one in another currency.
    /// </summary>
    const string Catalogue = "{\"result\":\"OK\",\"offers\":[{\"key\":\"kopp.gold.1\",\"id\":21,\"prices\":{\"USD\":9.99,\"EUR\":7.99}},"
        + "{\"key\":\"kopp.gold.2\",\"id\":22,\"prices\":{\"USD\":14.99}}]}";

    static Server Publisher(string finalizeAnswer)
    {
        // Answers by the end of the path: userinfo gives EUR as the user's currency, the catalogue
        // path gives Catalogue, and inittxn succeeds. Any other path, such as finalizetxn, gets
        // finalizeAnswer.
        return new Server("services.publisher.example", path =>
            path.EndsWith("userinfo") ? "{\"result\":\"OK\",\"currency\":\"EUR\"}" :
            path.EndsWith("kopp") ? Catalogue :
            path.EndsWith("inittxn") ? "{\"result\":\"OK\"}" : finalizeAnswer);
    }

    // Requests run in real time: frames until the condition holds, at most 10 s
    static void Until(Play play, Func<bool> condition)
    {
        // Polls in 0.1 s game waits. After 10 s of wall time it returns without failing, and the
        // asserts that follow report the problem.
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < 10000) play.Do("wait 0.1");
    }

    static AudioSource Music()
    {
        // The music player is a private field of MediaLibrary, read by reflection. Its AudioSource
        // gives the clip, loop and volume.
        return ((GameObject)typeof(MediaLibrary).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MediaLibrary.Instance)).audio;
    }

    // A new game in slot 0 with two players, so the master's menu offers everything; the initial quest counts as done
    static void NewGameWithTwoPlayers(Play play)
    {
        play.NewGame();
        play.Seat(1);
        play.Seat(2);
        GameManager.Instance.AddQuestCompleted(GameManager.Instance.currentCampaign.initialQuest.name);
    }

    // A battle in the fields against the first monster offered
    static void Fight(Play play)
    {
        // The place is set and given two seconds to load before the master's battle menu is asked
        // for. The first listed monster is chosen, and the battle gets two seconds to start.
        GameManager.Instance.place = "Place_Fields";
        play.Do("wait 2");
        play.Master("Battle");
        play.Do("click Panel-Battle/nest/ListItem(Clone)#0", "click Panel-Battle/Button-Fight", "wait 2");
    }

    // The monsters are left with 1 HP and the players attack until the victory panel can be closed
    static void WinTheFight(Play play)
    {
        // With one HP each, any hit kills.
        foreach (Character monster in GameManager.Instance.monsters.Values) monster.hp = monster.hpTarget = 1;
        // At most four player turns, stopping once the victory panel shows.
        for (int turn = 0; turn < 4 && !play.Screen().Contains("Panel-Victory"); turn++)
        {
            play.Do("click Panel-PlayerBattle/Button-Attack");
            // After Attack, every monster slot is clicked, so whichever slot is living takes the
            // hit. The keys are copied first with ToList.
            foreach (int slot in GameManager.Instance.monsters.Keys.ToList()) play.Do("click Panel-Scene/MonsterSlot" + slot);
            play.Do("wait 3");
        }
        play.Do("wait 3");
    }

    // The shop's out-of-gold alert (Table_Big costs 200) offers to get gold
    static void OpenGetGold(Play play)
    {
        // With the starting 100 gold the purchase fails, and the alert offers the GetGold answer.
        play.Do("click Panel-Menu/Button-Shop", "click Panel-Shop/Button-NextCategory", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy");
        play.Answer("GetGold");
    }

    [Fact]
    public void SystemPanelVolumesAreKeptAndTheMasterComments()
    {
        using (var play = new Play())
        {
            // Music is set to 0.3 and sound to 0. Both changed, but only the music's comment
            // shows.
            play.Do("click Panel-Menu/Button-System", "slide Panel-System/Slider-Music 0.3", "slide Panel-System/Slider-Sound 0", "click Panel-System/Button-Close");
            Assert.Equal(0.3f, MediaLibrary.Instance.musicVolume);
            Assert.Equal(0f, MediaLibrary.Instance.soundVolume);
            Assert.DoesNotContain("Panel-System", play.Screen());
            Assert.Contains("A bit quieter, then.", play.Screen());   // the music went down: its chat wins over the sound's

            // The restart keeps the volumes chosen before it.
            play.Restart();
            play.Do("click Panel-Menu/Button-System", "slide Panel-System/Slider-Sound 0.5", "click Panel-System/Button-Close");
            Assert.Equal(0.3f, MediaLibrary.Instance.musicVolume);
            // Raising the sound from 0 gives the sound's comment.
            Assert.Contains("Now you can hear every sword swing.", play.Screen());
        }
    }

    [Fact]
    public void LanguageButtonAsksKeepsTheChoiceAndReloads()
    {
        using (var play = new Play())
        {
            GameManager before = GameManager.Instance;
            play.Do("click Panel-Menu/Button-System", "click Panel-System/Button-Spanish");
            // No keeps English and the same GameManager, so nothing was reloaded.
            play.Answer("No");
            Assert.Equal(LanguageCode.EN, Language.CurrentLanguage());
            Assert.Same(before, GameManager.Instance);

            play.Do("click Panel-System/Button-German");
            Assert.Contains("Change the language to [559911]German[000000]?", play.Screen());
            play.Answer("Yes");
            Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
            // Yes stores the choice under LangCode and reloads: a new GameManager and the title
            // menu.
            Assert.Equal("German", Crypt.Instance.getPlayerPrefs("LangCode"));
            Assert.NotSame(before, GameManager.Instance);
            Assert.Contains("[Panel-Menu/Button-NewGame]", play.Screen());

            play.Restart();
            // The choice survives a restart.
            Assert.Equal(LanguageCode.DE, Language.CurrentLanguage());
        }
    }

    [Fact]
    public void CloudButtonForgetsTheLoginOrElseReloads()
    {
        using (var play = new Play())
        {
            PlayerPrefs.SetString("paradoxEmail", "player@example.org");
            PlayerPrefs.SetString("paradoxPassword", "secret");
            GameManager before = GameManager.Instance;
            // With a stored login, the Cloud button deletes both keys and stays off without
            // reloading.
            play.Do("click Panel-Menu/Button-System", "click Panel-System/Button-Cloud");
            Assert.False(PlayerPrefs.HasKey("paradoxEmail"));
            Assert.False(PlayerPrefs.HasKey("paradoxPassword"));
            Assert.Contains("Your login was forgotten on this computer.", play.Screen());
            Assert.Contains("Cloud: off", play.Screen());
            Assert.Same(before, GameManager.Instance);

            play.Answer("Ok");
            // Without a stored login, the same button reloads the game to the title menu.
            play.Do("click Panel-System/Button-Cloud", "wait 1");
            Assert.NotSame(before, GameManager.Instance);
            Assert.Contains("[Panel-Menu/Button-NewGame]", play.Screen());
        }
    }

    [Fact]
    public void SaveAndExitLeavesTheGameForTheTitleMenu()
    {
        using (var play = new Play())
        {
            NewGameWithTwoPlayers(play);
            GameManager.Instance.place = "Place_Town";
            play.Do("wait 3", "click Panel-Master/Button-System");
            Assert.Contains("[Panel-System/Button-SaveAndExit]", play.Screen());
            play.Do("click Panel-System/Button-SaveAndExit");
            // Back on the title menu, with Continue offered and no players seated.
            Assert.True(GameManager.Instance.menuScreen);
            Assert.Contains("[Panel-Menu/Button-Continue]", play.Screen());
            Assert.Empty(GameManager.Instance.players);   // saved and off the table
            play.Do("wait 3");
            Transform background = ScreenHelper.Instance.GetScreen("Panel-Background").transform;
            // After three seconds the background holds only the room scene.
            Assert.Equal(new[] { "place_room(Clone)" }, background.Cast<Transform>().Select(t => t.name));   // the menu in the room
        }
    }

    [Fact]
    public void MusicFollowsThePlacesTheTavernAndBattleAtTheChosenVolumes()
    {
        using (var play = new Play())
        {
            // Volumes are set from the title menu first, so every later clip plays at them.
            play.Do("click Panel-Menu/Button-System", "slide Panel-System/Slider-Music 0.4", "slide Panel-System/Slider-Sound 0.5", "click Panel-System/Button-Close");
            NewGameWithTwoPlayers(play);
            Assert.Equal("music_closed-places", Music().clip.name);   // the room
            Assert.True(Music().isPlaying && Music().loop);
            Assert.Equal(0.4f, Music().volume);
            GameManager.Instance.place = "Place_Fields";
            play.Do("wait 2");
            Assert.Equal("music_open-places", Music().clip.name);

            play.Master("Map");
            play.Do("click Panel-Map/Panel-MapScroll/Scrollable/Nest/Town/icon", "click Panel-Map/Button-Travel");
            Assert.Equal(0.5f, GameObject.Find("effect_horse").audio.volume);   // an effect, at the sound volume
            // The journey takes six seconds; then the map is closed in town.
            play.Do("wait 6", "click Panel-Map/Button-Close");
            Assert.Equal("music_village", Music().clip.name);
            Assert.Equal(0.4f, Music().volume);
            play.Master("Inn");
            play.Do("click Panel-Rest/Button-Tavern");
            Assert.Equal("music_tavern", Music().clip.name);
            // Closing the tavern and the inn brings the village music back.
            play.Do("click Panel-Tavern/Button-Close", "click Panel-Rest/Button-Close", "wait 2");
            Assert.Equal("music_village", Music().clip.name);

            Fight(play);
            Assert.Equal("music_battle", Music().clip.name);
            WinTheFight(play);
            // The victory intro plays once, not looped.
            Assert.Equal("music_victory-intro", Music().clip.name);
            Assert.False(Music().loop);
            play.Do("click Panel-Victory/Button-Close", "wait 2");
            // The fields' music returns, since Fight set the place to the fields.
            Assert.Equal("music_open-places", Music().clip.name);
        }
    }

    [Fact]
    public void WithoutSteamGetGoldOnlyAlertsAndNothingIsAskedOrGiven()
    {
        using (var server = Publisher("{\"result\":\"OK\"}"))
        using (var play = new Play())
        {
            // No Steam is available here, so Get Gold only alerts.
            OpenGetGold(play);
            play.Do("wait 1");
            string screen = play.Screen();
            Assert.Contains("Gold can only be bought through Steam.", screen);
            Assert.DoesNotContain("Panel-GetGold", screen);
            // An authorization raised anyway gives no gold, and no request reaches the server.
            Steamworks.SteamInterface.User.RaiseMicroTxnAuthorizationResponse(555);
            play.Do("wait 1");
            Assert.Equal(100, GameManager.Instance.gold);
            Assert.Empty(server.received);
        }
    }

    [Fact]
    public void BuyingGoldFollowsThePublisherAndGivesThePackOnlyAfterTheFinalOK()
    {
        using (var server = Publisher("{\"result\":\"OK\"}"))
        using (var play = new Play())
        {
            // Made available only for this test; finally restores a fresh Steam object.
            Steamworks.SteamInterface.IsAvailable = true;
            try
            {
                GameManager.Instance.goodies.Find(g => g.name == "Objects_PiggyBank").Activate();   // +10% on bought gold
                OpenGetGold(play);
                // The pack buttons appear only after the userinfo and catalogue replies.
                Until(play, () => play.Screen().Contains("Button-Pack"));
                string screen = play.Screen();
                Assert.Contains("Price: EUR 7.99", screen);
                Assert.Contains("Price: USD 14.99", screen);   // no price in the user's currency

                play.Do("click Panel-GetGold/buttons/Button-Pack-1");
                // The third recorded request carries offer id 21, pack 1's offer.
                Until(play, () => server.received.Count >= 3);
                play.Do("wait 1");
                Assert.Contains("itemid[0]=21&", server.received.ToArray()[2]);
                Assert.Equal(100, GameManager.Instance.gold);   // asked, not yet authorized

                // Authorizing order 555 sends finalizetxn with that order id, and the gold comes
                // only after its OK.
                Steamworks.SteamInterface.User.RaiseMicroTxnAuthorizationResponse(555);
                Until(play, () => !play.Screen().Contains("Panel-GetGold"));
                Assert.EndsWith("finalizetxn appid=231740&orderid=555", server.received.Last());
                // 800 for pack 1, plus the piggy bank's 10%, which is 80.
                Assert.Equal(100 + 800 + 80, GameManager.Instance.gold);
                Assert.Contains("Thank you! Let the adventure go on.", play.Screen());
            }
            finally { Steamworks.SteamInterface = new Steam(); }
        }
    }

    [Fact]
    public void AFinalizeRefusedByThePublisherGivesNoGold()
    {
        using (var server = Publisher("{\"result\":\"ERROR\",\"errorMessage\":\"Declined\"}"))
        using (var play = new Play())
        {
            Steamworks.SteamInterface.IsAvailable = true;
            try
            {
                OpenGetGold(play);
                Until(play, () => play.Screen().Contains("Button-Pack"));
                // Pack 2 is bought; the server refuses the finalize step.
                play.Do("click Panel-GetGold/buttons/Button-Pack-2");
                Until(play, () => server.received.Count >= 3);
                Steamworks.SteamInterface.User.RaiseMicroTxnAuthorizationResponse(556);
                Until(play, () => !play.Screen().Contains("Panel-GetGold"));
                // The publisher's error message is shown, and gold stays 100.
                Assert.Contains("Publisher Server: Declined", play.Screen());
                Assert.Equal(100, GameManager.Instance.gold);
            }
            finally { Steamworks.SteamInterface = new Steam(); }
        }
    }

    [Fact]
    public void DeluxeEditionGivesItsGoodiesGuestPlaceAndGoldOnce()
    {
        // Set before Play starts, so the startup checks see the subscribed app.
        Steamworks.SteamInterface = new Steam { IsAvailable = true };
        Steamworks.SteamInterface.Apps.subscribedApps.Add(238650);
        try
        {
            using (var play = new Play())
            {
                string[] deluxe = { "Left_Tardis", "Books_ImprobabilityDrive", "Pet_Johnny5", "Wall_Future" };
                // The four goodies are active, the initial wall is not, the guest needs no quest,
                // and the place shows before any visit.
                Assert.All(deluxe, name => Assert.True(GameManager.Instance.goodies.Find(g => g.name == name).isActive));
                Assert.False(GameManager.Instance.goodies.Find(g => g.name == "Wall_Initial").isActive);
                Assert.Empty(GameLibrary.Instance.playersTypes.Find(c => c.name == "Player-SpecialGuest").questPreRequesite);
                Assert.False(GameLibrary.Instance.GetPlace("Place_Farmville").showOnlyAfterVisit);
                // 900 gold: 800 above the 100 a new game has.
                Assert.Contains("goldLabel: &900", play.Screen());
                // The app is recorded once as installed.
                Assert.Equal(new uint[] { 238650 }, Steamworks.SteamInterface.Apps.installedDLC);

                play.Restart();
                // An install event after the restart grants no more gold: still 900.
                Steamworks.SteamInterface.Apps.RaiseDlcInstalled(238650);
                play.Do("wait 1");
                Assert.Equal(900, GameManager.Instance.gold);
                Assert.All(deluxe, name => Assert.True(GameManager.Instance.goodies.Find(g => g.name == name).bought));
                Assert.Empty(GameLibrary.Instance.playersTypes.Find(c => c.name == "Player-SpecialGuest").questPreRequesite);
            }
        }
        finally { Steamworks.SteamInterface = new Steam(); }
    }

    [Fact]
    public void PreOrderGivesGoldOnceAndWithoutSteamNoDLCIsGiven()
    {
        using (var play = new Play())
        {
            Steamworks.SteamInterface.Apps.subscribedApps.Add(239240);   // subscribed, but Steam is not available
            // Without Steam the restart gives nothing: 100 gold, and the guest keeps its
            // prerequisites.
            play.Restart();
            Assert.Equal(100, GameManager.Instance.gold);
            Assert.NotEmpty(GameLibrary.Instance.playersTypes.Find(c => c.name == "Player-SpecialGuest").questPreRequesite);

            Steamworks.SteamInterface.IsAvailable = true;
            try
            {
                // With Steam, the first restart adds 800. A second restart leaves 900, and this
                // app never unlocks the guest.
                play.Restart();
                Assert.Equal(900, GameManager.Instance.gold);
                Assert.NotEmpty(GameLibrary.Instance.playersTypes.Find(c => c.name == "Player-SpecialGuest").questPreRequesite);
                play.Restart();
                Assert.Equal(900, GameManager.Instance.gold);
            }
            finally { Steamworks.SteamInterface = new Steam(); }
        }
    }

    [Fact]
    public void MetricsSendTheSessionAndGameEventsAsJson()
    {
        using (var server = new Server("api.telemetry.example", path => "{}"))
        using (var play = new Play())
        {
            // Waits for the first post sent at startup.
            Until(play, () => server.received.Count >= 1);
            play.Do("click Panel-Menu/Button-Shop", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy");   // Master_Yoga, 100
            // The restart ends one session and starts another; five posts are awaited in all.
            play.Restart();
            Until(play, () => server.received.Count >= 5);

            // Each entry is method, path and body, so the JSON begins at the first brace.
            JSONObject[] sent = server.received.Select(r => JSONObject.Parse(r.Substring(r.IndexOf('{')))).ToArray();
            Assert.All(server.received, r => Assert.StartsWith("POST /statistics/kopp ", r));
            Assert.All(sent, s => Assert.True(s.GetString("universe") == "steam" && s.GetString("game") == "kopp" && s.GetString("userid").Length > 0));
            Assert.Single(sent.Select(s => s.GetString("userid")).Distinct());   // one install, one id across the restart
            // Events are collected from every post's data array and matched as JSON text.
            string[] events = sent.SelectMany(s => s.GetArray("data")).Select(d => d.Obj.ToString()).ToArray();
            Assert.Contains(events, e => e.Contains("\"start-game\""));
            Assert.Contains(events, e => e.Contains("\"game-language\":\"en\""));
            Assert.Contains(events, e => e.Contains("\"RoomItemBought\""));
            Assert.Contains(events, e => e.Contains("\"GoldSpentWithRoom\":\"100\""));
            Assert.Contains(events, e => e.Contains("\"exit-game\""));
        }
    }

    [Fact]
    public void AchievementsAndLeaderboardsReachGameCenter()
    {
        // The binding's report lists are static, so they are cleared before the game starts.
        GameCenterBinding.reportedAchievements.Clear();
        GameCenterBinding.reportedScores.Clear();
        using (var play = new Play())
        {
            // |= keeps goodies that are already bought and marks every other goodie except
            // Master_Yoga, so buying it completes the set.
            foreach (Goodie goodie in GameManager.Instance.goodies) goodie.bought |= goodie.name != "Master_Yoga";
            play.Do("click Panel-Menu/Button-Shop", "click Panel-Shop/Button-Goodie-1", "click Panel-Shop/Button-Buy", "click Panel-Shop/Button-Close");   // a new master, the last goodie
            // Progress is reported as a percentage: 100 for the first master achievement, 20 for
            // the fifth.
            Assert.Contains(new System.Collections.Generic.KeyValuePair<string, float>("knightspp.achievement.master1", 100f), GameCenterBinding.reportedAchievements);
            Assert.Contains(new System.Collections.Generic.KeyValuePair<string, float>("knightspp.achievement.master5", 20f), GameCenterBinding.reportedAchievements);
            Assert.Contains("knightspp.achievement.allgoodies", GameCenterBinding.reportedAchievements.Select(a => a.Key));

            GameCenterBinding.reportedAchievements.Clear();
            play.Restart(splash: true);   // the splash syncs what was unlocked
            // The three unlocked achievements are reported again.
            Assert.Equal(3, GameCenterBinding.reportedAchievements.Count);
            // Eight seconds let the splash finish before a new game.
            play.Do("wait 8");

            Crypt.Instance.setPlayerPrefs("knightspp.leaderboard.monsters", "5");   // killed before
            NewGameWithTwoPlayers(play);
            Fight(play);
            WinTheFight(play);
            play.Do("click Panel-Victory/Button-Close", "wait 2");
            // The stored 5 plus this battle's kill make 6, which is reported and stored.
            Assert.Contains(new System.Collections.Generic.KeyValuePair<string, long>("knightspp.leaderboard.monsters", 6), GameCenterBinding.reportedScores);
            Assert.Equal("6", Crypt.Instance.getPlayerPrefs("knightspp.leaderboard.monsters"));
        }
    }
}
