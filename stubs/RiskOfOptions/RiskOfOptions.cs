// Stand-in for the options-menu mod: a plug-in that keeps the options other mods hand it (one per
// config entry, with its kind). Nothing is drawn.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace RiskOfOptions
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, "RiskOfOptions", "2.8.2")]
    public class RiskOfOptionsPlugin : BaseUnityPlugin { }

    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "com.rune580.riskofoptions";
    }

    public static class ModSettingsManager
    {
        public static readonly List<Options.BaseOption> options = new List<Options.BaseOption>();

        public static void AddOption(Options.BaseOption option) => options.Add(option);
        /// <summary>
        /// Empty in this stub; the real RiskOfOptions shows this description on the mod's options
        /// page.
        /// </summary>
        public static void SetModDescription(string desc) { }
        public static void SetModIcon(Sprite iconSprite) { }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class StepSliderConfig
    {
        public float min, max = 100f, increment = 1f;
        public string formatString = "{0}";
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public ConfigEntryBase entry { get; }
        protected BaseOption(ConfigEntryBase entry) { this.entry = entry; }
    }

    public class CheckBoxOption : BaseOption { public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry) { } }
    public class ChoiceOption : BaseOption { public ChoiceOption(ConfigEntryBase configEntry) : base(configEntry) { } }
    public class KeyBindOption : BaseOption { public KeyBindOption(ConfigEntry<KeyboardShortcut> configEntry) : base(configEntry) { } }

    public class StepSliderOption : BaseOption
    {
        /// <summary>
        /// The slider config is dropped here; the real option uses its range and step.
        /// </summary>
        public StepSliderOption(ConfigEntry<float> configEntry, OptionConfigs.StepSliderConfig config) : base(configEntry) { }
    }
}
