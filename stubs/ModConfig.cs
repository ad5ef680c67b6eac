// Stand-in for the optional PEAKLib.ModConfig plug-in: one setting per BepInEx entry, and a menu that
// lays out a row per setting (from GetDisplayName) and a tab per section (from GetCategory).
using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Settings.UI;

namespace PEAKLib.ModConfig
{
    internal interface IBepInExProperty
    {
        ConfigEntryBase ConfigBase { get; }
    }

    public class BepInExSetting : IBepInExProperty
    {
        public BepInExSetting(ConfigEntryBase entry) => ConfigBase = entry;
        public ConfigEntryBase ConfigBase { get; }

        public string GetDisplayName() => ConfigBase.Definition.Key;

        public string GetCategory() => ConfigBase.Definition.Section;
    }
}

namespace PEAKLib.ModConfig.Components
{
    public class ModdedTABSButton : MonoBehaviour { }

    public class ModSettingsCell : MonoBehaviour
    {
        public TMP_Text m_text;
    }

    public class ModSettingsMenu : MonoBehaviour
    {
        public static ModSettingsMenu Instance { get; private set; }
        public string selectedMod;
        /// <summary>The config files of the loaded plug-ins, as the menu finds them.</summary>
        public readonly List<ConfigFile> configs = new List<ConfigFile>();
        public readonly List<ModSettingsCell> m_spawnedCells = new List<ModSettingsCell>();

        private void Awake() => Instance = this;

        public void ShowSettings()
        {
            List<string> sections = new List<string>();
            foreach (ConfigFile config in configs)
            {
                foreach (ConfigEntryBase entry in config.Values)
                {
                    BepInExSetting setting = new BepInExSetting(entry);
                    ModSettingsCell cell = AddChild<ModSettingsCell>(entry.Definition.Key);
                    cell.m_text = cell.gameObject.AddComponent<TextMeshProUGUI>();
                    cell.m_text.text = setting.GetDisplayName();
                    m_spawnedCells.Add(cell);
                    if (entry is ConfigEntry<float>)
                    {
                        FloatSettingUI ui = cell.gameObject.AddComponent<FloatSettingUI>();
                        ui.slider = cell.gameObject.AddComponent<Slider>();
                        ui.Setup(setting);
                    }
                    string section = setting.GetCategory();
                    if (sections.Contains(section)) continue;
                    sections.Add(section);
                    AddChild<ModdedTABSButton>(section).gameObject.AddComponent<TextMeshProUGUI>().text = section;
                }
            }
        }

        private T AddChild<T>(string name) where T : Component
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(transform);
            return child.AddComponent<T>();
        }
    }
}
