/*
 * Checks that the mod's own rows and tabs in the settings menu follow the game's language and that
 * its float sliders show decimals, while another config's entries stay as they are.
 */
using System.Linq;
using BepInEx.Configuration;
using PEAKLib.ModConfig.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zorro.Settings.UI;

namespace FogColdControl.Tests
{
    public class ModConfigTests : Scene
    {
        private readonly ModSettingsMenu _menu = new GameObject("Menu", typeof(ModSettingsMenu)).GetComponent<ModSettingsMenu>();

        public ModConfigTests()
        {
            // A second config with one float under General gives a foreign row and tab, which stay
            // in English and keep whole-number steps.
            ConfigFile other = new ConfigFile();
            other.Bind("General", "Other Float", 1f, string.Empty);
            _menu.configs.Add(Plugin.Config);
            _menu.configs.Add(other);
        }

        private string[] Rows()
        {
            return _menu.m_spawnedCells.Select(cell => cell.m_text.text).ToArray();
        }

        private string[] Tabs()
        {
            return _menu.GetComponentsInChildren<ModdedTABSButton>().Select(tab => tab.GetComponent<TMP_Text>().text).ToArray();
        }

        [Fact]
        public void OwnRowsAndTabsReadInChineseAndTurnBackToEnglishWithoutReopening()
        {
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.SimplifiedChinese;
            _menu.ShowSettings();
            Run(0.1f);
            Assert.Equal(new[] { "启用模组", "阻止雾气寒冷", "夜间寒冷", "雾气速度", "雾气延迟", "界面 X", "界面 Y", "界面缩放", "Other Float" }, Rows());
            Assert.Equal(new[] { "基础", "界面", "General" }, Tabs());

            // Only Run follows the switch, with no second ShowSettings, and the own rows and tabs
            // return to English.
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;
            Run(0.1f);
            Assert.Equal(new[] { "Enable Mod", "Suppress Fog Cold", "Night Cold", "Fog Speed", "Fog Delay", "UI X", "UI Y", "UI Scale", "Other Float" }, Rows());
            Assert.Equal(new[] { "Basic", "HUD", "General" }, Tabs());
        }

        [Fact]
        public void OwnFloatsShowTheirDecimalsAndTheirSlidersMoveInFractions()
        {
            _menu.ShowSettings();
            // Cell 3 is Fog Speed and cell 8 the other config's float, following the row order in
            // the test above.
            FloatSettingUI fogSpeed = _menu.m_spawnedCells[3].GetComponent<FloatSettingUI>();
            // Decimals show only as needed: 0.35 keeps two places, while 2 shows none.
            Assert.Equal("0.35", fogSpeed.GetFormattedString(0.35f));
            Assert.Equal("2", fogSpeed.GetFormattedString(2f));
            Assert.False(fogSpeed.slider.wholeNumbers);
            Assert.True(_menu.m_spawnedCells[8].GetComponent<Slider>().wholeNumbers);
        }
    }
}
