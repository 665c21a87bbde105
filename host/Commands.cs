// The host's typed commands: NGUI's input (click, drag, slide), keys, waiting, and the screen printout.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class Commands
{
    readonly TextWriter output;

    public Commands(TextWriter output) { this.output = output; }

    /// <summary>Runs one command line; false on quit.</summary>
    public bool Run(string line)
    {
        // Only format, argument and index errors are caught. For example, "wait abc" fails in
        // float.Parse, "key" with no name fails at words[1], and an unknown key name fails in
        // Enum.Parse. Each prints "bad command" and returns true, so the loop goes on.
        try { return Execute(line); }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            output.WriteLine("bad command: " + line.Trim());
            return true;
        }
    }

    bool Execute(string line)
    {
        // Empty entries are dropped, so repeated spaces don't make empty words. A path can
        // therefore hold no spaces, which is why Game.Segment writes them as '_'.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "quit":
                return false;
            case "screen":
                // The screen printout returns at once and lets no game time pass.
                output.Write(Game.Describe());
                return true;
            case "wait":
                // With no number given, Number returns 1, so a bare "wait" runs one second.
                Engine.Run(Number(words, 1));
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                // Input commands break instead of returning, so they all reach the half-second run
                // at the end and the game reacts before the next command.
                break;
            case "click":
                Send(words, 1, "OnClick", null);
                break;
            case "doubleclick":
                Send(words, 1, "OnClick", null);
                // One frame passes between the two clicks.
                Engine.Frame();
                Send(words, 1, "OnClick", null);
                break;
            case "slide":
                UISlider slider = Find(words, 1)?.GetComponent<UISlider>();
                // With no value given, Number returns 1, so the slider goes to its full value.
                if (slider != null) slider.sliderValue = Number(words, 2);
                break;
            case "drag":
                GameObject from = Find(words, 1), to = Find(words, 2);
                if (from != null && to != null)
                {
                    // The drag is played as three messages: OnDrag on the source, OnDrop on the
                    // target with the source as argument, then OnPress(false) on the source to
                    // release it.
                    from.SendMessage("OnDrag", Vector2.zero, SendMessageOptions.DontRequireReceiver);
                    to.SendMessage("OnDrop", from, SendMessageOptions.DontRequireReceiver);
                    from.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                }
                break;
            default:
                output.WriteLine("unknown command: " + words[0]);
                // An unknown command lets no game time pass.
                return true;
        }
        Engine.Run(0.5f);
        return true;
    }

    static float Number(string[] words, int index)
    {
        // Invariant culture makes "0.5" parse the same under any locale; a missing word gives 1.
        return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : 1;
    }

    GameObject Find(string[] words, int index)
    {
        GameObject found = words.Length > index ? Game.Find(words[index]) : null;
        if (found == null) output.WriteLine("nothing active at " + (words.Length > index ? words[index] : "(no path)"));
        return found;
    }

    void Send(string[] words, int index, string message, object value)
    {
        GameObject target = Find(words, index);
        if (target == null) return;
        // Only a collider that exists and is disabled blocks the click; an object with no collider
        // still gets the message.
        if (target.collider != null && !target.collider.enabled) output.WriteLine("not clickable: " + words[index]);
        else target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
    }
}
