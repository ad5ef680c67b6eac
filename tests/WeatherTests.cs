/*
 * Checks the snowstorm warning line: its countdown while a storm ends or arrives, its language,
 * its absence outside the zone, and the layout rules that reject a line.
 */
using UnityEngine;
using Xunit;
using static FogColdControl.HudNumericText;

namespace FogColdControl.Tests
{
    public class WeatherTests : Scene
    {
        private readonly WindChillZone _zone;

        public WeatherTests()
        {
            // Each test starts with a wind chill zone holding a snow storm visual and the local
            // character inside its bounds.
            _zone = new GameObject("Zone", typeof(WindChillZone)).GetComponent<WindChillZone>();
            GameObject storm = new GameObject("Storm", typeof(StormVisual));
            storm.GetComponent<StormVisual>().stormType = StormVisual.StormType.Snow;
            storm.transform.SetParent(_zone.transform);
            _zone.localCharacterInsideBounds = true;
        }

        [Fact]
        public void SnowstormLineCountsDownToItsEndAndGoesOnceTheTimeRunsOut()
        {
            _zone.RPCA_ToggleWind(true, Vector3.zero, 30f);
            Run(0.1f);
            Assert.Equal("<color=#FF7B7B>Snowstorm</color> ending in " + Compact("30") + " seconds!", WeatherLine()?.text);
            Run(2f);
            Assert.Equal("<color=#FF7B7B>Snowstorm</color> ending in " + Compact("28") + " seconds!", WeatherLine()?.text);
            // After 30 seconds in total the countdown has run out and no line is shown.
            Run(28f);
            Assert.Null(WeatherLine()?.text);
        }

        [Fact]
        public void IncomingStormLineReadsInTheGamesLanguageOnlyInsideTheZone()
        {
            _zone.windActive = true;
            // With wind already active, turning it off for 10 seconds is reported as an arriving
            // storm.
            _zone.RPCA_ToggleWind(false, Vector3.zero, 10f);
            Run(0.1f);
            Assert.Equal("<color=#FF7B7B>Snowstorm</color> arriving in " + Compact("10") + " seconds!", WeatherLine()?.text);
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
            Run(0.1f);
            Assert.Equal("<color=#FF7B7B>暴风雪</color>将在" + Compact("10") + "秒后到来！", WeatherLine()?.text);
            _zone.localCharacterInsideBounds = false;
            Run(0.1f);
            Assert.Null(WeatherLine()?.text);
        }

        [Fact]
        public void WeatherLineIsRejectedWhenItWouldShrinkUnreadablyOrCannotFitUnderALocator()
        {
            // Fitting against 400 gives a scale of 400/560, about 0.714, while 300 in the same
            // place is refused; the centre check also fails for the span 0 to 1000 with 40 and 45.
            Assert.True(WeatherWarningLayout.TryFitLine(300f, 30f, 200f, 400f, out _, out float scale));
            Assert.Equal(400f / 560f, scale, 5);
            Assert.False(WeatherWarningLayout.TryFitLine(300f, 30f, 200f, 300f, out _, out _));
            Assert.False(WeatherWarningLayout.TryGetCenterY(0f, 1000f, 40f, 45f, out _));
        }
    }
}
