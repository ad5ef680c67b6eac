/*
 * Checks the fog HUD's lines, how its panel fits a small screen, and when the next biome is
 * reported unknown.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Biome.BiomeType;
using static FogColdControl.HudNumericText;

namespace FogColdControl.Tests
{
    public class HudTests : Scene
    {
        public HudTests()
        {
            Local.Center = new Vector3(0f, 0f, 100f);
        }

        [Fact]
        public void HostShowsTheDelayLeftWhileWaitingAndNoSpeed()
        {
            Set("Fog Delay", 100f);
            // With a 100-second delay, 10 seconds run leaves 90, shown as 01:30; with no speed the
            // ETA is blank.
            Run(10f);
            Assert.Equal(
                new[] { "Fog waiting " + Compact("01:30"), "Distance " + Compact("300") + "m", "ETA " + Compact("--:--"), "Next Tropics" },
                HudTexts().Select(text => text.text));
        }

        [Fact]
        public void MovingFogShowsItsSpeedAndAnEtaOfDistanceOverSpeed()
        {
            Set("Fog Speed", 2f);
            Handler.StartMovingRPC();
            // At speed 2 the 300 m distance takes 150 seconds, shown as 02:30.
            Run(0.1f);
            Assert.Equal(
                new[] { "Fog rising", "Distance " + Compact("300") + "m", "ETA " + Compact("02:30"), "Speed " + Compact("2.00") + "/s", "Next Tropics" },
                HudTexts().Select(text => text.text));
        }

        [Fact]
        public void LargeUiScaleIsShrunkToFitASmallCanvas()
        {
            Screen.width = 400;
            Screen.height = 300;
            Set("UI Scale", 2.5f);
            Run(0.1f);
            RectTransform panel = (RectTransform)HudTexts()[0].transform.parent;
            // A UI scale of 2.5 ends up between 0.5 and 2.4, and the scaled panel spans exactly
            // the 400-pixel width.
            Assert.InRange(panel.localScale.x, 0.5f, 2.4f);
            Assert.Equal(400f, panel.sizeDelta.x * panel.localScale.x, 3);
        }

        [Fact]
        public void NextBiomeIsUnknownPastTheLastSegmentOrThroughALoopedVariantChain()
        {
            Assert.False(NextBiomeResolver.TryGetNextBiome(Map, Segment.Caldera, out _));
            // A variant list whose only entry itself has a variant, together with a variant on
            // segment 1, leaves Beach with no answer.
            Map.variantSegments = new[] { new MapHandler.MapSegment { biome = Tropics, hasVariant = true } };
            Map.segments[1].hasVariant = true;
            Assert.False(NextBiomeResolver.TryGetNextBiome(Map, Segment.Beach, out _));
        }
    }
}
