/*
 * Binds entries in the plug-in's config file and, when the options-menu plug-in is loaded, adds a
 * menu control for each. Each bind goes through MyConfig, so MyConfig must be set before any call.
 * The menu calls sit in separate non-inlined methods that run only after OptionsInstalled is
 * checked.
 */
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    // Entries in the plug-in's config file; with the options-menu mod installed, each entry also
    // shows there.
    public static class Config
    {
        public const string optionsGuid = "com.rune580.riskofoptions";

        public static ConfigFile MyConfig;

        /// <summary>
        /// Looked up on every call in the loader's table of loaded plug-ins, keyed by optionsGuid.
        /// </summary>
        private static bool OptionsInstalled => Chainloader.PluginInfos.ContainsKey(optionsGuid);

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description)
        {
            ConfigEntry<T> entry = MyConfig.Bind(section, name, defaultValue, description);
            // The entry is bound either way; without the options menu only the menu step is
            // skipped.
            if (OptionsInstalled) AddOption(entry);
            return entry;
        }

        public static ConfigEntry<float> BindAndOptionsStepSlider(string section, string name, float defaultValue, string description, float min, float max, float increment, string formatString)
        {
            // The same min and max go into the entry's acceptable range here and into the slider
            // below, so the file and the menu share one range.
            ConfigEntry<float> entry = MyConfig.Bind(section, name, defaultValue, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));
            if (OptionsInstalled) AddStepSlider(entry, min, max, increment, formatString);
            return entry;
        }

        // The icon may be null: the options menu then keeps its own.
        public static void SetModInfo(Sprite icon, string description)
        {
            if (OptionsInstalled) SetOptionsModInfo(icon, description);
        }

        // True once per press: on the step the key goes down with its modifiers held.
        public static bool GetKeyPressed(KeyboardShortcut shortcut) => shortcut.IsDown();

        // NoInlining: the options-menu types are only resolved when these run, after checking it is installed.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddOption<T>(ConfigEntry<T> entry)
        {
            // Bool entries become check boxes and keyboard shortcuts become key binds. Enum types
            // get a choice option. Any other type gets only a logged warning and no menu control.
            switch (entry)
            {
                case ConfigEntry<bool> toggle: ModSettingsManager.AddOption(new CheckBoxOption(toggle)); break;
                case ConfigEntry<KeyboardShortcut> key: ModSettingsManager.AddOption(new KeyBindOption(key)); break;
                default:
                    if (typeof(T).IsEnum) ModSettingsManager.AddOption(new ChoiceOption(entry));
                    else Log.Warning("opcao sem tipo no menu: " + entry.Definition.Key);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddStepSlider(ConfigEntry<float> entry, float min, float max, float increment, string formatString)
        {
            // Increment sets the slider's step and formatString sets how the value is shown.
            ModSettingsManager.AddOption(new StepSliderOption(entry, new StepSliderConfig { min = min, max = max, increment = increment, formatString = formatString }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetOptionsModInfo(Sprite icon, string description)
        {
            ModSettingsManager.SetModDescription(description);
            if (icon) ModSettingsManager.SetModIcon(icon);
        }
    }
}
