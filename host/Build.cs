// The host's inspector: makes GameObjects with their scripts and fills the fields a scene or prefab would.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Build
{
    public static GameObject Object(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Object(name, parent, active).AddComponent<T>();
    }

    /// <summary>A panel of the UI root with its script; setup sets what the inspector would, then the rest is wired.</summary>
    public static T Panel<T>(string name, Action<T> setup = null, bool active = false) where T : Component
    {
        T panel = Add<T>(name, Game.uiRoot, active);
        setup?.Invoke(panel);
        Wire(panel);
        return panel;
    }

    /// <summary>Fills every empty GameObject or component field with a child named after the field.</summary>
    public static void Wire(Component owner)
    {
        for (Type t = owner.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(owner) as UnityEngine.Object) continue;
                if (f.FieldType == typeof(GameObject)) f.SetValue(owner, Object(f.Name, owner.transform));
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    f.SetValue(owner, f.FieldType == typeof(Transform) ? Object(f.Name, owner.transform).transform : Object(f.Name, owner.transform).AddComponent(f.FieldType));
            }
    }

    public static UILabel Label(Transform parent, string name, string text = "")
    {
        UILabel label = Add<UILabel>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>A clickable object: a GUIButton sending callback to target (a screen or object name; empty: its own object).</summary>
    public static GUIButton Button(Transform parent, string name, string target, string callback, float value = 0, string valueString = "")
    {
        GUIButton button = Add<GUIButton>(name, parent);
        button.gameObject.AddComponent<BoxCollider>();
        button.target = target;
        button.callback = callback;
        button.value = value;
        button.valueString = valueString;
        return button;
    }

    /// <summary>Makes an asset outside the running scene: no lifecycle until it is instantiated.</summary>
    public static GameObject Prefab(string name, Action<GameObject> setup = null)
    {
        bool was = Engine.creatingPrefabs;
        Engine.creatingPrefabs = true;
        try
        {
            GameObject go = Object(name);
            setup?.Invoke(go);
            return go;
        }
        finally { Engine.creatingPrefabs = was; }
    }
}
