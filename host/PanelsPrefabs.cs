// The UI prefabs the game's scripts instantiate, as Unity's prefab files held them: MediaLibrary's popups, chat
// balloons and goodies, the list items and map pieces the panels reference, DrawBackground's fade sprite, and the
// Resources entries "Effects/<name>" and "Backgrounds/<name>" for every name the code and the content use.
using System.Collections.Generic;
using UnityEngine;
using Make = Build;

public static partial class Panels
{
    /// <summary>
    /// These are set by Prefabs and read by the panel builders in Panels, and are null before
    /// Prefabs runs.
    /// </summary>
    static GameObject listItem, skillItem, enchanterItem, tavernSlot, orderIcon, mapMarker, dotPath, horse, battleAlert;

    /// <summary>Effects the code names itself; the content's skills and items add theirs.</summary>
    static readonly string[] codeEffects = { "attack", "critical", "fireworks", "stun", "sleep", "vanish" };

    static void Prefabs(MediaLibrary media)
    {
        // The one font prefab whose UIFont the chat balloon's label uses.
        UIFont font = Make.Prefab("Font", go => go.AddComponent<UIFont>()).GetComponent<UIFont>();

        // false gives a single OK button and true gives Yes and No.
        media.panelAlert = Alert("Alert", false);
        media.panelQuestion = Alert("Question", true);
        media.panelAlertWithItem = Alert("AlertWithItem", false);
        // The item alert is a plain alert plus a Sprite-Item child.
        Sprite(media.panelAlertWithItem.transform, "Sprite-Item");
        media.panelAlertGetMoreGold = Make.Prefab("AlertGetMoreGold", go =>
        {
            AlertWindow alert = AlertLabels(go);
            alert.yesButton = Make.Button(go.transform, "Button-GetGold", "", "Yes");   // Helper sends GetMoreGold to MasterManager
            // Empty targets send Yes and No to the alert's own object.
            alert.noButton = Make.Button(go.transform, "Button-Close", "", "No");
        });

        media.panelChatBaloon = Make.Prefab("ChatBaloon", go =>
        {
            ChatBaloon baloon = go.AddComponent<ChatBaloon>();
            baloon.background = Make.Add<UISlicedSprite>("background", go.transform).transform;
            baloon.textLabel = Make.Label(go.transform, "textLabel");
            baloon.textLabel.font = font;
            baloon.textLabel.lineWidth = 240;
        });
        media.panelChatBaloonNPCLeft = NpcBaloon("ChatBaloonNPCLeft");
        // The left and right NPC balloons are built alike and differ only in name.
        media.panelChatBaloonNPCRight = NpcBaloon("ChatBaloonNPCRight");

        media.sceneGoodie = Make.Prefab("SceneGoodie", go => GoodieSprite(go.transform));
        media.sceneGoodieShine = Make.Prefab("SceneGoodieShine", go =>
        {
            GoodieSprite(go.transform);
            Sprite(Make.Object("Panel-Shine", go.transform).transform, "Shine", "shine");
        });
        media.questUpdateAlert = Make.Prefab("QuestUpdateAlert", go =>
        {
            Sprite(go.transform, "Sprite", "quest-update");
            Make.Label(go.transform, "Label", "Quest updated");
        });

        // The generic list item has an empty target and callback, which the screens that use it
        // set.
        listItem = ListItem("ListItem", "", "");
        // Skill list items call SelectSkill on Panel-PlayerUseSkill.
        skillItem = ListItem("ListItem-Skill", "Panel-PlayerUseSkill", "SelectSkill");
        enchanterItem = Make.Prefab("EnchanterListItem", go =>
        {
            ButtonOn(go, "Panel-Enchanter", "PurchaseItem");
            // Wire runs inside the prefab setup, so the children it makes for ItemEnchanterList's
            // empty fields are part of the prefab too.
            Make.Wire(go.AddComponent<ItemEnchanterList>());
        });
        tavernSlot = Make.Prefab("TavernSlot", go =>
        {
            ButtonOn(go, "Panel-Tavern", "SelectSlot");
            Sprite(go.transform, "charSprite");
            Sprite(go.transform, "classSprite");
        });
        orderIcon = Make.Prefab("BattleOrderIcon", go =>
        {
            go.AddComponent<UISprite>();
            Make.Label(go.transform, "Label");
        });
        mapMarker = Make.Prefab("MapMarker", go =>
        {
            UISprite icon = Sprite(go.transform, "icon");
            // The button is on the icon child, not on the marker's root.
            ButtonOn(icon.gameObject, "Panel-Map", "SelectPlace");
            Sprite(go.transform, "star", "icon-star");
        });
        dotPath = Make.Prefab("DotPath", go =>
        {
            go.AddComponent<UISprite>().spriteName = "dotpath";
            go.AddComponent<DotPath>();
        });
        horse = Make.Prefab("Horse", go =>
        {
            go.AddComponent<UISprite>().spriteName = "icon-horse1";
            go.AddComponent<UISpriteAnimation>().namePrefix = "icon-horse";
        });
        battleAlert = Make.Prefab("RandomBattleAlert", go => go.AddComponent<UISprite>().spriteName = "icon-battle");

        GameObject fade = Make.Prefab("FadeSprite", go => go.AddComponent<UISprite>().spriteName = "fade");
        // Only DrawBackground objects that exist at this moment get the fade sprite; one created
        // later would keep its own value.
        foreach (DrawBackground draw in Object.FindObjectsOfType<DrawBackground>())
            draw.fadeSprite = fade;

        // The code's effects are registered first. Since Effect skips names already registered,
        // content that reuses these names adds no second prefab.
        foreach (string name in codeEffects)
            Effect(name);
        // LabelEffect is registered directly: a label, without the sprite, animation and timer
        // Effect adds.
        Resources.Register("Effects/LabelEffect", Make.Prefab("LabelEffect", go => Make.Label(go.transform, "Label")));
        foreach (GameLibrary library in Object.FindObjectsOfType<GameLibrary>())
            FromContent(library);
    }

    /// <summary>Registers "Effects/name": a sprite that goes away by itself (Effect, DestroyOnTime).</summary>
    public static void Effect(string name)
    {
        // Empty names and names already in Resources are skipped, so each name is registered once
        // however often it comes up.
        if (string.IsNullOrEmpty(name) || Resources.Load("Effects/" + name, typeof(GameObject)) != null)
            return;
        Resources.Register("Effects/" + name, Make.Prefab(name, go =>
        {
            // The sprite name and the animation prefix are both the effect name, so "stun" plays
            // the frames whose names start with "stun".
            go.AddComponent<UISprite>().spriteName = name;
            go.AddComponent<UISpriteAnimation>().namePrefix = name;
            go.AddComponent<Effect>();
            go.AddComponent<DestroyOnTime>();
        }));
    }

    /// <summary>Registers "Backgrounds/name": a place's background, its picture on the child "bg".</summary>
    public static void Background(string name)
    {
        if (string.IsNullOrEmpty(name) || Resources.Load("Backgrounds/" + name, typeof(GameObject)) != null)
            return;
        // The picture is a child "bg" whose sprite name is the background's name.
        Resources.Register("Backgrounds/" + name, Make.Prefab(name, go => Sprite(go.transform, "bg", name)));
    }

    /// <summary>The backgrounds of the places and the effects of the skills and items the library holds.</summary>
    static void FromContent(GameLibrary library)
    {
        var skills = new List<Skill>();
        // A copy, so adding goodies, vendor items and class gear does not change the library's own
        // list.
        var items = new List<Item>(library.items);
        items.AddRange(library.goodies);
        foreach (Campaign campaign in library.campaigns)
            foreach (Place place in campaign.places)
            {
                Background(place.backgroundImage);
                // Only dungeons add vendor items.
                if (place is Dungeon)
                    items.AddRange(((Dungeon)place).vendorItems);
            }
        foreach (Character c in library.playersTypes)
            skills.Add(c.passiveSkill);
        foreach (Character c in library.monstersTypes)
        {
            skills.Add(c.passiveSkill);
            if (c is MonsterCharacter)
                skills.AddRange(((MonsterCharacter)c).monsterSkills);
        }
        foreach (CharacterClass c in library.playersClass)
        {
            skills.AddRange(c.skills);
            items.AddRange(c.listWeapons);
            items.AddRange(c.listArmors);
        }
        // Count is read on every pass, so callback skills appended during the loop are visited
        // too. For example, if skill A's callbackSkill holds skill B, B is added at the end and
        // its effect registered, then B's own callback.
        for (int i = 0; i < skills.Count; i++)
        {
            // Null entries are skipped, such as a missing passive skill or a callback object
            // without a Skill.
            if (skills[i] == null)
                continue;
            Effect(skills[i].effect);
            if (skills[i].callbackSkill != null)
                skills.Add(skills[i].callbackSkill.GetComponent<Skill>());
        }
        foreach (Item item in items)
            if (item != null)
                Effect(item.buffEffectName);
    }

    static GameObject Alert(string name, bool question)
    {
        return Make.Prefab(name, go =>
        {
            AlertWindow alert = AlertLabels(go);
            if (question)
            {
                alert.yesButton = Make.Button(go.transform, "Button-Yes", "", "Yes");
                alert.noButton = Make.Button(go.transform, "Button-No", "", "No");
            }
            else
                alert.okButton = Make.Button(go.transform, "Button-Ok", "", "Close");
        });
    }

    static AlertWindow AlertLabels(GameObject go)
    {
        AlertWindow alert = go.AddComponent<AlertWindow>();
        alert.titleLabel = Make.Label(go.transform, "Label-Title");
        alert.textLabel = Make.Label(go.transform, "Label-Text");
        return alert;
    }

    static GameObject NpcBaloon(string name)
    {
        return Make.Prefab(name, go =>
        {
            ChatBaloonNPC baloon = go.AddComponent<ChatBaloonNPC>();
            baloon.background = Make.Add<UISlicedSprite>("background", go.transform).transform;
            baloon.sprite = Sprite(go.transform, "sprite");
            baloon.textLabel = Make.Label(go.transform, "textLabel");
        });
    }

    /// <summary>A goodie in the room: its sprite at "Panel-Sprite/Sprite", animated for the dungeon master.</summary>
    static void GoodieSprite(Transform parent)
    {
        UISprite sprite = Sprite(Make.Object("Panel-Sprite", parent).transform, "Sprite");
        // The goodie's animation starts disabled.
        sprite.gameObject.AddComponent<UISpriteAnimation>().enabled = false;
    }

    /// <summary>A line of a list: its button, an "Icon" and a label; target and callback empty when the screen sets them.</summary>
    static GameObject ListItem(string name, string target, string callback)
    {
        return Make.Prefab(name, go =>
        {
            ButtonOn(go, target, callback);
            // The list icon's animation starts disabled, and its sprite name is left empty.
            Sprite(go.transform, "Icon").gameObject.AddComponent<UISpriteAnimation>().enabled = false;
            Make.Label(go.transform, "Label");
        });
    }

    static GUIButton ButtonOn(GameObject go, string target, string callback)
    {
        GUIButton button = go.AddComponent<GUIButton>();
        // The collider matches what Build.Button adds. The value and valueString stay at their
        // defaults.
        go.AddComponent<BoxCollider>();
        button.target = target;
        button.callback = callback;
        return button;
    }
}
