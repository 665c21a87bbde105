// The game scene's panels as Unity's scene file held them: every Panel-* below the UI root with its script, the
// children its fields and FindChild paths name, and a button per method its buttons call; plus the UI prefabs the
// scripts instantiate (Panels.Prefabs). Only the background starts active (the scene builder makes Panel-Scene).
using System.Collections.Generic;
using UnityEngine;
using Make = Build;

public static partial class Panels
{
    /// <summary>Builds every panel under Game.uiRoot and the UI prefabs (MediaLibrary's, list items, map, Resources).</summary>
    public static void Build(MediaLibrary media)
    {
        // The prefabs come first because later builders store listItem, skillItem, tavernSlot and
        // orderIcon. Those fields stay null until Prefabs has run.
        Prefabs(media);

        // Made directly instead of through Make.Panel, so it has no script and stays active,
        // unlike the panels below.
        GameObject background = Make.Object("Panel-Background", Game.uiRoot);
        Sprite(Make.Object("Background_Room", background.transform).transform, "bg", "place_room");

        Menus();
        Table();
        Battle();
        Town();
        Travel();
        Quests();
        Rewards();
        Services();
    }

    // The title menu, the two save-slot panels, the master's menu, the chat's next button
    static void Menus()
    {
        // Like every Make.Panel here, this starts inactive.
        Make.Panel<MenuScreen>("Panel-Menu", p =>
        {
            p.continueBtn = Button(p, "Button-Continue", "Continue").gameObject;
            Buttons(p, "NewGame", "LoadGame", "Shop", "System");
        });

        // One script serves two panels: isOverride false builds Panel-LoadGame and true builds
        // Panel-NewGame.
        foreach (bool isOverride in new[] { false, true })
            Make.Panel<LoadGameScreen>(isOverride ? "Panel-NewGame" : "Panel-LoadGame", p =>
            {
                Modal(p);
                p.isOverride = isOverride;
                for (int i = 0; i < 3; i++)
                {
                    // The slot's value is its index 0 to 2, and its labels are children of the
                    // slot button.
                    GUIButton slot = Button(p, "Button-Slot-" + i, "ChooseButton", i);
                    p.labels.Add(Make.Label(slot.transform, "Label"));
                    p.labelsPlace.Add(Make.Label(slot.transform, "Label-Place"));
                    p.gamePlusBtns.Add(Button(p, "Button-GamePlus-" + i, "GamePlus", i).gameObject);
                }
                p.lastplayedGameIcon = Sprite(p.transform, "lastplayedGameIcon", "icon-lastplayed").gameObject;
                Buttons(p, "Close");
            });

        Make.Panel<MasterMainMenu>("Panel-Master", p =>
        {
            // Each pair is the field prefix on MasterMainMenu and the MasterManager method the
            // button calls.
            string[,] buttons =
            {
                { "battle", "Battle" }, { "map", "Map" }, { "camp", "Rest" }, { "inn", "Inn" }, { "quest", "Quest" },
                { "blacksmith", "Blacksmith" }, { "enchanter", "Enchanter" }, { "stash", "Stash" },
                { "resetPlayers", "ResetPlayers" }, { "system", "System" }, { "dungeon", "Dungeon" },
            };
            for (int i = 0; i < buttons.GetLength(0); i++)
            {
                string field = buttons[i, 0];
                // For example, "resetPlayers" gives "Button-ResetPlayers" and sets the fields
                // resetPlayersBtn and resetPlayersBtnShine.
                string name = "Button-" + char.ToUpper(field[0]) + field.Substring(1);
                // These buttons call MasterManager, not the panel's own script.
                GUIButton button = Make.Button(p.transform, name, "MasterManager", buttons[i, 1]);
                // GetField only finds public fields; a prefix with no matching field would make
                // SetValue fail.
                typeof(MasterMainMenu).GetField(field + "Btn").SetValue(p, button.gameObject);
                typeof(MasterMainMenu).GetField(field + "BtnShine").SetValue(p, Make.Object("Shine", button.transform));
            }
            p.tipTapOnChair = Make.Object("tipTapOnChair", p.transform);
            Make.Label(p.tipTapOnChair.transform, "Label", "Tap an empty chair to add a player");
        });

        // A plain inactive object with no script, so Make.Panel and Wire are not used.
        GameObject next = Make.Object("Panel-GoToNextChat", Game.uiRoot, false);
        Make.Button(next.transform, "Button-Next", "ChatManager", "GoToNextChat");
    }

    // What the master opens at the table: new player, the player's sheet, stash and items, the tavern, the strange guy
    static void Table()
    {
        Make.Panel<NewPlayerScreen>("Panel-NewPlayer", p =>
        {
            Modal(p);
            p.skillsBtns = SkillButtons(p);
            // The add button's UILabel sits on the button object itself.
            p.addButton = Button(p, "Button-Add", "AddSelectedPlayer").gameObject.AddComponent<UILabel>();
            // The part before '=' names the button and the part after is the callback, so
            // "NextCharacter=NextAvailableCharacter" makes Button-NextCharacter calling
            // NextAvailableCharacter.
            Buttons(p, "NextCharacter=NextAvailableCharacter", "PreviousCharacter=PreviousAvailableCharacter",
                "NextClass=NextAvailableClass", "PreviousClass=PreviousAvailableClass", "Close");
        });

        // Kept so PlayerOptions can list it as a tab.
        PlayerStash stash = Make.Panel<PlayerStash>("Panel-PlayerStash", p =>
        {
            p.playerSpecific = Make.Object("playerSpecific", p.transform);
            // Parented under playerSpecific, so these hide together with it.
            p.weapon = Button(p, "Button-Weapon", "SelectWeapon", parent: p.playerSpecific.transform).gameObject.AddComponent<UISprite>();
            p.armor = Button(p, "Button-Armor", "SelectArmor", parent: p.playerSpecific.transform).gameObject.AddComponent<UISprite>();
            for (int i = 0; i < 4; i++)
                p.playerSlots.Add(StashSlot(p, p.playerSpecific.transform, "Equip-" + i, 20 + i));
            for (int i = 0; i < 20; i++)
                p.stashSlots.Add(StashSlot(p, p.transform, "Slot-" + i, i));
            GUIButton trash = Button(p, "Trash", "Trash");   // StashItemDrag knows the drop target by this name
            p.trashCan = trash.gameObject.AddComponent<UISprite>();
            StashItemDrag drop = trash.gameObject.AddComponent<StashItemDrag>();
            drop.playerStash = p;
            // Index -1 marks the trash, as distinct from any slot.
            drop.index = -1;
        });

        PlayerUseItemScreen useItem = Make.Panel<PlayerUseItemScreen>("Panel-PlayerUseItem", p =>
        {
            GameObject window = Make.Object("Window", p.transform);   // hidden while a target is chosen
            window.AddComponent<Window>();
            p.nest = Make.Object("nest", window.transform);
            // This relies on Prefabs having set listItem already.
            p.listItemPrefab = listItem;
            Button(p, "Button-Cancel", "Cancel", parent: window.transform);
        });

        Make.Panel<PlayerOptions>("Panel-PlayerOptions", p =>
        {
            Modal(p);
            // The tab order matches the OpenTab values 0 and 1 given to the two buttons below.
            p.tabs.Add(stash.gameObject);
            p.tabs.Add(useItem.gameObject);
            p.stashBtn = Button(p, "Button-Stash", "OpenTab", 0).gameObject;
            p.useItemBtn = Button(p, "Button-UseItem", "OpenTab", 1).gameObject;
            Sprite(p.useItemBtn.transform, "Sprite", "icon-useitem");
            Buttons(p, "Close");
            // The sheet is built and wired as a panel of the UI root inside this setup. Since
            // mainScreen is set before PlayerOptions is wired, Wire leaves that field alone.
            PlayerSheet sheet = Make.Panel<PlayerSheet>("Panel-PlayerSheet", s =>
            {
                s.availableSkillBaloon = Make.Object("availableSkillBaloon", s.transform);
                s.availableSkillPointsLabel = Make.Label(s.availableSkillBaloon.transform, "availableSkillPointsLabel");
                s.upgradeSkillButton = Button(s, "Button-UpgradeSkill", "UpgradeSkill").gameObject;
                s.skillsBtns = SkillButtons(s);
                s.leftArrow = Button(s, "Button-PreviousPlayer", "PreviousPlayer").gameObject;
                s.rightArrow = Button(s, "Button-NextPlayer", "NextPlayer").gameObject;
            });
            // Moved under PlayerOptions, so its path becomes Panel-PlayerOptions/Panel-PlayerSheet
            // and it is shown and hidden with that panel.
            sheet.transform.parent = p.transform;
            p.mainScreen = sheet.gameObject;
        });

        Make.Panel<TavernScreen>("Panel-Tavern", p =>
        {
            Modal(p);
            p.selectedWindow = Make.Object("selectedWindow", p.transform);
            p.playerDescription = Make.Label(p.selectedWindow.transform, "playerDescription");
            // The four selection buttons sit in selectedWindow and call the tavern script by the
            // same names.
            foreach (string callback in new[] { "AddToGroup", "DeletePlayer", "ResetSkills", "OpenSheet" })
                Button(p, "Button-" + callback, callback, parent: p.selectedWindow.transform);
            p.slotPrefab = tavernSlot;
            for (int i = 0; i < 5; i++)
                p.removeBtns.Add(Button(p, "Button-Remove-" + i, "RemoveFromGroup", i).gameObject);
            p.tipGo = Make.Object("tipGo", p.transform);
            Make.Label(p.tipGo.transform, "Label", "The tavern is empty");
            Buttons(p, "Close");
        });

        Make.Panel<ResetPlayersScreen>("Panel-ResetPlayers", p =>
        {
            Modal(p);
            p.skillsBtn = Button(p, "Button-ResetSkills", "ResetSkills").gameObject;
            p.removeBtn = Button(p, "Button-RemovePlayer", "RemovePlayer").gameObject;
            p.cancelBtn = Button(p, "Button-Cancel", "Cancel").gameObject;
            p.closeBtn = Button(p, "Button-Close", "Close").gameObject;
        });
    }

    // Choosing monsters, the turn order, the acting player's choices
    static void Battle()
    {
        Make.Panel<BattleScreen>("Panel-Battle", p =>
        {
            Modal(p);
            p.listItemPrefab = listItem;
            Buttons(p, "Fight", "Close");
        });
        Make.Panel<BattleOrderScreen>("Panel-BattleOrder", p => p.iconPrefab = orderIcon);
        Make.Panel<PlayerBattleScreen>("Panel-PlayerBattle", p => Buttons(p, "Attack", "UseSkill", "UseItem", "Run"));
        Make.Panel<PlayerUseSkillScreen>("Panel-PlayerUseSkill", p =>
        {
            p.listItemPrefab = skillItem;
            Buttons(p, "Cancel");
        });
        Make.Panel<PlayerChooseTarget>("Panel-PlayerChooseTarget", p =>
        {
            Modal(p);   // a chair tapped while choosing only chooses (no resurrection offer, no sheet)
            Buttons(p, "Cancel");
        });
    }

    static void Modal(Component panel)
    {
        // Marks a panel as a modal window by adding a Window component.
        panel.gameObject.AddComponent<Window>();
    }

    static UISprite Sprite(Transform parent, string name, string spriteName = "")
    {
        UISprite sprite = Make.Add<UISprite>(name, parent);
        sprite.spriteName = spriteName;
        return sprite;
    }

    /// <summary>A button of the panel: callback sent to the panel's script.</summary>
    static GUIButton Button(Component panel, string name, string callback, float value = 0, string valueString = "", Transform parent = null)
    {
        // The target is the panel's object name, so the callback reaches the script on the object
        // named like the panel. The parent only changes where the button sits.
        return Make.Button(parent ?? panel.transform, name, panel.name, callback, value, valueString);
    }

    /// <summary>"Close" makes Button-Close; "Name=Callback" makes Button-Name.</summary>
    static void Buttons(Component panel, params string[] callbacks)
    {
        foreach (string entry in callbacks)
        {
            string[] parts = entry.Split('=');
            // The last part is the callback, so an entry without '=' uses its own name for both.
            Button(panel, "Button-" + parts[0], parts[parts.Length - 1]);
        }
    }

    /// <summary>The five skill buttons of the sheet and the new-player screen (passive first), an animated icon each.</summary>
    static List<GameObject> SkillButtons(Component panel)
    {
        var buttons = new List<GameObject>();
        for (int i = 0; i < 5; i++)
        {
            // Each skill button sends its index 0 to 4 as value.
            GUIButton button = Button(panel, "Button-Skill-" + i, "SelectSkill", i);
            Sprite(button.transform, "Icon").gameObject.AddComponent<UISpriteAnimation>().enabled = false;
            buttons.Add(button.gameObject);
        }
        return buttons;
    }

    /// <summary>A stash or equipment slot: its background, and the item sprite that is clicked and dragged.</summary>
    static GameObject StashSlot(PlayerStash stash, Transform parent, string name, int index)
    {
        GameObject slot = Make.Object(name, parent);
        Make.Add<UISlicedSprite>("Background", slot.transform).spriteName = "interface_stashshadow";
        UISprite sprite = Sprite(slot.transform, "Sprite");
        // The collider and drag script go on the item sprite, not the slot, so the sprite takes
        // clicks and drags.
        sprite.gameObject.AddComponent<BoxCollider>();
        StashItemDrag drag = sprite.gameObject.AddComponent<StashItemDrag>();
        drag.playerStash = stash;
        drag.index = index;
        // Only stash slots get a Count label; the equipment slots 20 to 23 have none.
        if (index < 20)
            Make.Label(slot.transform, "Count");
        return slot;
    }
}
