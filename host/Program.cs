// The start: stands in for the Unity player. Boots the scenes and takes typed commands from standard input.
using System;

public static class Program
{
    public static void Main()
    {
        Game.Boot();
        UnityEngine.Engine.Run(8);
        var commands = new Commands(Console.Out);
        Console.WriteLine("Knights of Pen and Paper +1: type commands (click PATH, doubleclick PATH, drag PATH PATH, slide PATH VALUE, key KEYCODE, wait SECONDS, screen, quit).");
        string line;
        while ((line = Console.ReadLine()) != null && commands.Run(line)) { }
        Game.Quit();
    }
}
