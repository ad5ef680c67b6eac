/*
 * Checks how the mod holds back orb and vertical fog cold, limits its fog-status block to the
 * local player, applies its own night-cold rule, and lets the host settle guests' fog cold through
 * a ledger.
 */
using Photon.Realtime;
using UnityEngine;
using Xunit;
using static CharacterAfflictions.STATUSTYPE;

namespace FogColdControl.Tests
{
    public class FogColdTests : Scene
    {
        /// <summary>
        /// With a handler size of 100 and the local character 500 units along z, the tests below
        /// see orb fog cold accrue once suppression is off.
        /// </summary>
        public FogColdTests()
        {
            Handler.currentSize = 100f;
            Local.Center = new Vector3(0f, 0f, 500f);
        }

        [Theory]
        [InlineData(false, Cold)]
        [InlineData(true, Injury)]
        public void OrbFogColdIsBlockedForTheLocalPlayerWhileSuppressed(bool skeleton, CharacterAfflictions.STATUSTYPE status)
        {
            Local.data.isSkeleton = skeleton;
            Run(1f);
            Assert.Equal(0f, Status(Local, status));

            Set("Suppress Fog Cold", false);
            Run(1f);
            // The skeleton case reads Injury and expects one eighth of the amount: 0.0105 / 8 =
            // 0.0013125 after one second.
            Assert.Equal(skeleton ? 0.0105f / 8f : 0.0105f, Status(Local, status), 5);
        }

        [Fact]
        public void VerticalFogColdIsSkippedWhileSuppressed()
        {
            Local.Center = Vector3.zero;
            new GameObject("Fog", typeof(Fog)).GetComponent<Fog>().fogHeight = 10f;
            Run(1f);
            Assert.Equal(0f, Status(Local, Cold));

            Set("Enable Mod", false);
            Run(1f);
            Assert.Equal(0.0105f, Status(Local, Cold), 5);
        }

        [Fact]
        public void FogStatusScopeBlocksOnlyTheLocalFogStatusAndNeverGoesBelowZero()
        {
            Character guest = AddCharacter("Guest", new Player { ActorNumber = 2 });
            // End runs before any Begin: if it pushed the scope below zero, the following Begin
            // would not block and the next assertion would fail.
            Plugin.EndLocalFogStatusSource();
            Plugin.BeginLocalFogStatusSource();
            Assert.False(Local.refs.afflictions.AddStatus(Cold, 1f));
            Assert.True(Local.refs.afflictions.AddStatus(Hunger, 1f));
            Assert.True(guest.refs.afflictions.AddStatus(Cold, 1f));
            Plugin.EndLocalFogStatusSource();
            Assert.True(Local.refs.afflictions.AddStatus(Cold, 1f));
        }

        [Fact]
        public void NightColdReplacesTheGamesOwn()
        {
            Local.Center = Vector3.zero;
            Ascents.currentAscent = 5;
            DayNightManager.instance.isDay = 0f;
            Run(2f);
            Assert.False(Ascents.isNightCold);
            Assert.Equal(2f * Ascents.nightColdRate, Status(Local, Cold), 5);

            Set("Night Cold", false);
            Run(2f);
            Assert.Equal(2f * Ascents.nightColdRate, Status(Local, Cold), 5);
        }

        [Fact]
        public void NightColdStopsByDayFromTheAlpineOnAndForSkeletons()
        {
            // The first argument is true throughout; a fourth argument of 0.2 gives 0.8, while 0.5
            // there, a third argument of 3 or a true second argument each give zero.
            Assert.Equal(0.8f, GameplayRules.GetNightColdRate(true, false, 0, 0.2f, 1f), 5);
            Assert.Equal(0f, GameplayRules.GetNightColdRate(true, false, 0, 0.5f, 1f));
            Assert.Equal(0f, GameplayRules.GetNightColdRate(true, false, 3, 0f, 1f));
            Assert.Equal(0f, GameplayRules.GetNightColdRate(true, true, 0, 0f, 1f));
        }

        [Fact]
        public void HostPaysBackGuestFogColdOnceASecond()
        {
            Character guest = AddCharacter("Guest", new Player { ActorNumber = 2 });
            guest.Center = Local.Center;
            guest.refs.afflictions.AddStatus(Cold, 0.5f);
            Run(0.5f);
            // Nothing is paid back at half a second; at one second the guest's Cold drops by one
            // second of fog cold, from 0.5 to 0.4895.
            Assert.Equal(0.5f, Status(guest, Cold));
            Run(0.5f);
            Assert.Equal(0.5f - 0.0105f, Status(guest, Cold), 5);
        }

        [Fact]
        public void LedgerPaysEachAmountOnceAndDropsWhatAStatusSwitchOrALeaverOwes()
        {
            // A false call only accumulates, and the next true call pays it once; switching the
            // second argument from 2 to 0 pays 0.5, not the 2 both amounts would sum to, and after
            // Retain keeps only 2, nothing is left to pay for 3.
            StatusCompensationLedger ledger = new StatusCompensationLedger();
            ledger.Accumulate(2, 2, 1f, 0.5f, false);
            Assert.Equal(1f, ledger.Accumulate(2, 2, 1f, 0.5f, true));
            Assert.Equal(0f, ledger.Accumulate(2, 2, 0f, 0.5f, true));

            ledger.Accumulate(2, 2, 1f, 0.5f, false);
            Assert.Equal(0.5f, ledger.Accumulate(2, 0, 1f, 0.5f, true));

            ledger.Accumulate(3, 2, 1f, 0.5f, false);
            ledger.Retain(new System.Collections.Generic.HashSet<int> { 2 });
            Assert.Equal(0f, ledger.Accumulate(3, 2, 0f, 0.5f, true));
        }
    }
}
