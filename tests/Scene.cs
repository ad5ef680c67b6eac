using System;
using System.Collections.Generic;
using System.Linq;
using FogColdControl;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FogColdControl.Tests
{
    /// <summary>The scene as the example makes it, with the plug-in loaded; unloaded after each test.</summary>
    public abstract class Scene : IDisposable
    {
        protected readonly Character Local;
        protected readonly OrbFogHandler Handler;
        protected readonly MapHandler Map;
        protected readonly Plugin Plugin;

        protected Scene()
        {
            Local = AddCharacter("Local", PhotonNetwork.LocalPlayer);
            Character.localCharacter = Local;
            Handler = new GameObject("OrbFog", typeof(PhotonView), typeof(OrbFogHandler)).GetComponent<OrbFogHandler>();
            Handler.sphere = new GameObject("FogSphere", typeof(FogSphere)).GetComponent<FogSphere>();
            Map = new GameObject("Map", typeof(MapHandler)).GetComponent<MapHandler>();
            new GameObject("DayNight", typeof(DayNightManager));
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        protected static Character AddCharacter(string name, Photon.Realtime.Player owner)
        {
            GameObject gameObject = new GameObject(name, typeof(PhotonView), typeof(CharacterAfflictions));
            gameObject.GetComponent<PhotonView>().Owner = owner;
            return gameObject.AddComponent<Character>();
        }

        protected static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds * 10f); frame++) EngineLoop.Step(0.1f);
        }

        protected static float Status(Character character, CharacterAfflictions.STATUSTYPE status)
        {
            return character.refs.afflictions.GetCurrentStatus(status);
        }

        /// <summary>The texts that the plug-in shows on its HUD canvas.</summary>
        protected static List<TMP_Text> HudTexts()
        {
            return UnityEngine.Object.FindObjectsOfType<Canvas>()
                .SelectMany(canvas => canvas.GetComponentsInChildren<TMP_Text>()).ToList();
        }

        public void Dispose()
        {
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            EngineLoop.Reset();
            Character.AllCharacters.Clear();
            PhotonNetwork.LocalPlayer.IsMasterClient = true;
            PhotonNetwork.Time = 0d;
            Ascents.currentAscent = 0;
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
            Screen.width = 1920;
            Screen.height = 1080;
        }
    }
}
