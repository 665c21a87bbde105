// A game played through the host, as a user types it: its own PlayerPrefs file, its commands, the errors it logged.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "knightspp-" + Guid.NewGuid() + ".json");
    readonly StringWriter output = new StringWriter(), errors = new StringWriter();
    readonly Commands commands;

    public Play(bool splash = false)
    {
        Environment.SetEnvironmentVariable("KNIGHTSPP_PREFS", prefs);
        Console.SetError(errors);
        commands = new Commands(output);
        UnityEngine.Random.seed = 7;
        Game.Boot(splash);
    }

    public string Errors { get { return errors.ToString(); } }

    /// <summary>Runs the command lines and returns what they printed.</summary>
    public string Do(params string[] lines)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string line in lines) commands.Run(line);
        return output.ToString().Substring(start);
    }

    public string Screen() { return Game.Describe(); }

    /// <summary>Quits and starts the program again on the same saves.</summary>
    public void Restart(bool splash = false)
    {
        Game.Quit();
        Game.Boot(splash);
    }

    public void Dispose()
    {
        Game.Quit();
        File.Delete(prefs);
    }
}
