// The host's part and no more: makes the scene as the game does, adds the plug-in as BepInEx's
// chain-loader does, runs frames through the engine stand-in and prints what the plug-in does.
using System;
using BepInEx.Configuration;
using FogColdControl;
using PEAKLib.ModConfig.Components;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Zorro.Settings.UI;
using static CharacterAfflictions.STATUSTYPE;

internal static class Program
{
    private static Plugin _plugin;

    private static void Main()
    {
        Character local = AddCharacter("Local", PhotonNetwork.LocalPlayer);
        Character.localCharacter = local;
        local.Center = new Vector3(0f, 0f, 500f);
        OrbFogHandler handler = new GameObject("OrbFog", typeof(PhotonView), typeof(OrbFogHandler)).GetComponent<OrbFogHandler>();
        handler.sphere = new GameObject("FogSphere", typeof(FogSphere)).GetComponent<FogSphere>();
        MapHandler map = new GameObject("Map", typeof(MapHandler)).GetComponent<MapHandler>();
        map.currentSegment = Segment.Beach;
        foreach (Biome.BiomeType biome in new[] { Biome.BiomeType.Shore, Biome.BiomeType.Tropics, Biome.BiomeType.Alpine, Biome.BiomeType.Volcano })
            map.biomes.Add(biome);
        map.segments = map.biomes.ConvertAll(biome => new MapHandler.MapSegment { biome = biome }).ToArray();
        DayNightManager dayNight = new GameObject("DayNight", typeof(DayNightManager)).GetComponent<DayNightManager>();

        _plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        Run(10f);
        Console.WriteLine("10 s outside the fog sphere, suppressed: Cold " + Status(local, Cold));
        Set("Suppress Fog Cold", false);
        Run(10f);
        Console.WriteLine("10 s more, not suppressed: Cold " + Status(local, Cold));
        local.data.isSkeleton = true;
        Run(10f);
        Console.WriteLine("10 s more as a skeleton: Injury " + Status(local, Injury));
        Set("Suppress Fog Cold", true);
        Run(10f);
        Console.WriteLine("10 s more as a skeleton, suppressed: Injury " + Status(local, Injury));
        local.data.isSkeleton = false;

        local.Center = Vector3.zero;
        Ascents.currentAscent = 5;
        dayNight.isDay = 0f;
        Run(10f);
        Console.WriteLine("10 s of night on Beach at ascent 5: Cold " + Status(local, Cold) + ", Ascents.isNightCold " + Ascents.isNightCold);
        Set("Night Cold", false);
        Run(10f);
        Console.WriteLine("10 s more with Night Cold off: Cold " + Status(local, Cold));

        Character guest = AddCharacter("Guest", new Player { ActorNumber = 2 });
        guest.Center = new Vector3(0f, 0f, 500f);
        guest.refs.afflictions.AddStatus(Cold, 0.5f);
        for (int second = 1; second <= 3; second++)
        {
            Run(1f);
            Console.WriteLine($"Guest outside the sphere, {second} s: Cold {Status(guest, Cold)} after the host's pay-back");
        }

        handler.maxWaitTime = 5f;
        Set("Fog Delay", 10f);
        Set("Fog Speed", 2f);
        LightCampfire(Segment.Tropics);
        Run(9f);
        Orb(handler, "9 s after the campfire");
        Hud("as host, while the fog waits");
        Run(2f);
        Orb(handler, "11 s after the campfire");
        Hud("as host, while the fog moves");
        Set("Enable Mod", false);
        LightCampfire(Segment.Alpine);
        Run(6f);
        Orb(handler, "6 s after the next campfire, with the game's own wait of " + handler.maxWaitTime + " s");
        Set("Enable Mod", true);

        PhotonNetwork.LocalPlayer.IsMasterClient = false;
        for (int second = 0; second <= 6; second++)
        {
            handler.RPCA_SyncFog(300f - 1.5f * second, true);
            Run(1f);
        }
        Hud("as a guest, after 7 of the master's snapshots losing 1.5 a second");
        PhotonNetwork.LocalPlayer.IsMasterClient = true;

        WindChillZone zone = new GameObject("StormZone", typeof(PhotonView), typeof(WindChillZone)).GetComponent<WindChillZone>();
        GameObject storm = new GameObject("StormVisual", typeof(StormVisual));
        storm.GetComponent<StormVisual>().stormType = StormVisual.StormType.Snow;
        storm.transform.SetParent(zone.transform);
        zone.localCharacterInsideBounds = true;
        zone.GetComponent<PhotonView>().RPC("RPCA_ToggleWind", RpcTarget.All, true, Vector3.zero, 30f);
        Run(0.1f);
        Weather("as the snowstorm switches on");
        Run(5f);
        Weather("5 s later");
        zone.GetComponent<PhotonView>().RPC("RPCA_ToggleWind", RpcTarget.All, false, Vector3.zero, 20f);
        Run(0.1f);
        Weather("as it switches off");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
        Run(0.1f);
        Weather("in Chinese");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
        zone.localCharacterInsideBounds = false;
        Run(0.1f);
        Weather("outside the zone");

        ModSettingsMenu menu = new GameObject("ModConfigMenu", typeof(ModSettingsMenu)).GetComponent<ModSettingsMenu>();
        ConfigFile otherMod = new ConfigFile();
        otherMod.Bind("General", "Other Float", 1f, "another mod's setting");
        menu.configs.Add(_plugin.Config);
        menu.configs.Add(otherMod);
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
        menu.ShowSettings();
        Run(0.1f);
        Menu(menu, "opened in Chinese");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
        Run(0.1f);
        Menu(menu, "after switching to English");
        foreach (FloatSettingUI row in menu.GetComponentsInChildren<FloatSettingUI>())
            Console.WriteLine($"  {row.name}: 0.35 reads {row.GetFormattedString(0.35f)}, whole-number slider {row.slider.wholeNumbers}");
    }

    private static void LightCampfire(Segment next)
    {
        Campfire campfire = new GameObject("Campfire", typeof(Campfire)).GetComponent<Campfire>();
        campfire.advanceToSegment = next;
        campfire.Light_Rpc(true);
    }

    private static void Orb(OrbFogHandler handler, string when)
    {
        Console.WriteLine($"Orb fog {when}: {(handler.isMoving ? "moving" : "waiting")}, size {handler.currentSize:0.0}, speed {handler.speed}");
    }

    private static void Hud(string when)
    {
        Console.WriteLine("HUD " + when + ":");
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
        {
            foreach (TMP_Text text in canvas.GetComponentsInChildren<TMP_Text>())
            {
                Transform parent = text.transform.parent;
                Console.WriteLine($"  {text.text} at {text.rectTransform.anchoredPosition} in {parent.name} at {(parent as RectTransform)?.anchoredPosition} x{parent.localScale.x:0.00}");
            }
        }
    }

    private static void Weather(string when)
    {
        TMP_Text line = Array.Find(UnityEngine.Object.FindObjectsOfType<TMP_Text>(), text => text.transform.parent.GetComponent<Canvas>() != null);
        Console.WriteLine($"Weather line {when}: " + (line == null ? "(none)" : $"{line.text} at {line.rectTransform.anchoredPosition} x{line.transform.localScale.x:0.00}"));
    }

    private static void Menu(ModSettingsMenu menu, string when)
    {
        Console.WriteLine($"ModConfig menu {when}:");
        Console.WriteLine("  rows: " + string.Join(", ", menu.m_spawnedCells.ConvertAll(cell => cell.m_text.text)));
        Console.WriteLine("  tabs: " + string.Join(", ", Array.ConvertAll(menu.GetComponentsInChildren<ModdedTABSButton>(), tab => tab.GetComponent<TMP_Text>().text)));
    }

    private static Character AddCharacter(string name, Player owner)
    {
        GameObject gameObject = new GameObject(name, typeof(PhotonView), typeof(CharacterAfflictions));
        gameObject.GetComponent<PhotonView>().Owner = owner;
        return gameObject.AddComponent<Character>();
    }

    private static void Set(string key, object value)
    {
        _plugin.Config[key.StartsWith("UI") ? "HUD" : "Basic", key].BoxedValue = value;
        Console.WriteLine($"-- {key} set to {value}");
    }

    private static void Run(float seconds)
    {
        for (int frame = 0; frame < seconds * 10f; frame++) EngineLoop.Step(0.1f);
    }

    private static string Status(Character character, CharacterAfflictions.STATUSTYPE status)
    {
        return character.refs.afflictions.GetCurrentStatus(status).ToString("0.0000");
    }
}
