// The host's part, shared by the example and the tests: the scene as the game makes it, the plug-in
// added as BepInEx's chain-loader adds it, and frames run through the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using FogColdControl;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class Host
{
    public readonly Character Local;
    public readonly OrbFogHandler Handler;
    public readonly MapHandler Map;
    public readonly DayNightManager DayNight;
    public readonly Plugin Plugin;

    public Host()
    {
        Local = AddCharacter("Local", PhotonNetwork.LocalPlayer);
        Character.localCharacter = Local;
        Handler = new GameObject("OrbFog", typeof(PhotonView), typeof(OrbFogHandler)).GetComponent<OrbFogHandler>();
        Handler.sphere = new GameObject("FogSphere", typeof(FogSphere)).GetComponent<FogSphere>();
        Map = new GameObject("Map", typeof(MapHandler)).GetComponent<MapHandler>();
        Map.biomes.AddRange(new[] { Biome.BiomeType.Shore, Biome.BiomeType.Tropics, Biome.BiomeType.Alpine, Biome.BiomeType.Volcano });
        Map.segments = Map.biomes.Select(biome => new MapHandler.MapSegment { biome = biome }).ToArray();
        DayNight = new GameObject("DayNight", typeof(DayNightManager)).GetComponent<DayNightManager>();
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public static Character AddCharacter(string name, Player owner)
    {
        GameObject gameObject = new GameObject(name, typeof(PhotonView), typeof(CharacterAfflictions));
        gameObject.GetComponent<PhotonView>().Owner = owner;
        return gameObject.AddComponent<Character>();
    }

    /// <summary>Changes a setting as the config file or ModConfig would.</summary>
    public void Set(string key, object value)
    {
        Plugin.Config[key.StartsWith("UI") ? "HUD" : "Basic", key].BoxedValue = value;
        Console.WriteLine($"-- {key} set to {value}");
    }

    public static void Run(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds * 10f); frame++) EngineLoop.Step(0.1f);
    }

    public static float Status(Character character, CharacterAfflictions.STATUSTYPE status)
    {
        return character.refs.afflictions.GetCurrentStatus(status);
    }

    /// <summary>The texts on the plug-in's HUD canvas: the panel's modules, then the weather line.</summary>
    public static List<TMP_Text> HudTexts()
    {
        return UnityEngine.Object.FindObjectsOfType<Canvas>().SelectMany(canvas => canvas.GetComponentsInChildren<TMP_Text>()).ToList();
    }

    public static TMP_Text WeatherLine()
    {
        return HudTexts().Find(text => text.transform.parent.GetComponent<Canvas>() != null);
    }
}
