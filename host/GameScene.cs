// Stands in for the game's Unity scene ("Loading"): one GameObject per manager, the room with its chairs and
// monster slots, the HUD and status bar, and the UI root with every panel (Panels) and the content (Content).
using System.Collections.Generic;
using UnityEngine;

public static class GameScene
{
    const int Chairs = 5, MonsterSlots = 7, MiningSpots = 6;   // Mining.UpdateSpots fills only when 4 or more are empty

    public static void Create()
    {
        Build.Add<Camera>("Camera");
        Game.uiRoot = Build.Add<ScreenHelper>("UI Root").transform;
        Content.Fill(Build.Add<GameLibrary>("GameLibrary"));
        Build.Add<Crypt>("Crypt");
        Build.Add<SaveManager>("SaveManager");
        Build.Add<ChatManager>("ChatManager");
        Build.Add<BattleManager>("BattleManager");
        Build.Add<MetricsManager>("MetricsManager");
        Build.Add<DLCManager>("DLCManager");
        Score score = Build.Add<Score>("Score");
        score.identifier = new List<string> { "knightspp.leaderboard.level", "knightspp.leaderboard.monsters", "knightspp.leaderboard.campaign1" };
        MediaLibrary media = Build.Add<MediaLibrary>("MediaLibrary");
        media.musicVolume = media.soundVolume = 1;

        Transform scene = Build.Object("Panel-Scene", Game.uiRoot).transform;
        GameManager game = Build.Add<GameManager>("GameManager");
        for (int i = 0; i < Chairs; i++)
            game.chairs.Add(Build.Button(scene, "Chair" + i, "MasterManager", "Chair", i).gameObject);
        Build.Button(scene, "Master", "MasterManager", "ToggleMenu");   // tapping the master opens his menu
        for (int i = 0; i < MonsterSlots; i++)
        {
            GUIButton slot = Build.Button(scene, "MonsterSlot" + i, "BattleManager", "MonsterTap", i);
            slot.gameObject.AddComponent<UISprite>().enabled = false;
            slot.transform.localPosition = new Vector3(-288 + 96 * i, 200, 0);
            slot.gameObject.SetActive(false);   // BattleManager.AddMonster shows a slot when a monster takes it
            game.monsterSlots.Add(slot.gameObject);
        }

        MasterManager master = Build.Add<MasterManager>("MasterManager");
        master.master = Build.Add<Master>("Master", master.transform);
        StatusBar status = Build.Add<StatusBar>("Panel-StatusBar", Game.uiRoot);
        master.shopScreenBtn = Build.Button(status.transform, "Button-Shop", "MasterManager", "Shop");
        Build.Wire(status);

        Mining mining = Build.Add<Mining>("Mining");
        for (int i = 0; i < MiningSpots; i++)
        {
            GUIButton spot = Build.Button(mining.transform, "MiningSpot" + i, "Mining", "Mine", i);
            spot.gameObject.AddComponent<UISprite>();
            spot.gameObject.AddComponent<TweenColor>().enabled = false;
            UISpriteAnimation sparkle = spot.gameObject.AddComponent<UISpriteAnimation>();
            sparkle.namePrefix = "mining";
            sparkle.enabled = false;
            mining.miningSpots.Add(spot.gameObject);
        }

        HUD hud = Build.Add<HUD>("Panel-HUD", Game.uiRoot);
        for (int i = 0; i < Chairs; i++)
        {
            GameObject player = Build.Object("Player" + i, hud.transform);   // active, as HUD.Start finds its label; FixedUpdate hides it
            Build.Add<UISprite>("Background", player.transform);
            Build.Label(player.transform, "Level");
            foreach (string name in new[] { "Slider-Health", "Slider-Mana" }) Build.Add<UISlider>(name, player.transform);
            Build.Object("Dead", player.transform);
            Build.Object("LevelUp", player.transform);
            hud.playersHUD.Add(player);
            hud.experiencePlayersHUD.Add(Build.Add<UISlider>("Experience" + i, hud.transform).gameObject);
        }
        for (int i = 0; i <= MonsterSlots; i++)   // the last one: the boss's bar
        {
            GameObject monster = Build.Object("Monster" + i, hud.transform, false);
            Build.Add<UISlicedSprite>("Background", monster.transform).spriteName = "button";   // HUD marks elites and the acting monster on it
            foreach (string name in new[] { "Slider-Health", "Slider-HealthCurrent" }) Build.Add<UISlider>(name, monster.transform);
            hud.monstersHUD.Add(monster);
        }

        DrawBackground background = Build.Add<DrawBackground>("DrawBackground");
        Build.Add<Swipe>("Swipe");
        Panels.Build(media);
        Build.Wire(background);
    }
}
