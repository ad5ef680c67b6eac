// Stand-in for the game's own types, as a publicized game assembly shows them, and for its Zorro
// libraries. The vanilla methods that the plug-in patches keep the small piece of game behaviour
// that the patch changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance;
        protected virtual void Awake() => Instance = (T)this;
    }
}

namespace Zorro.Settings.UI
{
    public class FloatSettingUI : MonoBehaviour
    {
        public Slider slider;

        public void Setup(object setting) => slider.wholeNumbers = true;

        public string GetFormattedString(float value) => value.ToString("0", CultureInfo.InvariantCulture);
    }
}

public enum Segment { Beach, Tropics, Alpine, Caldera, TheKiln, Peak, last_climb }

public class Biome
{
    public enum BiomeType { Shore = 0, Tropics = 1, Alpine = 2, Volcano = 3, Peak = 5, Mesa = 6, Roots = 7 }
}

public static class RunSettings
{
    public static bool isMiniRun;
}

public static class LocalizedText
{
    public enum Language { English, SimplifiedChinese }
    public static Language CURRENT_LANGUAGE;
}

public static class Ascents
{
    public static int currentAscent;
    public static bool fogEnabled => currentAscent >= 0;
    public static bool isNightCold => currentAscent >= 5;
    public static float nightColdRate => 0.005f;
    public static float etcDamageMultiplier { get; set; } = 1f;
}

public class DayNightManager : MonoBehaviour
{
    public static DayNightManager instance;
    public float isDay = 1f;
    private void Awake() => instance = this;
}

public class CharacterData
{
    public bool dead, isSkeleton;
}

/// <summary>Its GameObject holds a PhotonView and CharacterAfflictions, added before it.</summary>
public class Character : MonoBehaviour
{
    public class CharacterRefs
    {
        public CharacterAfflictions afflictions;
        public PhotonView view;
    }

    public static Character localCharacter;
    public static List<Character> AllCharacters = new List<Character>();
    public CharacterData data = new CharacterData();
    public CharacterRefs refs = new CharacterRefs();
    public Vector3 Center;

    private void Awake()
    {
        AllCharacters.Add(this);
        refs.view = GetComponent<PhotonView>();
        refs.afflictions = GetComponent<CharacterAfflictions>();
        refs.afflictions.character = this;
    }

    /// <summary>The fog's cold at a rate per second, as Injury at an eighth of it for a skeleton.</summary>
    internal void Chill(float rate)
    {
        bool skeleton = data.isSkeleton;
        refs.afflictions.AddStatus(
            skeleton ? CharacterAfflictions.STATUSTYPE.Injury : CharacterAfflictions.STATUSTYPE.Cold,
            (skeleton ? rate / 8f : rate) * Time.deltaTime);
    }
}

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Crab, Curse, Drowsy, Weight, Hot, Thorns, Spores, Web }

    public Character character;
    private readonly float[] currentStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];

    public bool AddStatus(STATUSTYPE statusType, float amount, bool fromRPC = false, bool playEffects = true, bool notify = true)
    {
        currentStatuses[(int)statusType] = Math.Max(0f, currentStatuses[(int)statusType] + amount);
        return true;
    }

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];

    [PunRPC]
    public void RPC_ApplyStatusesFromFloatArray(float[] deltas, PhotonMessageInfo info)
    {
        if (!info.Sender.IsMasterClient) return;
        for (int i = 0; i < deltas.Length; i++) currentStatuses[i] = Math.Max(0f, currentStatuses[i] + deltas[i]);
    }
}

/// <summary>The vertical fog: no static instance.</summary>
public class Fog : MonoBehaviour
{
    public float fogHeight, amount = 0.0105f;

    private void Update() => MakePlayerCold();

    public void MakePlayerCold()
    {
        Character local = Character.localCharacter;
        if (local != null && local.Center.y < fogHeight) local.Chill(amount);
    }
}

public class FogSphere : MonoBehaviour
{
    public float currentSize, ENABLE = 1f;
    public Vector3 fogPoint;

    private void Update() => SetSharderVars();

    public void SetSharderVars()
    {
        Character local = Character.localCharacter;
        if (ENABLE == 1f && local != null && Vector3.Distance(local.Center, fogPoint) > currentSize) local.Chill(0.0105f);
    }
}

public class OrbFogHandler : Singleton<OrbFogHandler>
{
    public float speed = 0.3f, maxWaitTime = 500f, currentWaitTime, currentSize = 400f;
    public bool hasArrived, isMoving;
    public bool PlayersAreResting { get; set; }
    public int currentID { get; private set; }
    public FogSphere sphere;
    public PhotonView photonView;

    public void Start() => photonView = GetComponent<PhotonView>();

    private void Update()
    {
        sphere.currentSize = currentSize;
        if (hasArrived || !Ascents.fogEnabled) return;
        if (isMoving) Move();
        else WaitToMove();
    }

    public void WaitToMove()
    {
        if (!PlayersAreResting) currentWaitTime += Time.deltaTime;
        if (currentWaitTime > maxWaitTime && PhotonNetwork.IsMasterClient) photonView.RPC(nameof(StartMovingRPC), RpcTarget.All);
    }

    public void Move()
    {
        currentSize -= speed * Time.deltaTime;
        if (currentSize > 30f) return;
        hasArrived = true;
        isMoving = false;
    }

    public void SetFogOrigin(int id)
    {
        currentID = id;
        hasArrived = isMoving = false;
        currentWaitTime = 0f;
    }

    [PunRPC]
    public void RPCA_SyncFog(float s, bool moving)
    {
        currentSize = s;
        isMoving = moving;
    }

    [PunRPC]
    public void RPC_InitFog(int originId, float s, bool arrived, bool moving, PhotonMessageInfo info)
    {
        currentID = originId;
        currentSize = s;
        hasArrived = arrived;
        isMoving = moving;
    }

    [PunRPC]
    public void StartMovingRPC()
    {
        currentWaitTime = 0f;
        isMoving = true;
    }
}

public class MapHandler : Singleton<MapHandler>
{
    public class MapSegment
    {
        public Biome.BiomeType biome;
        public bool hasVariant;
        public int variantBiomeIndex;
    }

    public static bool ExistsAndInitialized => Instance != null;
    public MapSegment[] segments, variantSegments;
    public List<Biome.BiomeType> biomes = new List<Biome.BiomeType>();
    public Segment currentSegment;

    public Segment GetCurrentSegment() => currentSegment;

    /// <summary>Moves the map on; the fog's next origin is the new segment.</summary>
    public void GoToSegment(Segment segment)
    {
        currentSegment = segment;
        Singleton<OrbFogHandler>.Instance?.SetFogOrigin((int)segment);
    }
}

public class Campfire : MonoBehaviour
{
    public Segment advanceToSegment;
    public bool lit;

    [PunRPC]
    public void Light_Rpc(bool updateSegment)
    {
        lit = true;
        if (updateSegment) Singleton<MapHandler>.Instance.GoToSegment(advanceToSegment);
    }
}

public class StormVisual : MonoBehaviour
{
    public enum StormType { Rain, Snow, Wind }
    public StormType stormType;
}

public class WindChillZone : MonoBehaviour
{
    public bool windActive, localCharacterInsideBounds;
    public float untilSwitch;

    [PunRPC]
    public void RPCA_ToggleWind(bool set, Vector3 windDir, float untilSwitch)
    {
        windActive = set;
        this.untilSwitch = untilSwitch;
    }
}
