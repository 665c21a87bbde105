// The game scene's panels, continued: town services, travel and dungeons, quests, battle results, gold and system.
using UnityEngine;
using Make = Build;

public static partial class Panels
{
    /// <summary>
    /// Builds the rest, blacksmith, enchanter and shop panels. Each builder lambda gets the new
    /// screen as p and stores the objects it makes in p's fields, so the screen can reach them
    /// later.
    /// </summary>
    static void Town()
    {
        // Rest and Close go to the panel itself. The tavern button is made with Make.Button and
        // sends its Tavern call to MasterManager instead.
        Make.Panel<RestScreen>("Panel-Rest", p =>
        {
            Modal(p);
            Buttons(p, "Rest", "Close");
            Make.Button(p.transform, "Button-Tavern", "MasterManager", "Tavern");   // the tavern opens over the inn
        });

        Make.Panel<BlacksmithScreen>("Panel-Blacksmith", p =>
        {
            Modal(p);
            // The animation is added on the sprite's own object and switched off at once, so the
            // blacksmith stays still until something enables it.
            p.blacksmither = Sprite(p.transform, "blacksmither", "interface_craft").gameObject.AddComponent<UISpriteAnimation>();
            p.blacksmither.enabled = false;
            // The screen keeps the sprites and the label added to these button objects. The
            // GUIButton on the same object still carries the click callback.
            p.itemAttackCurrent = Button(p, "Button-Weapon", "SelectWeapon").gameObject.AddComponent<UISprite>();
            p.itemDefenseCurrent = Button(p, "Button-Armor", "SelectArmor").gameObject.AddComponent<UISprite>();
            p.btnCraftLabel = Button(p, "Button-Craft", "Craft").gameObject.AddComponent<UILabel>();
            Buttons(p, "NextPlayer", "PreviousPlayer", "Improve=Upgrade", "Close");
        });

        Make.Panel<EnchanterScreen>("Panel-Enchanter", p =>
        {
            Modal(p);
            p.enchanterer = Sprite(p.transform, "enchanterer", "interface_enchanter_lvl01").gameObject.AddComponent<UISpriteAnimation>();
            p.enchanterer.enabled = false;
            // The enchanter's list lives in a subwindow, which holds listPanel (with its own
            // UIPanel) and the slider side by side; the item nest sits inside listPanel.
            p.subwindow = Make.Object("subwindow", p.transform);
            p.listPanel = Make.Add<UIPanel>("listPanel", p.subwindow.transform);
            p.nest = Make.Object("nest", p.listPanel.transform);
            p.slider = Make.Add<UISlider>("slider", p.subwindow.transform);
            // Slider events go to the panel object. Unlike the Slider helper below, no
            // functionName is set here.
            p.slider.eventReceiver = p.gameObject;
            p.slider.sliderValue = 0;
            // A z of -1 and a step of -60 in y match the spacing BattleScreen uses for its list
            // items.
            p.initialPosition = new Vector3(0, 100, -1);
            p.offset = new Vector3(0, -60, 0);
            p.listPrefab = enchanterItem;
            // Both tabs call ChangeTab and differ only by the value 0 or 1. The tabs, Stash and
            // Close are children of the subwindow, not of the panel.
            p.tabBtn0 = Button(p, "Button-Tab-0", "ChangeTab", 0, parent: p.subwindow.transform).gameObject.AddComponent<UISprite>();
            p.tabBtn1 = Button(p, "Button-Tab-1", "ChangeTab", 1, parent: p.subwindow.transform).gameObject.AddComponent<UISprite>();
            p.stashButton = Button(p, "Button-Stash", "Stash", parent: p.subwindow.transform).gameObject;
            Button(p, "Button-Close", "Close", parent: p.subwindow.transform);
        });

        Make.Panel<ShopScreen>("Panel-Shop", p =>
        {
            Modal(p);
            // The buy button keeps two handles: a label on the button object and a "Background"
            // sprite child.
            GUIButton buy = Button(p, "Button-Buy", "Buy");
            p.buyBtn = buy.gameObject.AddComponent<UILabel>();
            p.buyBtnBg = Sprite(buy.transform, "Background", "button");
            // The tip balloon is one object holding a background sprite and the description label,
            // so both move and show together.
            p.tipBaloon = Make.Object("tipBaloon", p.transform);
            Sprite(p.tipBaloon.transform, "Background", "baloon");
            p.goodieDescription = Make.Label(p.tipBaloon.transform, "goodieDescription");
            // Makes eight goodie buttons, each sending its index i to SelectGoodie. p.btns must
            // already be a list; since items are only appended, btns[i] belongs to button i.
            for (int i = 0; i < 8; i++)
            {
                GUIButton button = Button(p, "Button-Goodie-" + i, "SelectGoodie", i);
                ShopItem item = button.gameObject.AddComponent<ShopItem>();
                item.btnColor = button.gameObject.AddComponent<UIButtonColor>();
                item.background = Sprite(button.transform, "background", "button");
                item.sprite = Sprite(button.transform, "sprite");
                // Each item gets its own hourglass object holding the hourglass icon.
                item.hourglassPanel = Make.Object("hourglassPanel", button.transform);
                Sprite(item.hourglassPanel.transform, "Hourglass", "icon-hourglass");
                p.btns.Add(item);
            }
            Buttons(p, "NextCategory", "PreviousCategory", "Close");
        });
    }

    /// <summary>
    /// Builds the map and dungeon panels and the dice and dungeon outcome overlays.
    /// </summary>
    static void Travel()
    {
        Make.Panel<MapScreen>("Panel-Map", p =>
        {
            Modal(p);
            Make.Object("WindowBackground", p.transform);
            // Everything on the map that scrolls hangs under Scrollable, inside this object with
            // its own UIPanel: the nest, both corners and both markers.
            GameObject scroll = Make.Object("Panel-MapScroll", p.transform, false);
            scroll.AddComponent<UIPanel>();
            p.scrollable = Make.Object("Scrollable", scroll.transform).transform;
            Make.Object("Nest", p.scrollable);
            p.topLeft = Make.Object("topLeft", p.scrollable).transform;
            // The corners span a 640 by 400 area centred on Scrollable, with x from -320 to 320
            // and y from 200 down to -200.
            p.topLeft.localPosition = new Vector3(-320, 200, 0);
            p.bottomRight = Make.Object("bottomRight", p.scrollable).transform;
            p.bottomRight.localPosition = new Vector3(320, -200, 0);
            p.currPlaceMarker = Sprite(p.scrollable, "currPlaceMarker", "icon-currentplace").transform;
            p.selectedPlaceMarker = Sprite(p.scrollable, "selectedPlaceMarker", "icon-selectedplace").transform;
            // The clamp range is narrower in x: 350 wide (-175 to 175) and 400 high (-200 to 200).
            p.fromClamp = new Vector3(-175, -200, 0);
            p.toClamp = new Vector3(175, 200, 0);
            // These prefabs come from the shared static fields, read when this builder runs. The
            // dungeon panel below takes the same mapMarker.
            p.markerPrefab = mapMarker;
            p.dotPathPrefab = dotPath;
            p.horse = horse;
            p.randomBattleAlert = battleAlert;
            // The travel button carries its own background and label children. The screen keeps
            // its GameObject, as it does for Close and Stop.
            GUIButton travel = Button(p, "Button-Travel", "StartTravel");
            Sprite(travel.transform, "Background", "button");
            Make.Label(travel.transform, "Label");
            p.travelBtn = travel.gameObject;
            p.closeBtn = Button(p, "Button-Close", "Close").gameObject;
            p.stopBtn = Button(p, "Button-Stop", "Stop").gameObject;
        });

        Make.Panel<DungeonScreen>("Panel-Dungeon", p =>
        {
            Modal(p);
            // The dungeon corners sit on the panel itself, not on a scrolled child, and form a 300
            // by 300 square.
            p.topLeft = Make.Object("topLeft", p.transform).transform;
            p.topLeft.localPosition = new Vector3(-150, 150, 0);
            p.bottomRight = Make.Object("bottomRight", p.transform).transform;
            p.bottomRight.localPosition = new Vector3(150, -150, 0);
            p.currRoomArrow = Sprite(p.transform, "currRoomArrow", "icon-arrow").transform;
            p.foundKeyGo = Sprite(p.transform, "foundKeyGo", "icon-key").gameObject;
            p.mapIconPrefab = mapMarker;
            Buttons(p, "Exit", "Close");
        });

        // This panel and the treasure and dice panels are built without Modal.
        Make.Panel<DungeonRandomScreen>("Panel-DungeonRandom", p =>
        {
            // The four outcomes are plain labelled sprites, not buttons, so they send no callback.
            p.trap = Outcome(p.transform, "trap", "Trap");
            p.monster = Outcome(p.transform, "monster", "Monster");
            p.empty = Outcome(p.transform, "empty", "Empty");
            p.treasure = Outcome(p.transform, "treasure", "Treasure");
            p.shine = Sprite(p.transform, "shine", "shine").transform;
        });

        Make.Panel<DungeonTreasureScreen>("Panel-DungeonTreasure", p => Buttons(p, "Close"));

        Make.Panel<RollDiceScreen>("Panel-RollDice", p =>
        {
            p.dice = Sprite(p.transform, "dice", "dice");
            p.dice.gameObject.AddComponent<UISpriteAnimation>().enabled = false;
            p.shine = Sprite(p.transform, "shine", "shine").gameObject;
        });
    }

    /// <summary>
    /// Makes a sprite with the "button" image and a child label holding text, then returns the
    /// sprite for the caller to store.
    /// </summary>
    static UISprite Outcome(Transform parent, string name, string text)
    {
        UISprite sprite = Sprite(parent, name, "button");
        Make.Label(sprite.transform, "Label", text);
        return sprite;
    }

    static void Quests()
    {
        Make.Panel<QuestScreen>("Panel-Quest", p =>
        {
            Modal(p);
            // Every quest button is kept as a GameObject; only Complete gets a child label.
            p.closeBtn = Button(p, "Button-Close", "Close").gameObject;
            p.completedBtn = Button(p, "Button-Complete", "Complete").gameObject;
            Make.Label(p.completedBtn.transform, "Label");
            p.travelBtn = Button(p, "Button-Travel", "Travel").gameObject;
            p.battleBtn = Button(p, "Button-Battle", "Battle").gameObject;
            p.abandonBtn = Button(p, "Button-Abandon", "Abandon").gameObject;
            p.restartBtn = Button(p, "Button-Restart", "Restart").gameObject;
        });

        Make.Panel<QuestCreateScreen>("Panel-QuestCreate", p =>
        {
            Modal(p);
            // These four fields hold the arrow buttons' GameObjects.
            p.whatLabelNext = Button(p, "Button-WhatNext", "WhatNext").gameObject;
            p.whatLabelPrevious = Button(p, "Button-WhatPrevious", "WhatPrevious").gameObject;
            p.typeLabelNext = Button(p, "Button-TypeNext", "QuestTypeNext").gameObject;
            p.typeLabelPrevious = Button(p, "Button-TypePrevious", "QuestTypePrevious").gameObject;
            p.WithStar = Sprite(p.transform, "WithStar", "icon-star").gameObject;
            p.WithoutStar = Sprite(p.transform, "WithoutStar", "icon-nostar").gameObject;
            Buttons(p, "Create", "Cancel");
        });

        Make.Panel<QuestDoneScreen>("Panel-QuestDone", p => Buttons(p, "Close"));

        Make.Panel<CampaignComplete>("Panel-CampaignComplete", p =>
        {
            // The label gets its text here, at build time.
            p.descriptionLabel = Make.Label(p.transform, "descriptionLabel", "Campaign complete! Game+ is now available for this game.");
            Buttons(p, "Close");
        });

        // Cinematics gets only the panel, with no builder.
        Make.Panel<CinematicsScreen>("Panel-Cinematics");
    }

    static void Rewards()
    {
        // Victory and defeat have only a close button and no Modal. Game over is modal and offers
        // Continue and BuyGold.
        Make.Panel<VictoryScreen>("Panel-Victory", p => Buttons(p, "Close"));
        Make.Panel<DefeatScreen>("Panel-Defeat", p => Buttons(p, "Close"));
        Make.Panel<GameOverScreen>("Panel-GameOver", p =>
        {
            Modal(p);
            Buttons(p, "Continue", "BuyGold");
        });
    }

    static void Services()
    {
        Make.Panel<GetGoldScreen>("Panel-GetGold", p =>
        {
            Modal(p);
            p.buttons = Make.Object("buttons", p.transform);
            // Makes four packs under one "buttons" object. Pack i sends i to BuyGoldPack and gets
            // the product key "kopp.gold." + i, so kopp.gold.0 to kopp.gold.3, plus an empty Price
            // label.
            for (int i = 0; i < 4; i++)
            {
                GUIButton button = Button(p, "Button-Pack-" + i, "BuyGoldPack", i, parent: p.buttons.transform);
                ProductKey product = button.gameObject.AddComponent<ProductKey>();
                product.key = "kopp.gold." + i;
                product.button = button;
                product.priceTag = Make.Label(button.transform, "Price");
            }
            // Loading is a sibling of buttons, so the two groups can be shown apart.
            p.loading = Make.Object("loading", p.transform);
            Make.Label(p.loading.transform, "Label", "Loading...");
            Buttons(p, "Close");
        });

        Make.Panel<SystemScreen>("Panel-System", p =>
        {
            Modal(p);
            // The Slider helper routes both sliders' changes to the panel's OnChangeMusic and
            // OnChangeSound.
            p.musicSlider = Slider(p, "Slider-Music", "OnChangeMusic");
            p.soundSlider = Slider(p, "Slider-Sound", "OnChangeSound");
            // Like the tavern button, Save and Exit sends to MasterManager rather than to the
            // panel.
            p.exitButton = Make.Button(p.transform, "Button-SaveAndExit", "MasterManager", "SaveAndExit").gameObject;
            // The five language buttons share OnChangeLanguage and differ only by the valueString
            // they pass.
            p.enButton = Button(p, "Button-English", "OnChangeLanguage", valueString: "English").transform;
            p.ptButton = Button(p, "Button-Portuguese", "OnChangeLanguage", valueString: "Portuguese").transform;
            p.esButton = Button(p, "Button-Spanish", "OnChangeLanguage", valueString: "Spanish").transform;
            p.itButton = Button(p, "Button-Italian", "OnChangeLanguage", valueString: "Italian").transform;
            p.deButton = Button(p, "Button-German", "OnChangeLanguage", valueString: "German").transform;
            p.cloudBtn = Button(p, "Button-Cloud", "Cloud").gameObject.AddComponent<UILabel>();
            Buttons(p, "Close");
        });

        // Redeem code gets a bare object under Game.uiRoot, with no screen component and no
        // children.
        Make.Object("Panel-RedeemCode", Game.uiRoot, false);
    }

    /// <summary>
    /// Adds a UISlider named name under the panel and routes its events to the panel's object,
    /// calling function.
    /// </summary>
    static UISlider Slider(Component panel, string name, string function)
    {
        UISlider slider = Make.Add<UISlider>(name, panel.transform);
        slider.eventReceiver = panel.gameObject;
        slider.functionName = function;
        return slider;
    }
}
