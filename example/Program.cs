// The start: plays the host's part and prints what the plug-in does and shows.
using System;
using BepInEx.Configuration;
using PEAKLib.ModConfig.Components;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Zorro.Settings.UI;
using static CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Runs the plug-in through a series of scripted scenes in one process and prints the numbers and
/// texts that result. Play works in stages that all use the Host's one scene: fog cold outside the
/// sphere, night cold, a guest's Cold, the fog's wait after a campfire, fog snapshots received as a
/// guest, a snowstorm zone's weather line, and the ModConfig menu. Each stage changes a setting or
/// the scene, advances time with Run at ten frames a second, and then reads statuses or HUD texts.
/// Later stages inherit state left by earlier ones, such as the ascent, the language and the fog
/// handler's fields, so the order of the stages matters.
/// </summary>
internal class Program : Host
{
    private static void Main()
    {
        new Program().Play();
    }

    private void Play()
    {
        // 500 units from the fog point at the origin is outside the sphere, whose size the handler
        // copies from its 400 every frame. The game's sphere check alone would therefore add
        // 0.0105 Cold a second, about 0.105 over these 10 s.
        Local.Center = new Vector3(0f, 0f, 500f);
        Run(10f);
        Console.WriteLine($"10 s outside the fog sphere, suppressed: Cold {Status(Local, Cold):0.0000}");
        Set("Suppress Fog Cold", false);
        Run(10f);
        Console.WriteLine($"10 s more: Cold {Status(Local, Cold):0.0000}");
        // As a skeleton, Chill turns the same rate into Injury at an eighth of it: 0.0105 / 8 is
        // about 0.0013 a second.
        Local.data.isSkeleton = true;
        Run(10f);
        Console.WriteLine($"10 s more as a skeleton: Injury {Status(Local, Injury):0.0000}");
        Set("Suppress Fog Cold", true);
        Run(10f);
        Console.WriteLine($"10 s more: Injury {Status(Local, Injury):0.0000}");
        // Cleared so that later stages measure Cold again rather than Injury.
        Local.data.isSkeleton = false;

        // The character moves back inside the sphere so that only night cold applies. Ascent 5 is
        // the lowest value for which Ascents.isNightCold holds, isDay 0 is full night, and the map
        // segment is still its default, Beach.
        Local.Center = Vector3.zero;
        Ascents.currentAscent = 5;
        DayNight.isDay = 0f;
        Run(10f);
        Console.WriteLine($"10 s of night on Beach at ascent 5: Cold {Status(Local, Cold):0.0000}, Ascents.isNightCold {Ascents.isNightCold}");
        Set("Night Cold", false);
        Run(10f);
        Console.WriteLine($"10 s more: Cold {Status(Local, Cold):0.0000}");

        // The guest is owned by actor 2 while Character.localCharacter stays the host's, so the
        // game's fog methods never chill it. It starts at 0.5 Cold so that any change made to it
        // shows.
        Character guest = AddCharacter("Guest", new Player { ActorNumber = 2 });
        guest.Center = new Vector3(0f, 0f, 500f);
        guest.refs.afflictions.AddStatus(Cold, 0.5f);
        for (int second = 1; second <= 3; second++)
        {
            Run(1f);
            Console.WriteLine($"Guest outside the sphere, {second} s: Cold {Status(guest, Cold):0.0000} after the host's pay-back");
        }

        // The game's own wait is cut to 5 s while Fog Delay is 10, so the HUD readings at 9 s and
        // 11 s fall either side of 10 s. With the mod off, the 6 s run passes the 5 s wait
        // instead.
        Handler.maxWaitTime = 5f;
        Set("Fog Delay", 10f);
        Set("Fog Speed", 2f);
        LightCampfire(Segment.Tropics);
        Run(9f);
        Hud("9 s after the campfire");
        Run(2f);
        Hud("11 s after the campfire");
        Set("Enable Mod", false);
        LightCampfire(Segment.Alpine);
        Run(6f);
        Console.WriteLine($"6 s after the next campfire, with the game's own wait of 5 s: fog moving {Handler.isMoving}");
        Set("Enable Mod", true);

        // As a guest, WaitToMove never starts the fog, because only the master client sends
        // StartMovingRPC. The loop instead feeds seven snapshots, one a second: 300, 298.5 and so
        // on down to 291.
        PhotonNetwork.LocalPlayer.IsMasterClient = false;
        for (int second = 0; second <= 6; second++)
        {
            Handler.RPCA_SyncFog(300f - 1.5f * second, true);
            Run(1f);
        }
        Hud("as a guest, after 7 of the master's snapshots losing 1.5 a second");
        // Restored so that later RPCs and waits run as the master again.
        PhotonNetwork.LocalPlayer.IsMasterClient = true;

        // The zone needs a PhotonView so that RPC reaches RPCA_ToggleWind on the same object at
        // once. The storm visual is made its child with the Snow type.
        WindChillZone zone = new GameObject("StormZone", typeof(PhotonView), typeof(WindChillZone)).GetComponent<WindChillZone>();
        GameObject storm = new GameObject("StormVisual", typeof(StormVisual));
        storm.GetComponent<StormVisual>().stormType = StormVisual.StormType.Snow;
        storm.transform.SetParent(zone.transform);
        zone.localCharacterInsideBounds = true;
        zone.GetComponent<PhotonView>().RPC("RPCA_ToggleWind", RpcTarget.All, true, Vector3.zero, 30f);
        Weather("as the snowstorm switches on");
        Run(5f);
        Weather("5 s later");
        zone.GetComponent<PhotonView>().RPC("RPCA_ToggleWind", RpcTarget.All, false, Vector3.zero, 20f);
        Weather("as it switches off");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
        Weather("in Chinese");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
        zone.localCharacterInsideBounds = false;
        Weather("outside the zone");

        // Both configs are passed in, so the menu gets a row for every entry of either and one tab
        // per distinct section. Float entries get a FloatSettingUI whose Setup makes the slider
        // whole-number.
        ModSettingsMenu menu = new GameObject("ModConfigMenu", typeof(ModSettingsMenu)).GetComponent<ModSettingsMenu>();
        ConfigFile otherMod = new ConfigFile();
        otherMod.Bind("General", "Other Float", 1f, "another mod's setting");
        menu.configs.Add(Plugin.Config);
        menu.configs.Add(otherMod);
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
        menu.ShowSettings();
        Menu(menu, "opened in Chinese");
        LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
        Menu(menu, "after switching to English");
        foreach (FloatSettingUI row in menu.GetComponentsInChildren<FloatSettingUI>())
            Console.WriteLine($"  {row.name}: 0.35 reads {row.GetFormattedString(0.35f)}, whole-number slider {row.slider.wholeNumbers}");
    }

    /// <summary>
    /// Light_Rpc is called directly because the campfire has no PhotonView. Passing true moves the
    /// map to next, and GoToSegment then resets the fog handler's wait, arrival and movement
    /// through SetFogOrigin.
    /// </summary>
    private static void LightCampfire(Segment next)
    {
        Campfire campfire = new GameObject("Campfire", typeof(Campfire)).GetComponent<Campfire>();
        campfire.advanceToSegment = next;
        campfire.Light_Rpc(true);
    }

    /// <summary>
    /// The cast of the parent needs every text to sit under a RectTransform, or it throws
    /// InvalidCastException.
    /// </summary>
    private static void Hud(string when)
    {
        Console.WriteLine($"HUD {when}:");
        foreach (TMP_Text text in HudTexts())
            Console.WriteLine($"  {text.text} at {text.rectTransform.anchoredPosition}, panel at {((RectTransform)text.transform.parent).anchoredPosition} x{text.transform.parent.localScale.x:0.00}");
    }

    private static void Weather(string when)
    {
        // One frame runs first, so that anything Update changes, such as after a toggle or a
        // language switch, shows in the line.
        Run(0.1f);
        TMP_Text line = WeatherLine();
        Console.WriteLine($"Weather line {when}: " + (line == null ? "(none)" : $"{line.text} at {line.rectTransform.anchoredPosition} x{line.transform.localScale.x:0.00}"));
    }

    private static void Menu(ModSettingsMenu menu, string when)
    {
        // One frame runs first, so that the rows and tabs reflect the language just set.
        Run(0.1f);
        Console.WriteLine($"ModConfig menu {when}:");
        Console.WriteLine("  rows: " + string.Join(", ", menu.m_spawnedCells.ConvertAll(cell => cell.m_text.text)));
        Console.WriteLine("  tabs: " + string.Join(", ", Array.ConvertAll(menu.GetComponentsInChildren<ModdedTABSButton>(), tab => tab.GetComponent<TMP_Text>().text)));
    }
}
