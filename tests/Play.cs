// A game played through the host, as a user types it: its own PlayerPrefs file, its commands, the errors it logged.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance points the game at its own prefs file, redirects Console.Error and seeds
/// UnityEngine.Random. All three are process-wide, which is why the assembly attribute above makes
/// tests run one at a time.
/// </summary>
public sealed class Play : IDisposable
{
    /// <summary>
    /// A fresh Guid per instance, so saves left by one test are never read by another.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "knightspp-" + Guid.NewGuid() + ".json");
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();
    readonly Commands commands;

    public Play(bool splash = false)
    {
        // This is set before Commands and Boot run, so the booted game already sees this test's
        // file.
        Environment.SetEnvironmentVariable("KNIGHTSPP_PREFS", prefs);
        Console.SetError(errors);
        commands = new Commands(output);
        // A fixed seed makes the random draws repeat from run to run, which the exact balloon
        // texts the tests compare depend on.
        UnityEngine.Random.seed = 7;
        Game.Boot(splash);
    }

    /// <summary>A new game in slot 0 past the first quest, at that place, the master's menu closed, with players seated
    /// straight at those chairs (0 and 1 if none given): a Warrior, a Cleric, then the next type and class in turn.</summary>
    public static Play Party(string place = "Place_Fields", params int[] chairs)
    {
        var play = new Play();
        play.NewGame();
        GameManager game = GameManager.Instance;
        // With no chairs given, two players sit at chairs 0 and 1.
        chairs = chairs.Length > 0 ? chairs : new[] { 0, 1 };
        for (int i = 0; i < chairs.Length; i++)
            game.CreateNewPlayer(GameLibrary.Instance.playersTypes[i % 3], GameLibrary.Instance.playersClass[i % 2], chairs[i]);
        game.AddQuestCompleted(game.currentCampaign.initialQuest.name);
        game.place = place;
        ScreenHelper.Instance.GetScreen("Panel-Master").SetActiveRecursively(false);
        play.Do("wait 1");
        return play;
    }

    public string Errors { get { return errors.ToString(); } }

    /// <summary>Runs the command lines and returns what they printed.</summary>
    public string Do(params string[] lines)
    {
        // Only text printed by these lines is returned. If 120 characters were already written,
        // the result starts at index 120.
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines) commands.Run(line);
        return output.ToString().Substring(start);
    }

    public string Screen() { return Game.Describe(); }

    /// <summary>Starts a new game in that slot from the title menu.</summary>
    public void NewGame(int slot = 0)
    {
        Do("click Panel-Menu/Button-NewGame", "click Panel-NewGame/Button-Slot-" + slot, "wait 1");
    }

    /// <summary>Adds the player the new-player panel shows first at that chair, and waits for the player's chat line.</summary>
    public void Seat(int chair)
    {
        Do("click Panel-Scene/Chair" + chair, "click Panel-NewPlayer/Button-Add");
        Answer("Yes");
        Do("wait 5");
    }

    /// <summary>Opens the master's menu (key M) until it shows that button, and taps it.</summary>
    public void Master(string button)
    {
        // M toggles the menu, so it is pressed until the button is listed, at most 20 times. The
        // click below runs either way.
        for (int i = 0; i < 20 && !Screen().Contains("[Panel-Master/Button-" + button + "]"); i++) Do("key M");
        Do("click Panel-Master/Button-" + button);
    }

    /// <summary>Taps that button of the newest alert that has it.</summary>
    public void Answer(string button)
    {
        // The last match in Screen's text is taken as the newest alert. With no alert showing that
        // button, Last() throws.
        Match last = Regex.Matches(Screen(), @"\[(Alert-\d+/Button-" + button + @")\]").Last();
        Do("click " + last.Groups[1].Value);
    }

    /// <summary>The open alert's name, null if none (more than one is an error).</summary>
    public static string OpenAlert()
    {
        // SingleOrDefault throws when two alerts are open, so a stray second alert fails the test.
        return UnityEngine.Object.FindObjectsOfType<AlertWindow>().Select(a => a.name).SingleOrDefault();
    }

    /// <summary>How many of the item of that name the stash holds.</summary>
    public static int InStash(string name)
    {
        // Entries with the same name are added together, and an absent item gives 0.
        return GameManager.Instance.itemStash.Where(p => p.Key.name == name).Sum(p => p.Value);
    }

    /// <summary>Quits and starts the program again on the same saves.</summary>
    public void Restart(bool splash = false)
    {
        // The prefs variable and its file are left in place, so the new boot reads the same saves.
        Game.Quit();
        Game.Boot(splash);
    }

    public void Dispose()
    {
        // The game is quit before its prefs file is deleted.
        Game.Quit();
        File.Delete(prefs);
    }
}
