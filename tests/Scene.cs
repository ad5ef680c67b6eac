/*
 * Gives each test class a shared base whose Dispose undoes the plug-in's patches and restores the
 * global state the tests change.
 */
using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FogColdControl.Tests
{
    /// <summary>The example's scene with the plug-in loaded; unloaded after each test.</summary>
    public abstract class Scene : Host, IDisposable
    {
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
