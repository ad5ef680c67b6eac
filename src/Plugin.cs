/*
 * Makes the game's fog and cold adjustable through a BepInEx plug-in. Its Harmony patches report
 * game events to it and veto game behaviour, and its per-frame Update applies night cold, refunds
 * guests' fog cold, drives the orb fog, redraws the HUD and the storm warning, and relocalizes the
 * ModConfig menu, in that order. Fog cold on the local character is stopped by skipping
 * Fog.MakePlayerCold, and by a static nesting counter that marks fog code as running so the
 * AddStatus prefix can drop the matching status. As host, the fog cold estimated for each guest is
 * summed in a ledger and subtracted through an RPC once a second; the game's orb-fog wait is
 * skipped and replaced by a Fog Delay countdown and a forced Fog Speed, while guests estimate the
 * speed from the host's size snapshots. The static helper classes reject NaN, infinite or
 * out-of-range input by returning false or zero, and the ModConfig patches find their targets by
 * reflection, so nothing is patched when that library is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;

namespace FogColdControl
{
    /// <summary>
    /// Storm kinds the weather line can name; None stands for a zone whose StormVisual is missing
    /// or of another type, and WeatherWarningText.TryFormat refuses it, which hides the line.
    /// </summary>
    internal enum WeatherHazardKind
    {
        None,
        Wind,
        Snow,
        Rain
    }

    /// <summary>
    /// The soft dependency lets the plug-in load without ModConfig; the ModConfig patch classes
    /// then resolve no targets, and their Prepare methods skip them.
    /// </summary>
    [BepInPlugin(PluginGuid, "Fog&ColdControl", "1.0.0")]
    [BepInDependency(ModConfigPatchTypes.ModConfigAssemblyName, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "com.fogcoldcontrol";

        /// <summary>
        /// Set in Awake; the static helpers called from the patches check it for null, so they do
        /// nothing if a patched method runs before the plug-in exists.
        /// </summary>
        internal static Plugin Instance;

        private ConfigEntry<bool> _enableMod;
        private ConfigEntry<bool> _suppressFogCold;
        private ConfigEntry<bool> _nightCold;
        private ConfigEntry<float> _fogSpeed;
        private ConfigEntry<float> _fogDelay;
        private ConfigEntry<float> _uiX;
        private ConfigEntry<float> _uiY;
        private ConfigEntry<float> _uiScale;

        /// <summary>
        /// Nesting count of fog code running on this client, raised by the MakePlayerCold and
        /// SetSharderVars prefixes and lowered by their finalizers; while it is above zero,
        /// AddStatus for the local character's fog status can be blocked. It is static because the
        /// patch classes are static.
        /// </summary>
        private static int _fogStatusDepth;
        /// <summary>
        /// Host-side fog cold owed to each guest, keyed by Photon actor number and paid out by
        /// PayBackGuestFogCold.
        /// </summary>
        private readonly StatusCompensationLedger _fogColdLedger = new StatusCompensationLedger();
        /// <summary>
        /// Seconds gathered toward the next once-a-second refund; it is reset to zero, not reduced
        /// by one, when a send happens.
        /// </summary>
        private float _fogColdSendTimer;
        /// <summary>
        /// Cached lazily by FindVerticalFog; Unity's null check on a destroyed object makes the
        /// next call search again.
        /// </summary>
        private Fog _verticalFog;
        /// <summary>
        /// The last OrbFogHandler reported by the Start, SetFogOrigin or RPC_InitFog patches;
        /// ControlOrbFog drives only this one.
        /// </summary>
        private OrbFogHandler _fogHandler;
        /// <summary>
        /// The currentID of the last reported handler, -1 before any report; a different ID
        /// restarts the delay countdown and the guest speed samples.
        /// </summary>
        private int _fogOrigin = -1;
        /// <summary>
        /// Seconds of waiting, counted only while players are not resting, toward Fog Delay; zeroed
        /// on a new fog origin, on a lit campfire and when the fog is started.
        /// </summary>
        private float _fogDelayTimer;
        /// <summary>
        /// Speed estimate built on guests from the host's fog snapshots, since a guest's own
        /// handler speed is not what the host sets.
        /// </summary>
        private readonly FogSpeedSamples _guestFogSpeed = new FogSpeedSamples();
        /// <summary>
        /// Bottom-left-anchored container of the HUD modules; it is scaled and moved as a whole by
        /// PlaceHud.
        /// </summary>
        private RectTransform _hudPanel;
        private readonly List<TextMeshProUGUI> _hudModules = new List<TextMeshProUGUI>();
        /// <summary>
        /// The storm warning sits directly on the canvas, outside the panel, so the HUD scale and
        /// position do not affect it.
        /// </summary>
        private TextMeshProUGUI _weatherLine;
        /// <summary>
        /// Only the zone from the most recent wind toggle is kept; a later toggle in another zone
        /// replaces it.
        /// </summary>
        private WindChillZone _weatherZone;
        private WeatherHazardKind _weatherKind;
        /// <summary>
        /// True when the zone's wind was off at the toggle, so the line counts down to a storm
        /// arriving rather than ending.
        /// </summary>
        private bool _weatherIncoming;
        /// <summary>
        /// The zone's untilSwitch as read at the toggle, counted down locally by
        /// GetWeatherRemaining from _weatherSentAt.
        /// </summary>
        private float _weatherUntilSwitch;
        /// <summary>
        /// Photon's shared clock at the toggle, so the countdown uses the same time base on every
        /// client.
        /// </summary>
        private double _weatherSentAt;
        /// <summary>
        /// The language last seen; a change triggers a full relocalization of the open ModConfig
        /// menu.
        /// </summary>
        private LocalizedText.Language _language;
        /// <summary>
        /// A menu whose rows are built after the patched method returns, so it is localized on the
        /// next Update.
        /// </summary>
        private object _pendingModConfigMenu;

        /// <summary>
        /// Keys are the exact section and key names passed to Config.Bind, so a renamed setting
        /// must be renamed here too or it stays in English.
        /// </summary>
        private static readonly Dictionary<string, string> ChineseNames = new Dictionary<string, string>
        {
            { "Basic", "基础" },
            { "HUD", "界面" },
            { "Enable Mod", "启用模组" },
            { "Suppress Fog Cold", "阻止雾气寒冷" },
            { "Night Cold", "夜间寒冷" },
            { "Fog Speed", "雾气速度" },
            { "Fog Delay", "雾气延迟" },
            { "UI X", "界面 X" },
            { "UI Y", "界面 Y" },
            { "UI Scale", "界面缩放" }
        };

        /// <summary>
        /// Binds every setting, builds the HUD objects once, records the language and applies all
        /// patches; the float settings carry ranges that BepInEx clamps values to.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _enableMod = Config.Bind("Basic", "Enable Mod", true, string.Empty);
            _suppressFogCold = Config.Bind("Basic", "Suppress Fog Cold", true, string.Empty);
            _nightCold = Config.Bind("Basic", "Night Cold", true, string.Empty);
            _fogSpeed = BindFloat("Basic", "Fog Speed", 0.3f, 0.1f, 5f);
            _fogDelay = BindFloat("Basic", "Fog Delay", 500f, 10f, 1800f);
            _uiX = BindFloat("HUD", "UI X", 0f, 0f, 3840f);
            _uiY = BindFloat("HUD", "UI Y", 0f, 0f, 2160f);
            _uiScale = BindFloat("HUD", "UI Scale", 0.9f, 0.5f, 2.5f);
            // A new Canvas defaults to screen-space overlay, so its units match Screen.width and
            // Screen.height as PlaceHud assumes; DontDestroyOnLoad keeps the HUD across scene
            // loads.
            GameObject canvas = new GameObject("Fog&ColdControl HUD");
            canvas.AddComponent<Canvas>();
            DontDestroyOnLoad(canvas);
            _hudPanel = AddRect("Panel", canvas.transform);
            // Five modules are enough because BuildHudTexts returns at most five texts: state,
            // distance and ETA, then speed and next biome.
            for (int i = 0; i < 5; i++) _hudModules.Add(AddHudText(_hudPanel));
            _weatherLine = AddHudText(canvas.transform);
            // A centered pivot makes anchoredPosition the line's center, which is what
            // PlaceWeatherLine computes from the safe area.
            _weatherLine.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            // Recorded now so LocalizeModConfigMenu relocalizes only on a later change of
            // language.
            _language = LocalizedText.CURRENT_LANGUAGE;
            // Applies every [HarmonyPatch] class in this assembly; a class whose Prepare returns
            // false is left unpatched.
            new Harmony(PluginGuid).PatchAll();
            LogInfo("[Fog&ColdControl] Loaded.");
        }

        /// <summary>
        /// AcceptableValueRange makes BepInEx clamp stored and entered values into [minimum,
        /// maximum], so a value of 0 for Fog Delay becomes 10.
        /// </summary>
        private ConfigEntry<float> BindFloat(string section, string key, float value, float minimum, float maximum)
        {
            return Config.Bind(
                section,
                key,
                value,
                new ConfigDescription(string.Empty, new AcceptableValueRange<float>(minimum, maximum)));
        }

        /// <summary>
        /// The HUD is built after ControlOrbFog so that, on the host, it shows the speed and start
        /// set in this same frame.
        /// </summary>
        private void Update()
        {
            ApplyNightCold();
            PayBackGuestFogCold();
            ControlOrbFog();
            UpdateHud();
            UpdateWeatherLine();
            LocalizeModConfigMenu();
        }

        private static RectTransform AddRect(string name, Transform parent)
        {
            // The object is created with a RectTransform, so its transform can be cast; SetParent
            // with false keeps the local values set below instead of preserving a world position.
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            // Anchored at the bottom-left corner, from which the layout rules measure.
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// The 20-point font sits in modules 32 units high, the ModuleHeight used by PlaceHud.
        /// </summary>
        private static TextMeshProUGUI AddHudText(Transform parent)
        {
            TextMeshProUGUI text = AddRect("Text", parent).gameObject.AddComponent<TextMeshProUGUI>();
            text.fontSize = 20f;
            return text;
        }

        private static bool IsChinese()
        {
            return LocalizedText.CURRENT_LANGUAGE == LocalizedText.Language.SimplifiedChinese;
        }

        private static string Label(string english, string chinese)
        {
            return IsChinese() ? chinese : english;
        }

        /// <summary>
        /// The orb fog handler takes precedence; the vertical fog is searched for only when no
        /// handler exists, and the panel hides when the mod is off, no local character or fog
        /// exists, no texts are built, or the panel cannot fit.
        /// </summary>
        private void UpdateHud()
        {
            Character local = Character.localCharacter;
            OrbFogHandler handler = Singleton<OrbFogHandler>.Instance;
            Fog fog = handler == null ? FindVerticalFog() : null;
            List<string> texts = IsModEnabled() && local != null && (handler != null || fog != null)
                ? BuildHudTexts(local, handler, fog) : null;
            // The && chain calls PlaceHud only when texts is non-null.
            _hudPanel.gameObject.SetActive(texts != null && PlaceHud(texts));
        }

        /// <summary>The modules' texts in order: state, distance, ETA, then speed and next biome where known.</summary>
        private List<string> BuildHudTexts(Character local, OrbFogHandler handler, Fog fog)
        {
            // The vertical fog only rises, at no speed that the game gives.
            bool moving = true;
            bool arrived = false;
            float distance;
            float speed = 0f;
            if (handler != null)
            {
                moving = handler.isMoving;
                arrived = handler.hasArrived;
                // How far inside the fog sphere the player stands, clamped to 0 outside it: with
                // size 300 and the player 120 from fogPoint the distance is 180m.
                distance = Math.Max(0f, handler.currentSize - Vector3.Distance(local.Center, handler.sphere.fogPoint));
                // A zero speed leaves the ETA unknown and hides the speed module.
                if (!TryGetFogSpeed(handler, out speed)) speed = 0f;
            }
            else if (!GameplayRules.TryGetVerticalHazardDistance(local.Center.y, fog.fogHeight, out distance))
            {
                return null;
            }

            // Arrived outranks moving, and moving outranks waiting.
            string state = arrived ? Label("Fog arrived", "雾气已抵达")
                : moving ? Label("Fog rising", "雾气上涨中") : Label("Fog waiting", "雾气等待中");
            // The countdown is shown only while this client runs the wait itself: with Fog Delay
            // 500 and 380 seconds counted, it reads 02:00, and a negative remainder shows as
            // 00:00. The vertical fog path never reaches the call, because moving stays true
            // there.
            if (!moving && !arrived && ShouldBlockVanillaOrbFogWait(handler))
                state += " " + HudNumericText.Compact(FogEtaText.Format(_fogDelay.Value - _fogDelayTimer));
            // With 180m left at 0.3 per second, the ETA is 600 seconds, shown as 10:00; below 0.02
            // per second it shows --:--.
            float eta;
            List<string> texts = new List<string>
            {
                state,
                Label("Distance ", "距离 ")
                    + HudNumericText.Compact(distance.ToString("0", CultureInfo.InvariantCulture)) + "m",
                Label("ETA ", "预计 ")
                    + HudNumericText.Compact(FogEtaText.FormatOrUnknown(FogEtaText.TryEstimate(distance, speed, out eta), eta))
            };
            // Time.timeScale at or below zero counts as paused.
            if (GameplayRules.ShouldShowMovingFogSpeed(moving, Time.timeScale <= 0f, arrived, speed))
            {
                texts.Add(Label("Speed ", "速度 ")
                    + HudNumericText.Compact(speed.ToString("0.00", CultureInfo.InvariantCulture)) + "/s");
            }
            MapHandler map = Singleton<MapHandler>.Instance;
            Biome.BiomeType biome;
            // The enum name of the next segment's biome is appended as it stands; no line is added
            // when the lookup fails.
            if (map != null && NextBiomeResolver.TryGetNextBiome(map, map.GetCurrentSegment(), out biome))
                texts.Add(Label("Next ", "下一区域 ") + biome);
            return texts;
        }

        /// <summary>Lays the modules out in a row and fits the panel on the canvas, which spans the screen.</summary>
        private bool PlaceHud(List<string> texts)
        {
            // Matches the text module height; paddings of 12 and 6 and spacing of 16 are passed
            // below.
            const float ModuleHeight = 32f;
            float[] widths = new float[texts.Count];
            // Iterates over all five modules so that unused ones are hidden; preferredWidth is
            // read after the text is assigned because it depends on the text.
            for (int i = 0; i < _hudModules.Count; i++)
            {
                _hudModules[i].gameObject.SetActive(i < texts.Count);
                if (i >= texts.Count) continue;
                _hudModules[i].text = texts[i];
                widths[i] = _hudModules[i].preferredWidth;
            }
            float width, height, scale, x, y;
            // A horizontal row: widths 100, 80 and 90 give a panel 100+80+90+24+32 = 326 wide and
            // 6*2+32 = 44 high, with modules at x 12, 128 and 224 and y 6.
            HudModuleLayout.Placement[] placements =
                HudModuleLayout.Arrange(widths, false, 16f, ModuleHeight, 12f, 6f, out width, out height);
            for (int i = 0; i < placements.Length; i++)
            {
                _hudModules[i].rectTransform.anchoredPosition = new Vector2(placements[i].X, placements[i].Y);
                _hudModules[i].rectTransform.sizeDelta = new Vector2(placements[i].Width, ModuleHeight);
            }
            // Zero screen sizes or non-positive panel sizes fail the fit, which hides the whole
            // panel for the frame.
            if (!HudPanelLayout.TryFit(
                Screen.width, Screen.height, width, height,
                _uiScale.Value, _uiX.Value, _uiY.Value,
                out scale, out x, out y)) return false;
            _hudPanel.sizeDelta = new Vector2(width, height);
            _hudPanel.anchoredPosition = new Vector2(x, y);
            // The panel pivot is bottom-left, so scaling keeps the clamped x and y as its
            // bottom-left corner and the scaled panel stays on screen.
            _hudPanel.localScale = Vector3.one * scale;
            return true;
        }

        /// <summary>
        /// Messages before Awake, when Instance is null, are dropped.
        /// </summary>
        internal static void LogInfo(string message)
        {
            if (Instance != null) Instance.Logger.LogInfo(message);
        }

        private static bool IsModEnabled()
        {
            return Instance != null && Instance._enableMod.Value;
        }

        internal static bool ShouldSuppressFogColdDamage()
        {
            return IsModEnabled() && Instance._suppressFogCold.Value;
        }

        /// <summary>
        /// Paired with EndLocalFogStatusSource by Harmony finalizers, which run even if the patched
        /// method throws, so the count cannot stay raised after an exception.
        /// </summary>
        internal static void BeginLocalFogStatusSource()
        {
            _fogStatusDepth++;
        }

        /// <summary>
        /// The count never goes below zero; this matters because the MakePlayerCold finalizer also
        /// runs when its prefix skipped the method without raising the count.
        /// </summary>
        internal static void EndLocalFogStatusSource()
        {
            if (_fogStatusDepth > 0) _fogStatusDepth--;
        }

        /// <summary>
        /// Combines the character, its form, the status, the fog-source count and the settings into
        /// GameplayRules.ShouldBlockFogStatus.
        /// </summary>
        internal static bool ShouldSuppressLocalFogSourceStatus(
            CharacterAfflictions afflictions,
            CharacterAfflictions.STATUSTYPE statusType)
        {
            return GameplayRules.ShouldBlockFogStatus(
                afflictions.character == Character.localCharacter,
                afflictions.character.data.isSkeleton,
                (int)statusType,
                _fogStatusDepth > 0,
                ShouldSuppressFogColdDamage());
        }

        /// <summary>
        /// The game's night cold is switched off whenever the mod is enabled, whatever the Night
        /// Cold setting, which only governs ApplyNightCold's replacement.
        /// </summary>
        internal static bool ShouldDisableNightColdFeatureLocally()
        {
            return IsModEnabled();
        }

        /// <summary>
        /// The game's night cold is switched off while the mod is on, so the plug-in applies its own,
        /// which "Night Cold" switches.
        /// </summary>
        private void ApplyNightCold()
        {
            Character local = Character.localCharacter;
            // Only the local character is chilled here; each client applies night cold to its own
            // character.
            if (!IsModEnabled() || local == null || local.data.dead
                || !MapHandler.ExistsAndInitialized || DayNightManager.instance == null) return;
            // The day value is passed as a fraction; see GameplayRules.GetNightColdRate for the
            // cut-offs of segment 3 and above, daylight at 0.5 or more, and skeletons.
            float rate = GameplayRules.GetNightColdRate(
                _nightCold.Value,
                local.data.isSkeleton,
                (int)Singleton<MapHandler>.Instance.GetCurrentSegment(),
                DayNightManager.instance.isDay,
                Ascents.nightColdRate);
            // The per-second rate times the frame time gives this frame's amount, so the total
            // does not depend on the frame rate.
            if (rate > 0f)
                local.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Cold, rate * Time.deltaTime);
        }

        /// <summary>
        /// As host, pays back to each guest the fog cold that the guest's own game adds to its
        /// character, once a second, through the game's own status RPC.
        /// </summary>
        private void PayBackGuestFogCold()
        {
            // Outside the host role, or with suppression off, nothing is owed, and the ledger is
            // emptied so that no stale amount is paid later.
            if (!PhotonNetwork.IsMasterClient || !ShouldSuppressFogColdDamage())
            {
                _fogColdLedger.Clear();
                return;
            }
            // Refunds go out on the first frame at or past one second; the timer restarts from
            // zero, so the period is slightly over a second.
            _fogColdSendTimer += Time.deltaTime;
            bool send = _fogColdSendTimer >= 1f;
            if (send) _fogColdSendTimer = 0f;
            // The set of living guests is collected only on send frames, for the Retain call at
            // the end.
            HashSet<int> present = send ? new HashSet<int>() : null;
            foreach (Character character in Character.AllCharacters)
            {
                // The host's own character is protected by the local AddStatus block, not by
                // refunds.
                if (character == null || character == Character.localCharacter) continue;
                PhotonView view = character.refs.view;
                // The owner's actor number keys the ledger, so each guest has one running balance.
                int actor = view.Owner.ActorNumber;
                // A dead guest's balance is dropped so that nothing is refunded once it has died.
                if (character.data.dead)
                {
                    _fogColdLedger.Remove(actor);
                    continue;
                }
                if (send) present.Add(actor);
                bool skeleton = character.data.isSkeleton;
                // Matches the status that ShouldBlockFogStatus blocks locally: Injury for a
                // skeleton, Cold otherwise.
                CharacterAfflictions.STATUSTYPE status = skeleton
                    ? CharacterAfflictions.STATUSTYPE.Injury : CharacterAfflictions.STATUSTYPE.Cold;
                // Skeleton fog damage is taken as one eighth of the cold rate; with a multiplier
                // of 1, a guest outside the sphere for a second is owed 0.0105.
                float rate = GameplayRules.GetFogDamageRate(
                    GetFogColdRate(character.Center) / (skeleton ? 8f : 1f),
                    Ascents.etcDamageMultiplier);
                // Returns the running balance only on send frames and zero on the others, which
                // simply add to the balance.
                float amount = _fogColdLedger.Accumulate(actor, (int)status, rate, Time.deltaTime, send);
                if (amount <= 0f) continue;
                // The array has one slot per STATUSTYPE value, and only the chosen status slot is
                // non-zero.
                float[] deltas = new float[Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)).Length];
                deltas[(int)status] = -amount;
                // Sent only to the character's owner; a negative entry subtracts that much of the
                // status on the owner's side.
                view.RPC("RPC_ApplyStatusesFromFloatArray", view.Owner, deltas);
            }
            // Balances of guests that were not seen this send, such as those that left, are
            // dropped.
            if (send) _fogColdLedger.Retain(present);
        }

        /// <summary>
        /// The game's fog cold per second at a point: outside the orb sphere, or below the vertical
        /// fog; 0 where no fog chills.
        /// </summary>
        private float GetFogColdRate(Vector3 point)
        {
            OrbFogHandler handler = Singleton<OrbFogHandler>.Instance;
            FogSphere sphere = handler != null ? handler.sphere : null;
            // The orb sphere is consulted only while its ENABLE field equals 1, and it decides the
            // rate for points outside it.
            if (sphere != null && sphere.ENABLE == 1f
                && Vector3.Distance(point, sphere.fogPoint) > sphere.currentSize) return 0.0105f;
            // Otherwise the vertical fog chills points below its surface at the fog's own amount.
            Fog fog = FindVerticalFog();
            return fog != null && point.y < fog.fogHeight ? fog.amount : 0f;
        }

        private Fog FindVerticalFog()
        {
            // FindObjectOfType searches the whole scene, so its result is cached for the per-frame
            // callers.
            if (_verticalFog == null) _verticalFog = FindObjectOfType<Fog>();
            return _verticalFog;
        }

        /// <summary>
        /// Read by the fogEnabled getter patch, which reports fog as enabled whenever the mod is
        /// on.
        /// </summary>
        internal static bool ShouldForceFogCoverageEverywhere()
        {
            return IsModEnabled();
        }

        /// <summary>
        /// Guests keep the game's wait; the host's start reaches them through StartMovingRPC sent
        /// to all clients.
        /// </summary>
        internal static bool ShouldBlockVanillaOrbFogWait(OrbFogHandler handler)
        {
            // Offline, Photon counts this game as the master client.
            return IsModEnabled() && PhotonNetwork.IsMasterClient;
        }

        /// <summary>
        /// Called after the handler's Start, SetFogOrigin and RPC_InitFog, so the handler reference
        /// is kept current on every client.
        /// </summary>
        internal static void NotifyFogHandlerChanged(OrbFogHandler handler)
        {
            Plugin plugin = Instance;
            if (plugin == null) return;
            plugin._fogHandler = handler;
            // A repeated report for the same origin keeps the countdown and the samples; only a
            // new currentID restarts them.
            if (handler.currentID == plugin._fogOrigin) return;
            plugin._fogOrigin = handler.currentID;
            plugin._fogDelayTimer = 0f;
            plugin._guestFogSpeed.Reset();
        }

        /// <summary>
        /// Lighting a campfire restarts the countdown even when the fog origin has not changed yet.
        /// </summary>
        internal static void NotifyCampfireLit(Campfire campfire)
        {
            if (Instance == null) return;
            Instance._fogDelayTimer = 0f;
            LogInfo("[Fog&ColdControl] Campfire lit: the fog delay restarts for " + campfire.advanceToSegment + ".");
        }

        /// <summary>
        /// Only guests sample snapshots; the host reads its handler's speed directly.
        /// </summary>
        internal static void NotifyGuestFogSnapshot(OrbFogHandler handler, float size, bool moving)
        {
            if (Instance != null && !PhotonNetwork.IsMasterClient)
                Instance._guestFogSpeed.Observe(handler.currentID, size, moving, PhotonNetwork.Time);
        }

        /// <summary>
        /// In place of the game's wait, the host starts the orb fog after "Fog Delay" seconds
        /// (standing still while the players rest) and moves it at "Fog Speed".
        /// </summary>
        private void ControlOrbFog()
        {
            OrbFogHandler handler = _fogHandler;
            if (handler == null || !ShouldBlockVanillaOrbFogWait(handler)) return;
            // The countdown runs only while the fog neither moves nor has arrived.
            if (!handler.isMoving && !handler.hasArrived)
            {
                // Time spent while players are resting does not count, so with Fog Delay 500 the
                // fog starts after 500 seconds of non-resting time.
                if (!handler.PlayersAreResting) _fogDelayTimer += Time.deltaTime;
                if (_fogDelayTimer < _fogDelay.Value) return;
                _fogDelayTimer = 0f;
                // Sent to all clients, so guests start moving too, and the timer is zeroed for the
                // next origin.
                handler.photonView.RPC("StartMovingRPC", RpcTarget.All);
            }
            // The speed is written every frame while the fog moves, so a changed Fog Speed applies
            // at once.
            if (handler.isMoving) handler.speed = _fogSpeed.Value;
        }

        /// <summary>The host's own speed while the fog moves; a guest's, from the host's snapshots.</summary>
        internal bool TryGetFogSpeed(OrbFogHandler handler, out float speed)
        {
            // On a guest the speed comes from the sampled shrink rate over Photon's clock and
            // fails until enough samples span the window.
            if (!PhotonNetwork.IsMasterClient)
                return _guestFogSpeed.TryGetSpeed(handler.currentID, PhotonNetwork.Time, out speed);
            // On the host the speed is valid only while the fog moves.
            speed = handler.speed;
            return handler.isMoving;
        }

        internal static void NotifyWeatherTransition(WindChillZone zone)
        {
            Plugin plugin = Instance;
            if (plugin == null) return;
            // A zone without a StormVisual child yields a null type, and so
            // WeatherHazardKind.None.
            StormVisual visual = zone.GetComponentInChildren<StormVisual>();
            StormVisual.StormType? type = visual != null ? visual.stormType : (StormVisual.StormType?)null;
            plugin._weatherZone = zone;
            plugin._weatherKind = type == StormVisual.StormType.Wind ? WeatherHazardKind.Wind
                : type == StormVisual.StormType.Snow ? WeatherHazardKind.Snow
                : type == StormVisual.StormType.Rain ? WeatherHazardKind.Rain
                : WeatherHazardKind.None;
            // When the wind has just been switched off, the next switch brings a storm in;
            // otherwise the switch ends it.
            plugin._weatherIncoming = !zone.windActive;
            // Stored with the Photon time so the countdown continues locally without further RPCs.
            plugin._weatherUntilSwitch = zone.untilSwitch;
            plugin._weatherSentAt = PhotonNetwork.Time;
        }

        /// <summary>
        /// While the local player is inside the last storm zone that switched, a line says when the
        /// storm arrives or ends.
        /// </summary>
        private void UpdateWeatherLine()
        {
            string prefix, timer, suffix;
            WindChillZone zone = _weatherZone;
            // The line shows only when every condition holds in order; a remaining time of 0.05 or
            // less, or above 9999.9, hides it, as does a zone the local character is outside.
            _weatherLine.gameObject.SetActive(
                IsModEnabled() && zone != null && zone.localCharacterInsideBounds
                && WeatherWarningText.TryFormat(
                    _weatherKind,
                    GameplayRules.GetWeatherRemaining(_weatherUntilSwitch, _weatherSentAt, PhotonNetwork.Time, Time.timeScale),
                    _weatherIncoming,
                    IsChinese(),
                    out prefix,
                    out timer,
                    out suffix)
                && PlaceWeatherLine(prefix, HudNumericText.Compact(timer), suffix));
        }

        private bool PlaceWeatherLine(string prefix, string timer, string suffix)
        {
            // The timer arrives already wrapped in the monospace tag, and its width is measured
            // with that tag.
            string line = prefix + timer + suffix;
            float height = _weatherLine.GetPreferredValues(line).y;
            float width, scale, center;
            Rect safeArea = Screen.safeArea;
            // The line's scale shrinks it to fit the safe area's width and must stay at or above
            // the TryFitLine floor; the height is scaled before being fitted vertically.
            if (!WeatherWarningLayout.TryFitLine(
                    _weatherLine.GetPreferredValues(prefix).x,
                    _weatherLine.GetPreferredValues(timer).x,
                    _weatherLine.GetPreferredValues(suffix).x,
                    safeArea.width,
                    out width,
                    out scale)
                || !WeatherWarningLayout.TryGetCenterY(safeArea.yMin, safeArea.yMax, height * scale, null, out center))
                return false;
            _weatherLine.text = line;
            // The size is divided by the scale so that, once localScale is applied, the drawn
            // width equals the fitted width.
            _weatherLine.rectTransform.sizeDelta = new Vector2(width / scale, height);
            _weatherLine.rectTransform.localScale = Vector3.one * scale;
            // The anchor is bottom-left, so the safe area's center x and the computed center y are
            // both measured in screen pixels from that corner.
            _weatherLine.rectTransform.anchoredPosition = new Vector2(safeArea.center.x, center);
            return true;
        }

        /// <summary>
        /// Unknown names, and every name while the language is not Chinese, are returned unchanged.
        /// </summary>
        private static string LocalizeName(string english)
        {
            string chinese;
            return IsChinese() && ChineseNames.TryGetValue(english, out chinese) ? chinese : english;
        }

        /// <summary>
        /// The ModConfig setting's entry where it is one of this plug-in's, read through ModConfig's
        /// setting interface, which may be internal.
        /// </summary>
        private static ConfigEntryBase GetOwnConfigEntry(object setting)
        {
            // The ModConfig interface is found by name each call; a missing type, a setting of
            // another type or a setting bound to another plug-in's config all give null.
            Type type = AccessTools.TypeByName(ModConfigPatchTypes.SettingInterfaceName);
            if (Instance == null || type == null || !type.IsInstanceOfType(setting)) return null;
            ConfigEntryBase entry = type.GetProperty("ConfigBase").GetValue(setting, null) as ConfigEntryBase;
            // Config.Values holds only this plug-in's entries, so other mods' settings are never
            // renamed.
            return entry != null && Instance.Config.Values.Contains(entry) ? entry : null;
        }

        internal static bool TryGetLocalizedModConfigSettingName(object setting, out string name)
        {
            ConfigEntryBase entry = GetOwnConfigEntry(setting);
            // The key is localized for a setting's display name, and the section for its category.
            name = entry != null ? LocalizeName(entry.Definition.Key) : null;
            return entry != null;
        }

        internal static bool TryGetLocalizedModConfigCategoryName(object setting, out string name)
        {
            ConfigEntryBase entry = GetOwnConfigEntry(setting);
            name = entry != null ? LocalizeName(entry.Definition.Section) : null;
            return entry != null;
        }

        /// <summary>
        /// True only for this plug-in's float settings, which the slider patch switches to
        /// fractional steps.
        /// </summary>
        internal static bool IsModConfigFloatSetting(object setting)
        {
            return GetOwnConfigEntry(setting) is ConfigEntry<float>;
        }

        /// <summary>Each English and Chinese key and section name, to its name in the current language.</summary>
        internal static Dictionary<string, string> BuildModConfigUiTextMap()
        {
            // Maps both the English and the Chinese form of each name to the current language's
            // form, so text shown in either language can be translated back and forth.
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> name in ChineseNames)
                map[name.Key] = map[name.Value] = LocalizeName(name.Key);
            return map;
        }

        /// <summary>
        /// Only the latest menu is kept; an earlier one still pending is replaced.
        /// </summary>
        internal void ScheduleModConfigUiLocalization(object menu)
        {
            _pendingModConfigMenu = menu;
        }

        /// <summary>
        /// The menu builds its rows after the patched method returns, so a scheduled menu is
        /// localized on the next frame; the open menu is localized again when the language changes.
        /// </summary>
        private void LocalizeModConfigMenu()
        {
            if (_pendingModConfigMenu != null)
            {
                // The pending menu is cleared after one attempt, whether or not it still exists.
                ModConfigMenuUiLocalizer.Localize(_pendingModConfigMenu);
                _pendingModConfigMenu = null;
            }
            // A language change relocalizes the menu found through its static Instance, which may
            // be null, in which case Localize returns false.
            if (_language == LocalizedText.CURRENT_LANGUAGE) return;
            _language = LocalizedText.CURRENT_LANGUAGE;
            ModConfigMenuUiLocalizer.Localize(ModConfigMenuUiLocalizer.ResolveMenuInstance());
        }
    }

    [HarmonyPatch(typeof(Fog), nameof(Fog.MakePlayerCold))]
    internal static class FogMakePlayerColdPatch
    {
        /// <summary>
        /// When suppression is on, the original method is skipped entirely; otherwise its run is
        /// marked as a fog source.
        /// </summary>
        private static bool Prefix()
        {
            if (Plugin.ShouldSuppressFogColdDamage()) return false;
            Plugin.BeginLocalFogStatusSource();
            return true;
        }

        /// <summary>
        /// Runs whether or not the prefix skipped the method; returning __exception unchanged lets
        /// Harmony rethrow any exception.
        /// </summary>
        private static Exception Finalizer(Exception __exception)
        {
            Plugin.EndLocalFogStatusSource();
            return __exception;
        }
    }

    [HarmonyPatch(typeof(FogSphere), nameof(FogSphere.SetSharderVars))]
    internal static class FogSphereSetShaderVarsPatch
    {
        /// <summary>
        /// AddStatus calls made while SetSharderVars runs count as fog-sourced, with no setting
        /// check here; ShouldBlockFogStatus applies the settings.
        /// </summary>
        private static void Prefix()
        {
            Plugin.BeginLocalFogStatusSource();
        }

        private static Exception Finalizer(Exception __exception)
        {
            Plugin.EndLocalFogStatusSource();
            return __exception;
        }
    }

    [HarmonyPatch(typeof(OrbFogHandler), "WaitToMove")]
    internal static class OrbFogHandlerWaitToMovePatch
    {
        /// <summary>
        /// Returning false skips the game's wait on the host while the mod is on, leaving
        /// ControlOrbFog to start the fog.
        /// </summary>
        private static bool Prefix(OrbFogHandler __instance)
        {
            return !Plugin.ShouldBlockVanillaOrbFogWait(__instance);
        }
    }

    [HarmonyPatch(typeof(OrbFogHandler), nameof(OrbFogHandler.Start))]
    internal static class OrbFogHandlerStartPatch
    {
        /// <summary>
        /// Reports the handler once it has started, so ControlOrbFog has a handler to drive.
        /// </summary>
        private static void Postfix(OrbFogHandler __instance)
        {
            Plugin.NotifyFogHandlerChanged(__instance);
        }
    }

    [HarmonyPatch(typeof(OrbFogHandler), nameof(OrbFogHandler.SetFogOrigin))]
    internal static class OrbFogHandlerSetFogOriginPatch
    {
        private static void Postfix(OrbFogHandler __instance)
        {
            Plugin.NotifyFogHandlerChanged(__instance);
        }
    }

    [HarmonyPatch(typeof(OrbFogHandler), "RPC_InitFog")]
    internal static class OrbFogHandlerRpcInitFogPatch
    {
        /// <summary>
        /// Every call updates the handler, but only snapshots sent by the master client are sampled
        /// for speed.
        /// </summary>
        private static void Postfix(OrbFogHandler __instance, float s, bool moving, PhotonMessageInfo info)
        {
            Plugin.NotifyFogHandlerChanged(__instance);
            // Guards against init snapshots from non-host senders feeding the guest speed
            // estimate.
            if (info.Sender != null && info.Sender.IsMasterClient)
                Plugin.NotifyGuestFogSnapshot(__instance, s, moving);
        }
    }

    [HarmonyPatch(typeof(OrbFogHandler), "RPCA_SyncFog")]
    internal static class OrbFogHandlerSyncFogPatch
    {
        /// <summary>
        /// Each sync reports the host's fog size; NotifyGuestFogSnapshot ignores it on the host.
        /// </summary>
        private static void Postfix(OrbFogHandler __instance, float s, bool moving)
        {
            Plugin.NotifyGuestFogSnapshot(__instance, s, moving);
        }
    }

    /// <summary>
    /// Forces the getter to report fog as enabled while the mod is on.
    /// </summary>
    [HarmonyPatch(typeof(Ascents), "fogEnabled", MethodType.Getter)]
    internal static class AscentsFogEnabledPatch
    {
        private static void Postfix(ref bool __result)
        {
            if (Plugin.ShouldForceFogCoverageEverywhere()) __result = true;
        }
    }

    /// <summary>
    /// Hides the game's night cold while the mod is on; ApplyNightCold supplies its own.
    /// </summary>
    [HarmonyPatch(typeof(Ascents), "isNightCold", MethodType.Getter)]
    internal static class AscentsNightColdPatch
    {
        private static void Postfix(ref bool __result)
        {
            if (Plugin.ShouldDisableNightColdFeatureLocally()) __result = false;
        }
    }

    [HarmonyPatch(typeof(CharacterAfflictions), nameof(CharacterAfflictions.AddStatus))]
    internal static class CharacterAfflictionsAddStatusPatch
    {
        /// <summary>
        /// Skips AddStatus and makes it return false when the status is the local character's fog
        /// status during a fog source.
        /// </summary>
        private static bool Prefix(
            CharacterAfflictions __instance,
            CharacterAfflictions.STATUSTYPE statusType,
            ref bool __result)
        {
            if (!Plugin.ShouldSuppressLocalFogSourceStatus(__instance, statusType)) return true;

            // The false result tells callers that no status was added.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Campfire), nameof(Campfire.Light_Rpc))]
    internal static class CampfireLightRpcPatch
    {
        /// <summary>
        /// Runs after the lighting RPC on each client, restarting that client's countdown.
        /// </summary>
        private static void Postfix(Campfire __instance)
        {
            Plugin.NotifyCampfireLit(__instance);
        }
    }

    [HarmonyPatch(typeof(WindChillZone), "RPCA_ToggleWind")]
    internal static class WindChillZoneToggleWindPatch
    {
        /// <summary>
        /// Runs after every wind toggle on each client, recording the zone for the weather line.
        /// </summary>
        private static void Postfix(WindChillZone __instance)
        {
            Plugin.NotifyWeatherTransition(__instance);
        }
    }

    /// <summary>
    /// Finds the biome of the segment after the current one for the HUD, and fails closed: any
    /// guard or exception gives false, and the HUD then omits the line.
    /// </summary>
    internal static class NextBiomeResolver
    {
        /// <summary>
        /// Map segment arrays longer than the Segment enum are rejected, since their indices would
        /// not match segment values.
        /// </summary>
        private static readonly int KnownSegmentCount = Enum.GetValues(typeof(Segment)).Length;

        internal static bool TryGetNextBiome(
            MapHandler mapHandler,
            Segment currentSegment,
            out Biome.BiomeType biome)
        {
            biome = default(Biome.BiomeType);
            // The whole lookup is wrapped so that a half-built map throws nothing into Update.
            try
            {
                // Mini runs, undefined segments and the last segments (TheKiln, Peak, last_climb)
                // have no next biome to show.
                if (mapHandler == null
                    || !MapHandler.ExistsAndInitialized
                    || RunSettings.isMiniRun
                    || !Enum.IsDefined(typeof(Segment), currentSegment)
                    || currentSegment == Segment.TheKiln
                    || currentSegment == Segment.Peak
                    || currentSegment == Segment.last_climb)
                {
                    return false;
                }

                MapHandler.MapSegment[] segments = mapHandler.segments;
                int index = (int)currentSegment;
                // The index must leave room for index + 1; with four segments, indices 0 to 2
                // pass.
                if (segments == null
                    || segments.Length > KnownSegmentCount
                    || index < 0
                    || index >= segments.Length - 1
                    || mapHandler.biomes == null)
                {
                    return false;
                }

                MapHandler.MapSegment current = segments[index];
                MapHandler.MapSegment next = segments[index + 1];
                // Both segments must have a variant chain that resolves without a bad index or a
                // loop.
                if (current == null || next == null
                    || !HasReadableVariantChain(mapHandler, current)
                    || !HasReadableVariantChain(mapHandler, next))
                {
                    return false;
                }

                Biome.BiomeType currentBiome = current.biome;
                Biome.BiomeType nextBiome = next.biome;
                // On Caldera, a next biome equal to the current one is not shown.
                if (!Enum.IsDefined(typeof(Biome.BiomeType), currentBiome)
                    || !Enum.IsDefined(typeof(Biome.BiomeType), nextBiome)
                    || !mapHandler.biomes.Contains(currentBiome)
                    || !mapHandler.biomes.Contains(nextBiome)
                    || (currentSegment == Segment.Caldera && currentBiome == nextBiome))
                {
                    return false;
                }

                biome = nextBiome;
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Follows variantBiomeIndex links through variantSegments until a segment with no variant
        /// is reached.
        /// </summary>
        private static bool HasReadableVariantChain(MapHandler mapHandler, MapHandler.MapSegment segment)
        {
            MapHandler.MapSegment[] variants = mapHandler.variantSegments;
            // The hop budget is one more than the number of variants, so a chain that cycles runs
            // out and returns false: with three variants, a fifth hop fails.
            int steps = (variants != null ? variants.Length : 0) + 1;
            while (segment.hasVariant)
            {
                int variantIndex = segment.variantBiomeIndex;
                // Any missing list, out-of-range index or null variant ends the walk with false.
                if (steps-- <= 0
                    || mapHandler.biomes == null
                    || variants == null
                    || variantIndex < 0
                    || variantIndex >= variants.Length
                    || variants[variantIndex] == null)
                {
                    return false;
                }
                segment = variants[variantIndex];
            }
            return true;
        }
    }

    internal static class WeatherWarningText
    {
        /// <summary>
        /// Only the three named kinds produce a warning.
        /// </summary>
        internal static bool IsKnownKind(WeatherHazardKind kind)
        {
            return kind == WeatherHazardKind.Wind
                || kind == WeatherHazardKind.Snow
                || kind == WeatherHazardKind.Rain;
        }

        /// <summary>
        /// Accepts more than 0.05 and at most 9999.9 seconds, so the ceiling shown below stays
        /// within four digits.
        /// </summary>
        internal static bool IsValidRemaining(float seconds)
        {
            return !float.IsNaN(seconds) && !float.IsInfinity(seconds)
                && seconds > 0.05f && seconds <= 9999.9f;
        }

        /// <summary>
        /// Splits the warning into prefix, timer and suffix so the layout can measure each part;
        /// all three are empty when it fails.
        /// </summary>
        internal static bool TryFormat(
            WeatherHazardKind kind,
            float seconds,
            bool incoming,
            bool chinese,
            out string prefix,
            out string timer,
            out string suffix)
        {
            suffix = timer = prefix = string.Empty;
            if (!IsKnownKind(kind) || !IsValidRemaining(seconds)) return false;

            string label;
            switch (kind)
            {
                case WeatherHazardKind.Wind: label = chinese ? "强风" : "Strong winds"; break;
                case WeatherHazardKind.Snow: label = chinese ? "暴风雪" : "Snowstorm"; break;
                default: label = chinese ? "暴雨" : "Heavy rain"; break;
            }

            // The storm name is wrapped in a TextMeshPro color tag; the connecting words depend on
            // incoming.
            prefix = "<color=#FF7B7B>" + label + "</color>"
                + (chinese
                    ? incoming ? "将在" : "还剩"
                    : incoming ? " arriving in " : " ending in ");
            // Rounded up, so 47.2 seconds shows as 48 and the count reaches 1 before the line
            // disappears.
            timer = Math.Ceiling(seconds).ToString(CultureInfo.InvariantCulture);
            suffix = chinese
                ? incoming ? "秒后到来！" : "秒结束"
                : " seconds!";
            return true;
        }
    }

    internal static class WeatherWarningLayout
    {
        /// <summary>
        /// Scales the line down to fit the available width; the line is never enlarged, and all
        /// four inputs must be positive and finite.
        /// </summary>
        internal static bool TryFitLine(
            float prefixWidth,
            float timerWidth,
            float suffixWidth,
            float availableWidth,
            out float width,
            out float scale)
        {
            width = scale = 0f;
            foreach (float value in new[] { prefixWidth, timerWidth, suffixWidth, availableWidth })
            {
                if (float.IsNaN(value) || float.IsInfinity(value) || value <= 0f) return false;
            }
            // Thirty units of margin are added to the measured parts.
            float rawWidth = prefixWidth + timerWidth + suffixWidth + 30f;
            if (float.IsInfinity(rawWidth)) return false;
            // With parts of 300, 40 and 120 and 400 available, the raw width is 490, the scale is
            // about 0.816, and the fitted width is 400.
            scale = Math.Min(1f, availableWidth / rawWidth);
            if (scale < 0.53846157f) return false;
            width = rawWidth * scale;
            return true;
        }

        internal static bool TryGetCenterY(
            float safeBottom,
            float safeTop,
            float height,
            float? locatorBottom,
            out float center)
        {
            center = 0f;
            if (float.IsNaN(safeBottom) || float.IsInfinity(safeBottom)
                || float.IsNaN(safeTop) || float.IsInfinity(safeTop)
                || float.IsNaN(height) || float.IsInfinity(height)
                || height <= 0f || safeTop - safeBottom < height) return false;

            float halfHeight = height * 0.5f;
            // With a safe area from 0 to 1080 and a height of 50, the center is 1080 - 40 - 25 =
            // 1015.
            float upperCenter = safeTop - 40f - halfHeight;
            if (locatorBottom.HasValue)
            {
                float bottom = locatorBottom.Value;
                if (float.IsNaN(bottom) || float.IsInfinity(bottom)) return false;
                // A locator bottom of 900 lowers that center to min(1015, 865) = 865; if this
                // falls below the safe bottom, the line fails.
                upperCenter = Math.Min(upperCenter, bottom - 10f - halfHeight);
                if (upperCenter < safeBottom + halfHeight) return false;
            }
            // Without a locator, the center is raised to at least the safe bottom plus half the
            // height.
            center = Math.Max(upperCenter, safeBottom + halfHeight);
            return true;
        }
    }

    internal static class HudPanelLayout
    {
        /// <summary>
        /// Fits the panel on the canvas: the scale is the requested one, clamped to 0.5 to 2.5 (0.9
        /// if unusable), then lowered until the panel fits both dimensions; the position is clamped
        /// so the scaled panel stays inside.
        /// </summary>
        internal static bool TryFit(
            float canvasWidth,
            float canvasHeight,
            float width,
            float height,
            float requestedScale,
            float requestedX,
            float requestedY,
            out float scale,
            out float x,
            out float y)
        {
            scale = 1f;
            x = y = 0f;
            if (!IsPositiveFinite(canvasWidth) || !IsPositiveFinite(canvasHeight)
                || !IsPositiveFinite(width) || !IsPositiveFinite(height)) return false;

            // The clamp repeats the setting's own range, so an unclamped caller cannot overflow
            // the canvas.
            requestedScale = IsPositiveFinite(requestedScale)
                ? Math.Max(0.5f, Math.Min(2.5f, requestedScale))
                : 0.9f;
            // A panel of 326 by 44 on a 1920 by 1080 canvas at a requested scale of 0.9 keeps 0.9.
            scale = Math.Min(
                requestedScale,
                Math.Min(canvasWidth / width, canvasHeight / height));
            // The largest x is 1920 - 326*0.9 = 1626.6, so a requested x of 3000 becomes 1626.6.
            x = ClampPosition(requestedX, Math.Max(0f, canvasWidth - width * scale));
            y = ClampPosition(requestedY, Math.Max(0f, canvasHeight - height * scale));
            return IsPositiveFinite(scale);
        }

        /// <summary>
        /// Non-finite positions become 0; others are clamped into [0, maximum].
        /// </summary>
        private static float ClampPosition(float value, float maximum)
        {
            if (float.IsNaN(value) || float.IsInfinity(value)) return 0f;
            return Math.Max(0f, Math.Min(value, maximum));
        }

        private static bool IsPositiveFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value > 0f;
        }
    }

    internal static class HudNumericText
    {
        /// <summary>
        /// Monospacing gives each character the same advance, so changing digits do not change the
        /// module's width; empty input yields no bare tags.
        /// </summary>
        internal static string Compact(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty
                : "<mspace=0.65em>" + value + "</mspace>";
        }
    }

    /// <summary>
    /// Lays out fixed-height modules in a row or a column, with y measured upward from the panel's
    /// bottom edge.
    /// </summary>
    internal static class HudModuleLayout
    {
        /// <summary>
        /// A module's bottom-left position within the panel, and its width.
        /// </summary>
        internal readonly struct Placement
        {
            internal readonly float X;
            internal readonly float Y;
            internal readonly float Width;

            internal Placement(float x, float y, float width)
            {
                X = x;
                Y = y;
                Width = width;
            }
        }

        /// <summary>
        /// An empty list gives no placements and a size of 0 by 0, with no padding.
        /// </summary>
        internal static Placement[] Arrange(
            IReadOnlyList<float> moduleWidths,
            bool vertical,
            float spacing,
            float moduleHeight,
            float paddingX,
            float paddingY,
            out float width,
            out float height)
        {
            int count = moduleWidths.Count;
            width = height = 0f;
            if (count == 0) return Array.Empty<Placement>();

            // A row sums the widths; a column takes the widest module.
            for (int i = 0; i < count; i++)
                width = vertical ? Math.Max(width, moduleWidths[i]) : width + moduleWidths[i];
            width += paddingX * 2f + (vertical ? 0f : spacing * (count - 1));
            height = paddingY * 2f + (vertical
                ? moduleHeight * count + spacing * (count - 1) : moduleHeight);

            Placement[] placements = new Placement[count];
            float horizontal = paddingX;
            for (int i = 0; i < count; i++)
            {
                // In a column, the first module is at the top: with height 100, padding 6, module
                // height 32 and spacing 16, module 0 sits at y 62 and module 1 at y 14.
                placements[i] = new Placement(
                    vertical ? paddingX : horizontal,
                    vertical ? height - paddingY - moduleHeight - i * (moduleHeight + spacing)
                        : paddingY,
                    moduleWidths[i]);
                horizontal += moduleWidths[i] + spacing;
            }
            return placements;
        }
    }

    /// <summary>
    /// Turns a distance and a rate into a minutes:seconds ETA, or --:-- when no estimate exists.
    /// </summary>
    internal static class FogEtaText
    {
        internal const string UnknownText = "--:--";
        internal const float MinimumRate = 0.02f;

        /// <summary>
        /// Fails on non-finite input, or on a speed too slow to finish.
        /// </summary>
        internal static bool TryEstimate(
            float remainingUnits,
            float unitsPerSecond,
            out float etaSeconds)
        {
            etaSeconds = 0f;
            if (!IsUsable(remainingUnits) || !IsUsable(unitsPerSecond)) return false;
            // Within 0.05 of the fog, the ETA is zero even when the speed is zero.
            if (remainingUnits <= 0.05f) return true;
            // Rates below MinimumRate count as stopped, which also covers a zero or negative
            // speed.
            if (unitsPerSecond < MinimumRate) return false;
            etaSeconds = remainingUnits / unitsPerSecond;
            return IsUsable(etaSeconds);
        }

        /// <summary>
        /// Non-finite or negative values show as 00:00.
        /// </summary>
        internal static string Format(float etaSeconds)
        {
            // Minutes are not capped at 59, so 3725 seconds formats as 62:05.
            int total = Math.Max(0, (int)Math.Ceiling(IsUsable(etaSeconds) ? etaSeconds : 0f));
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:00}:{1:00}",
                total / 60,
                total % 60);
        }

        internal static string FormatOrUnknown(bool hasEta, float etaSeconds)
        {
            return hasEta ? Format(etaSeconds) : UnknownText;
        }

        private static bool IsUsable(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }

    // These target ModConfig's menu code when present. If its API
    // changes, TargetMethods/Prepare returns no targets and the mod remains usable.
    [HarmonyPatch]
    internal static class ModConfigSettingNamePatch
    {
        /// <summary>
        /// Prepare may run more than once, so the target count is logged only the first time.
        /// </summary>
        private static bool _logged;

        /// <summary>
        /// Resolves GetDisplayName on every type implementing the setting interface; no targets
        /// means no patch.
        /// </summary>
        private static bool Prepare()
        {
            List<MethodBase> methods = ModConfigPatchTypes.ResolveSettingMethods("GetDisplayName");
            ModConfigPatchTypes.LogResolvedOnce(ref _logged, "display-name", methods.Count);
            return methods.Count > 0;
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            return ModConfigPatchTypes.ResolveSettingMethods("GetDisplayName");
        }

        /// <summary>
        /// Replaces the name only for this plug-in's own settings; others keep ModConfig's text.
        /// </summary>
        private static void Postfix(object __instance, ref string __result)
        {
            string localized;
            if (Plugin.TryGetLocalizedModConfigSettingName(__instance, out localized))
                __result = localized;
        }
    }

    [HarmonyPatch]
    internal static class ModConfigSettingCategoryPatch
    {
        private static bool _logged;

        private static bool Prepare()
        {
            List<MethodBase> methods = ModConfigPatchTypes.ResolveSettingMethods("GetCategory");
            ModConfigPatchTypes.LogResolvedOnce(ref _logged, "category", methods.Count);
            return methods.Count > 0;
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            return ModConfigPatchTypes.ResolveSettingMethods("GetCategory");
        }

        private static void Postfix(object __instance, ref string __result)
        {
            string localized;
            if (Plugin.TryGetLocalizedModConfigCategoryName(__instance, out localized))
                __result = localized;
        }
    }

    [HarmonyPatch]
    internal static class ModConfigFloatFormatPatch
    {
        /// <summary>
        /// Patches the float setting UI's GetFormattedString(float) only when that type and
        /// overload exist.
        /// </summary>
        private static bool Prepare()
        {
            return ModConfigPatchTypes.ResolveFloatSettingMethod("GetFormattedString") != null;
        }

        private static MethodBase TargetMethod()
        {
            return ModConfigPatchTypes.ResolveFloatSettingMethod("GetFormattedString");
        }

        /// <summary>
        /// Applies to every float setting the UI formats, not only this plug-in's.
        /// </summary>
        private static void Postfix(float value, ref string __result)
        {
            // Empty strings and percentages are left as formatted.
            if (string.IsNullOrEmpty(__result) || __result.IndexOf('%') >= 0) return;
            // Whole numbers keep the original text: 500 stays as formatted, while 0.3 becomes
            // "0.3".
            if (Mathf.Abs(value - Mathf.Round(value)) < 0.0005f) return;
            __result = value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    [HarmonyPatch]
    internal static class ModConfigFloatSliderPatch
    {
        private static bool Prepare()
        {
            return ModConfigPatchTypes.ResolveFloatSettingMethod("Setup") != null;
        }

        private static MethodBase TargetMethod()
        {
            return ModConfigPatchTypes.ResolveFloatSettingMethod("Setup");
        }

        /// <summary>
        /// __0 is Setup's first argument, and ___slider is the UI's slider field injected by
        /// Harmony.
        /// </summary>
        private static void Postfix(object __0, Slider ___slider)
        {
            if (___slider == null || !Plugin.IsModConfigFloatSetting(__0)) return;
            // Without whole-number stepping, fractional values such as a Fog Speed of 0.3 can be
            // set.
            ___slider.wholeNumbers = false;
        }
    }

    [HarmonyPatch]
    internal static class ModConfigMenuRelocalizePatch
    {
        private static bool _logged;

        private static bool Prepare()
        {
            List<MethodBase> methods = ModConfigPatchTypes.ResolveMenuRefreshMethods();
            ModConfigPatchTypes.LogResolvedOnce(ref _logged, "menu relocalize", methods.Count);
            return methods.Count > 0;
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            return ModConfigPatchTypes.ResolveMenuRefreshMethods();
        }

        /// <summary>
        /// Only schedules the localization; Plugin.LocalizeModConfigMenu applies it on the next
        /// Update, after the rows exist.
        /// </summary>
        private static void Postfix(object __instance)
        {
            Plugin.Instance?.ScheduleModConfigUiLocalization(__instance);
        }
    }

    internal static class ModConfigMenuUiLocalizer
    {
        /// <summary>
        /// Tab buttons are found by this type name among the menu's children.
        /// </summary>
        private const string TabsButtonTypeName = "PEAKLib.ModConfig.Components.ModdedTABSButton";

        /// <summary>
        /// Reads the menu type's static Instance property by reflection; a missing type or
        /// property, or an exception, gives null.
        /// </summary>
        internal static object ResolveMenuInstance()
        {
            Type type = AccessTools.TypeByName(ModConfigPatchTypes.MenuTypeName);
            if (type == null) return null;
            try
            {
                PropertyInfo instance = type.GetProperty(
                    "Instance",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return instance != null ? instance.GetValue(null) : null;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns true for any live Unity object, even if nothing matched or an exception was
        /// swallowed; it is false only for null or destroyed menus.
        /// </summary>
        internal static bool Localize(object menuInstance)
        {
            UnityEngine.Object unityObject = menuInstance as UnityEngine.Object;
            // Unity's overloaded equality also catches a destroyed object that is still referenced.
            if (unityObject == null) return false;
            try
            {
                Dictionary<string, string> map = Plugin.BuildModConfigUiTextMap();
                int rows = LocalizeSettingCells(menuInstance, map);
                int tabs = LocalizeTabs(menuInstance, map);
                if (rows > 0 || tabs > 0)
                {
                    Plugin.LogInfo(string.Format(
                        "[Fog&ColdControl] ModConfig UI relocalized: {0} rows, {1} tabs.", rows, tabs));
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Walks the menu's spawned cells and translates each cell's text field when it matches a
        /// mapped name.
        /// </summary>
        private static int LocalizeSettingCells(
            object menuInstance,
            Dictionary<string, string> map)
        {
            // The cells are read from the m_spawnedCells field; a missing field or a value that is
            // not a list localizes nothing.
            FieldInfo cellsField = AccessTools.Field(menuInstance.GetType(), "m_spawnedCells");
            IList cells = cellsField != null ? cellsField.GetValue(menuInstance) as IList : null;
            if (cells == null) return 0;
            int changed = 0;
            foreach (object cell in cells)
            {
                if (cell == null) continue;
                FieldInfo textField = AccessTools.Field(cell.GetType(), "m_text");
                TMP_Text text = textField != null
                    ? textField.GetValue(cell) as TMP_Text : null;
                if (ApplyLocalizedText(text, map)) changed++;
            }
            return changed;
        }

        /// <summary>
        /// Translates every tab label under the menu, including inactive ones, but only while this
        /// plug-in's page, or no page, is selected.
        /// </summary>
        private static int LocalizeTabs(
            object menuInstance,
            Dictionary<string, string> map)
        {
            // Tabs of other mods' pages could match a shared name such as "Basic", so they are
            // left alone.
            if (!IsOwnedMenuContext(menuInstance)) return 0;
            Component menu = menuInstance as Component;
            Type tabType = AccessTools.TypeByName(TabsButtonTypeName);
            if (menu == null || tabType == null) return 0;
            int changed = 0;
            foreach (Component button in menu.GetComponentsInChildren(tabType, true))
            {
                foreach (TMP_Text text in button.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (ApplyLocalizedText(text, map)) changed++;
                }
            }
            return changed;
        }

        /// <summary>
        /// An empty or missing selectedMod counts as ours; the comparison ignores case.
        /// </summary>
        private static bool IsOwnedMenuContext(object menuInstance)
        {
            FieldInfo field = AccessTools.Field(menuInstance.GetType(), "selectedMod");
            string selectedMod = field != null
                ? field.GetValue(menuInstance) as string : null;
            return string.IsNullOrEmpty(selectedMod)
                || string.Equals(
                    selectedMod,
                    "Fog&ColdControl",
                    StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces the whole text when its trimmed form is a map key and the translation differs
        /// from the current text.
        /// </summary>
        private static bool ApplyLocalizedText(
            TMP_Text text,
            Dictionary<string, string> map)
        {
            if (text == null) return false;
            string original = text.text;
            if (string.IsNullOrEmpty(original)) return false;
            string localized;
            // Equal texts are skipped, so a repeated pass reports no change.
            if (!map.TryGetValue(original.Trim(), out localized)
                || string.IsNullOrEmpty(localized)
                || string.Equals(original, localized, StringComparison.Ordinal))
            {
                return false;
            }
            text.text = localized;
            return true;
        }
    }

    internal static class ModConfigPatchTypes
    {
        /// <summary>
        /// Also the BepInEx dependency GUID used in the plug-in's attribute.
        /// </summary>
        internal const string ModConfigAssemblyName =
            "com.github.PEAKModding.PEAKLib.ModConfig";
        internal const string MenuTypeName =
            "PEAKLib.ModConfig.Components.ModSettingsMenu";
        private const string FloatSettingUiTypeName = "Zorro.Settings.UI.FloatSettingUI";
        internal const string SettingInterfaceName = "PEAKLib.ModConfig.IBepInExProperty";

        /// <summary>
        /// Collects ShowSettings, OnEnable and UpdateSectionTabs(string) from the menu type when
        /// present, at most three methods.
        /// </summary>
        internal static List<MethodBase> ResolveMenuRefreshMethods()
        {
            List<MethodBase> methods = new List<MethodBase>();
            Type menuType = AccessTools.TypeByName(MenuTypeName);
            if (menuType == null) return methods;
            AddResolvedMethod(
                methods,
                AccessTools.Method(menuType, "ShowSettings", Type.EmptyTypes, null));
            AddResolvedMethod(
                methods,
                AccessTools.Method(menuType, "OnEnable", Type.EmptyTypes, null));
            AddResolvedMethod(
                methods,
                AccessTools.Method(menuType, "UpdateSectionTabs", new[] { typeof(string) }, null));
            return methods;
        }

        /// <summary>
        /// Skips nulls, open generic methods and duplicates, since Harmony cannot patch those.
        /// </summary>
        private static void AddResolvedMethod(List<MethodBase> methods, MethodBase method)
        {
            if (method == null || method.ContainsGenericParameters
                || methods.Contains(method)) return;
            methods.Add(method);
        }

        /// <summary>
        /// Logs at most once per flag, with the number of targets found.
        /// </summary>
        internal static void LogResolvedOnce(ref bool logged, string label, int targetCount)
        {
            if (logged) return;
            logged = true;
            Plugin.LogInfo(string.Format(
                "[Fog&ColdControl] ModConfig {0} targets: {1}.", label, targetCount));
        }

        /// <summary>
        /// Scans the interface's assembly for concrete implementers and takes each one's
        /// parameterless method of that name; an inherited method found for several types is added
        /// once.
        /// </summary>
        internal static List<MethodBase> ResolveSettingMethods(string methodName)
        {
            List<MethodBase> methods = new List<MethodBase>();
            try
            {
                Type interfaceType = AccessTools.TypeByName(SettingInterfaceName);
                // Without the interface type, ModConfig is taken as absent and the list stays
                // empty.
                if (interfaceType == null || interfaceType.Assembly == null) return methods;

                foreach (Type type in interfaceType.Assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters || !interfaceType.IsAssignableFrom(type)
                        || type == interfaceType) continue;
                    // AccessTools.Method also searches base types, so an implementer inheriting
                    // the method resolves to the base declaration.
                    MethodBase method = AccessTools.Method(
                        type,
                        methodName,
                        Type.EmptyTypes,
                        null);
                    if (method == null || method.ContainsGenericParameters || methods.Contains(method))
                        continue;
                    methods.Add(method);
                }
            }
            catch { }
            return methods;
        }

        /// <summary>
        /// GetFormattedString is matched by its single float parameter; other names, such as Setup,
        /// by name alone.
        /// </summary>
        internal static MethodBase ResolveFloatSettingMethod(string methodName)
        {
            Type type = AccessTools.TypeByName(FloatSettingUiTypeName);
            if (type == null) return null;
            return string.Equals(methodName, "GetFormattedString", StringComparison.Ordinal)
                ? AccessTools.Method(type, methodName, new[] { typeof(float) }, null)
                : AccessTools.Method(type, methodName, null, null);
        }
    }

    /// <summary>
    /// Estimates a guest's fog speed from the host's size snapshots, timed on Photon's clock, as
    /// the shrink over at least a five-second span.
    /// </summary>
    internal sealed class FogSpeedSamples
    {
        /// <summary>
        /// The shortest span between the oldest and newest samples before a speed is reported.
        /// </summary>
        private const double WindowSeconds = 5.0;
        /// <summary>
        /// A gap longer than this between snapshots, or since the last one, voids the estimate.
        /// </summary>
        private const double TimeoutSeconds = 12.0;

        private struct Sample
        {
            internal float Size;
            internal double Time;
        }

        /// <summary>
        /// Ordered by time; the oldest is kept just outside the window so the span can reach five
        /// seconds.
        /// </summary>
        private readonly List<Sample> _samples = new List<Sample>();
        /// <summary>
        /// The fog origin the samples belong to, -1 when there are none.
        /// </summary>
        private int _origin = -1;

        internal static bool IsValidSpeed(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f;
        }

        internal void Reset()
        {
            _samples.Clear();
            _origin = -1;
        }

        /// <summary>
        /// A stopped fog, a negative or non-finite size, or a bad time clears all samples.
        /// </summary>
        internal void Observe(int origin, float size, bool moving, double gameTime)
        {
            if (!moving || !IsValidSpeed(size) || double.IsNaN(gameTime) || double.IsInfinity(gameTime))
            {
                Reset();
                return;
            }

            if (_samples.Count > 0)
            {
                Sample latest = _samples[_samples.Count - 1];
                // Starts over on a new origin, a size grown by more than 0.01, time running
                // backwards or a gap over TimeoutSeconds.
                if (_origin != origin || size > latest.Size + 0.01f
                    || gameTime < latest.Time || gameTime - latest.Time > TimeoutSeconds)
                {
                    Reset();
                }
                else if (gameTime == latest.Time)
                {
                    // A second snapshot at the same timestamp adds nothing.
                    return;
                }
            }

            _origin = origin;
            _samples.Add(new Sample { Size = size, Time = gameTime });
            // Drops the oldest sample while the next one is also out of the window: with samples
            // at 0, 2, 4, 6 and 8, only the one at 0 goes, keeping a span of 6.
            while (_samples.Count > 2 && _samples[1].Time <= gameTime - WindowSeconds)
                _samples.RemoveAt(0);
        }

        /// <summary>
        /// Speed is the size lost per second between the oldest and newest samples.
        /// </summary>
        internal bool TryGetSpeed(int origin, double gameTime, out float speed)
        {
            speed = 0f;
            if (_origin != origin || _samples.Count < 2
                || double.IsNaN(gameTime) || double.IsInfinity(gameTime)) return false;
            Sample oldest = _samples[0];
            Sample newest = _samples[_samples.Count - 1];
            double elapsed = newest.Time - oldest.Time;
            // Fails until the samples span five seconds, or when the newest sample is over twelve
            // seconds old.
            if (elapsed < WindowSeconds || gameTime < newest.Time
                || gameTime - newest.Time > TimeoutSeconds) return false;
            // Size 400 at time 2 and 398.2 at time 8 give (400 - 398.2) / 6 = 0.3.
            speed = (float)((oldest.Size - newest.Size) / elapsed);
            // A growing fog or one below MinimumRate gives no speed, so the HUD shows --:--.
            return IsValidSpeed(speed) && speed >= FogEtaText.MinimumRate;
        }
    }

    internal static class GameplayRules
    {
        internal static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        internal static bool ShouldShowMovingFogSpeed(
            bool moving,
            bool paused,
            bool arrived,
            float speed)
        {
            return moving && !paused && !arrived && IsFinite(speed) && speed > 0f;
        }

        /// <summary>
        /// The height above the hazard surface, clamped at 0; a player at 120 over fog at 95 is 25
        /// away.
        /// </summary>
        internal static bool TryGetVerticalHazardDistance(
            float playerHeight,
            float surfaceHeight,
            out float distance)
        {
            distance = 0f;
            if (!IsFinite(playerHeight) || !IsFinite(surfaceHeight)) return false;
            // Differences of finite values can still overflow, so the result is checked again.
            float rawDistance = playerHeight - surfaceHeight;
            if (!IsFinite(rawDistance)) return false;
            distance = Math.Max(rawDistance, 0f);
            return true;
        }

        internal static bool ShouldBlockFogStatus(
            bool localCharacter,
            bool skeleton,
            int statusIndex,
            bool fogSource,
            bool suppressFog)
        {
            // The blocked status depends on the character form: Injury for a skeleton, Cold
            // otherwise. Blocking only happens for the local character while a fog source is
            // active.
            return localCharacter && fogSource && suppressFog
                && statusIndex == (int)(skeleton
                    ? CharacterAfflictions.STATUSTYPE.Injury : CharacterAfflictions.STATUSTYPE.Cold);
        }

        /// <summary>
        /// Night cold per second: zero when disabled, for skeletons, from progress 3 on, and for a
        /// day value of 0.5 or more.
        /// </summary>
        internal static float GetNightColdRate(
            bool enabled,
            bool skeleton,
            int progress,
            float dayFactor,
            float baseRate)
        {
            // Any non-finite or non-positive input also yields zero.
            if (!enabled || skeleton || progress >= 3 || !IsFinite(dayFactor)
                || dayFactor >= 0.5f || !IsFinite(baseRate) || baseRate <= 0f) return 0f;
            // Darker times chill more: at a day value of 0.2 the rate is 0.8 times the base rate.
            return baseRate * (1f - Math.Max(0f, dayFactor));
        }

        /// <summary>
        /// Negative inputs are treated as zero, and any non-finite input or result gives zero.
        /// </summary>
        internal static float GetFogDamageRate(float baseRate, float difficulty)
        {
            float result = IsFinite(baseRate) && IsFinite(difficulty)
                ? Math.Max(0f, baseRate) * Math.Max(0f, difficulty) : 0f;
            return IsFinite(result) ? result : 0f;
        }

        /// <summary>
        /// Counts the remaining time down by the Photon time elapsed since the toggle, scaled by
        /// the game's time scale.
        /// </summary>
        internal static float GetWeatherRemaining(
            float remaining,
            double sentAt,
            double now,
            float timeScale)
        {
            // A sentAt ahead of now counts as zero elapsed; 60 seconds left, 12.4 seconds later at
            // scale 1, leaves 47.6, and the result never drops below zero.
            double elapsed = Math.Max(0d, now - sentAt);
            return (float)Math.Max(0d, remaining - elapsed * timeScale);
        }
    }

    /// <summary>
    /// Per-actor balance of one status owed to that actor, built up every frame and handed out
    /// whole on send frames.
    /// </summary>
    internal sealed class StatusCompensationLedger
    {
        private struct Entry
        {
            internal int Status;
            internal float Pending;
        }

        /// <summary>
        /// One entry per actor; a missing actor reads as a zero entry.
        /// </summary>
        private readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();

        /// <summary>
        /// Adds rate times elapsed time to the actor's balance and, on a send, returns it and
        /// removes the entry, so the next period starts at zero.
        /// </summary>
        internal float Accumulate(int actor, int status, float rate, float gameElapsed, bool send)
        {
            Entry entry;
            _entries.TryGetValue(actor, out entry);
            // A change of status, such as becoming a skeleton, drops the balance of the old
            // status.
            if (entry.Status != status) entry.Pending = 0f;
            entry.Status = status;
            // Invalid, zero or negative rates and times add nothing, and a total that overflows is
            // ignored.
            if (GameplayRules.IsFinite(rate) && rate > 0f
                && GameplayRules.IsFinite(gameElapsed) && gameElapsed > 0f)
            {
                float total = entry.Pending + rate * gameElapsed;
                if (GameplayRules.IsFinite(total)) entry.Pending = total;
            }
            // With a rate of 0.0105 and frames adding up to one second, the send returns 0.0105.
            float amount = send ? entry.Pending : 0f;
            if (send) _entries.Remove(actor);
            else _entries[actor] = entry;
            return amount;
        }

        internal void Remove(int actor)
        {
            _entries.Remove(actor);
        }

        internal void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// Removes the balance of every actor not in the given set.
        /// </summary>
        internal void Retain(HashSet<int> actors)
        {
            foreach (int stale in _entries.Keys.Where(actor => !actors.Contains(actor)).ToArray())
                _entries.Remove(stale);
        }
    }
}
