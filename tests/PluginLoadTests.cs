/*
 * Checks that loading the plug-in registers its instance and applies its Harmony patches to each
 * listed game method.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace FogColdControl.Tests
{
    public class PluginLoadTests : Scene
    {
        [Fact]
        public void LoadingThePluginAppliesEveryPatch()
        {
            Assert.Same(Plugin, Plugin.Instance);
            // Each patched method is named as declaring type plus method, so entries match the
            // listed strings.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            Assert.Contains("Fog.MakePlayerCold", patched);
            Assert.Contains("FogSphere.SetSharderVars", patched);
            Assert.Contains("OrbFogHandler.WaitToMove", patched);
            Assert.Contains("CharacterAfflictions.AddStatus", patched);
            Assert.Contains("WindChillZone.RPCA_ToggleWind", patched);
            Assert.Contains("FloatSettingUI.Setup", patched);
            Assert.Contains("ModSettingsMenu.ShowSettings", patched);
        }
    }
}
