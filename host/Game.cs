// Stands in for the Unity player with the game's scenes: registers them, starts the splash scene, and
// prints and finds what is on the screen.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Game
{
    /// <summary>
    /// Set when the game scene is built; paths in Find and Describe start at its children, so
    /// "UI_Root" never appears in a path.
    /// </summary>
    public static Transform uiRoot;

    /// <summary>A fresh player: the scenes registered, the saved prefs read, the splash scene running.</summary>
    public static void Boot(bool splash = true)
    {
        Engine.Reset();
        // Prefs are reloaded from storage, so a reboot sees what the last Quit saved.
        PlayerPrefs.Reload();
        // Loading and Credits both build the same game scene; every scene is registered before
        // LoadScene picks one.
        Engine.AddScene("Loading", GameScene.Create);
        Engine.AddScene("Splash", BuildSplash);
        Engine.AddScene("Credits", GameScene.Create);
        Content.Build();
        Engine.LoadScene(splash ? "Splash" : "Loading");
        // Half a second of game time lets the first scene start before the first command.
        Engine.Run(0.5f);
    }

    public static void Quit()
    {
        // Quit handlers run while the scene still exists, and prefs are saved only after
        // unloading, so what those handlers wrote is stored.
        foreach (Transform t in Object.FindObjectsOfType<Transform>()) t.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
        Engine.UnloadScene();
        PlayerPrefs.Save();
    }

    static void BuildSplash()
    {
        Transform root = Build.Object("UI Root").transform;
        SplashScreen splash = Build.Add<SplashScreen>("Splash", root);
        splash.gameObject.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Audio/music_splash", typeof(AudioClip));
        splash.logoBehold = Build.Object("LogoBehold", root);
        splash.logoParadox = Build.Object("LogoParadox", root);
        splash.logoBehold.AddComponent<UISpriteAnimation>().enabled = false;
        splash.logoParadox.AddComponent<UISpriteAnimation>().enabled = false;
    }

    static IEnumerable<Transform> Roots()
    {
        // Only active top-level objects count; an inactive root and everything under it are never
        // found or printed.
        return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy);
    }

    /// <summary>Names as typed: spaces become '_', and the n-th of same-named siblings gets '#n'.</summary>
    static string Segment(Transform t)
    {
        string name = t.name.Replace(' ', '_');
        if (t.parent == null) return name;
        Transform[] same = t.parent.Cast<Transform>().Where(c => c.name == t.name).ToArray();
        // The suffix is the index among same-named siblings, counted from 0. With three "Icon"
        // children the second prints as "Icon#1", while a unique name gets no suffix.
        return same.Length > 1 ? name + "#" + System.Array.IndexOf(same, t) : name;
    }

    static string PathOf(Transform t)
    {
        // The climb stops below uiRoot, so a panel's name is the first segment.
        return t.parent == null || t.parent == uiRoot ? Segment(t) : PathOf(t.parent) + "/" + Segment(t);
    }

    static Transform Child(Transform parent, string segment)
    {
        string[] parts = segment.Split('#');
        // Names are compared with spaces turned into '_', the inverse of Segment. With no '#',
        // index 0 is taken, and an index past the last sibling gives null.
        Transform[] same = parent.Cast<Transform>().Where(c => c.name.Replace(' ', '_') == parts[0]).ToArray();
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        return index < same.Length ? same[index] : null;
    }

    /// <summary>The active object at a path: from a panel of the UI root, or from a scene root.</summary>
    public static GameObject Find(string path)
    {
        string[] segments = path.Split('/');
        foreach (Transform root in Roots())
        {
            // Under uiRoot the first segment names a panel; any other root must itself match the
            // first segment.
            Transform found = root == uiRoot ? Child(root, segments[0]) : (Segment(root) == segments[0] ? root : null);
            for (int i = 1; i < segments.Length && found != null; i++) found = Child(found, segments[i]);
            // An inactive match does not end the search; the next root is tried.
            if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
        }
        return null;
    }

    static bool Clickable(Transform t)
    {
        // GetMethod also sees non-public OnClick methods, so any script that handles clicks makes
        // its object listed as a button.
        return t.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
    }

    /// <summary>Every active panel with its labels' texts, its buttons' and sliders' paths, then the scene's buttons.</summary>
    public static string Describe()
    {
        var text = new StringBuilder();
        foreach (Transform root in Roots())
        {
            // The UI root is split into its active panels, while any other root counts as one
            // panel.
            IEnumerable<Transform> panels = root == uiRoot ? root.Cast<Transform>().Where(p => p.gameObject.activeInHierarchy) : new[] { root };
            foreach (Transform panel in panels)
            {
                // Disabled or empty labels are left out, and line breaks print as " / " to keep
                // each label on one line.
                string[] labels = panel.GetComponentsInChildren<UILabel>().Where(l => l.enabled && !string.IsNullOrEmpty(l.text)).Select(l => "  " + l.name + ": " + l.text.Replace("\n", " / ")).ToArray();
                string[] buttons = panel.GetComponentsInChildren<Transform>().Where(Clickable).Select(b => "  [" + PathOf(b) + "]")
                    .Concat(panel.GetComponentsInChildren<UISlider>().Select(s => "  [" + PathOf(s.transform) + "] = " + s.sliderValue.ToString("0.00"))).ToArray();
                // Panels with nothing to show print no heading.
                if (labels.Length == 0 && buttons.Length == 0) continue;
                text.AppendLine(panel.name);
                foreach (string line in labels.Concat(buttons)) text.AppendLine(line);
            }
        }
        return text.ToString();
    }
}
