// The host's part and no more: makes the scene as the game does, adds the plug-in as BepInEx's
// chain-loader does, runs frames through the engine stand-in and prints what the plug-in does.
using System;
using FogColdControl;
using Photon.Pun;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        Character local = new GameObject("Local", typeof(PhotonView), typeof(CharacterAfflictions), typeof(Character))
            .GetComponent<Character>();
        Character.localCharacter = local;
        local.Center = new Vector3(0f, 0f, 500f);
        OrbFogHandler handler = new GameObject("OrbFog", typeof(PhotonView), typeof(OrbFogHandler)).GetComponent<OrbFogHandler>();
        handler.sphere = new GameObject("FogSphere", typeof(FogSphere)).GetComponent<FogSphere>();
        MapHandler map = new GameObject("Map", typeof(MapHandler)).GetComponent<MapHandler>();
        map.currentSegment = Segment.Beach;
        new GameObject("DayNight", typeof(DayNightManager));

        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        Run(10f);
        Console.WriteLine("Cold after 10 s outside the fog sphere: " + Status(local, CharacterAfflictions.STATUSTYPE.Cold));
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
