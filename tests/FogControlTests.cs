/*
 * Checks when the fog starts and how fast it moves: after Fog Delay at Fog Speed for the host,
 * after the game's own wait with the mod off, again after a lit campfire, and from the master's
 * snapshots on a guest.
 */
using Photon.Pun;
using Photon.Realtime;
using Xunit;

namespace FogColdControl.Tests
{
    public class FogControlTests : Scene
    {
        public FogControlTests()
        {
            // A game wait of 5 seconds against a Fog Delay of 10 lets the tests tell which wait
            // started the fog.
            Handler.maxWaitTime = 5f;
            Set("Fog Delay", 10f);
            Set("Fog Speed", 2f);
        }

        [Fact]
        public void HostStartsTheFogAfterFogDelayAndMovesItAtFogSpeed()
        {
            Ascents.currentAscent = -1;
            Assert.True(Ascents.fogEnabled);
            Handler.PlayersAreResting = true;
            Run(20f);
            Handler.PlayersAreResting = false;
            // The 20 resting seconds do not count toward the delay; two seconds at speed 2 then
            // shrink the size by 4.
            Run(9.5f);
            Assert.False(Handler.isMoving);
            Run(1f);
            Assert.True(Handler.isMoving);
            float size = Handler.currentSize;
            Run(2f);
            Assert.Equal(size - 4f, Handler.currentSize, 3);
        }

        [Fact]
        public void WithTheModOffTheGamesOwnWaitStartsTheFog()
        {
            Set("Enable Mod", false);
            Ascents.currentAscent = -1;
            Assert.False(Ascents.fogEnabled);
            Ascents.currentAscent = 0;
            // 5.5 seconds passes the game's 5-second wait, and the speed is the game's 0.3 rather
            // than the mod's 2.
            Run(5.5f);
            Assert.True(Handler.isMoving);
            Assert.Equal(0.3f, Handler.speed);
        }

        [Fact]
        public void LitCampfireRestartsTheDelay()
        {
            Run(8f);
            Campfire campfire = new UnityEngine.GameObject("Campfire", typeof(Campfire)).GetComponent<Campfire>();
            campfire.Light_Rpc(false);
            // Sixteen seconds in total exceed the 10-second delay, yet the fog waits until 10.5
            // seconds after the campfire was lit.
            Run(8f);
            Assert.False(Handler.isMoving);
            Run(2.5f);
            Assert.True(Handler.isMoving);
        }

        [Fact]
        public void GuestSpeedIsTheSizeLostPerSecondInTheMastersSnapshots()
        {
            PhotonNetwork.LocalPlayer.IsMasterClient = false;
            Handler.RPC_InitFog(0, 100f, false, true, new PhotonMessageInfo(new Player { ActorNumber = 2 }));
            PhotonNetwork.Time = 5d;
            Handler.RPCA_SyncFog(90f, true);
            Assert.False(Plugin.TryGetFogSpeed(Handler, out _));

            PhotonNetwork.Time = 10d;
            Handler.RPC_InitFog(0, 80f, false, true, new PhotonMessageInfo(new Player { IsMasterClient = true }));
            for (int second = 11; second <= 16; second++)
            {
                PhotonNetwork.Time = second;
                // Snapshots one second apart each lose 2 in size, from 78 at 11 to 68 at 16, so
                // the speed reads 2.
                Handler.RPCA_SyncFog(80f - 2f * (second - 10), true);
            }
            Assert.True(Plugin.TryGetFogSpeed(Handler, out float speed));
            Assert.Equal(2f, speed, 3);
        }
    }
}
