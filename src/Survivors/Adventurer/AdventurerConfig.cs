/*
 * Binds the Adventurer's BepInEx settings in Init and exposes each one through a read-only
 * property. Before Init has run, each property returns the same default that Init binds. The two
 * slider properties also clamp to 0 up to their max constant. Init also registers the mod's
 * portrait and description.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer {
    public static class AdventurerConfig {

        /// <summary>
        /// Section names group the entries in the config file.
        /// </summary>
        private const string visualSection = "Visual";
        private const string debugSection = "Debug";
        private const string emoteSection = "Emotes";

        // default 1, 0 desliga
        public const float prayerGlowMax = 7f;
        /// <summary>
        /// This max is shared by the slider range and the clamp in PrayerLight. The description
        /// string repeats it as text, so the two must change together.
        /// </summary>
        public const float prayerLightMax = 250f;

        /// <summary>
        /// These entries are null until Init binds them. Other code should read the properties
        /// below, not these fields.
        /// </summary>
        public static ConfigEntry<bool> itemDisplays;
        public static ConfigEntry<float> prayerGlow;
        public static ConfigEntry<float> prayerLight;
        public static ConfigEntry<bool> specBar;
        public static ConfigEntry<GodCape> godCape;
        public static ConfigEntry<GodCapeMode> godCapeMode;
        public static ConfigEntry<CapeMotion> capeMotion;
        public static ConfigEntry<bool> hitsplats;
        public static ConfigEntry<bool> damageTakenSound;
        public static ConfigEntry<KeyboardShortcut> headbang;
        public static ConfigEntry<bool> measureItems;

        // desligado por padrao
        public static bool ItemDisplays => itemDisplays != null && itemDisplays.Value;
        /// <summary>
        /// Clamping also covers values edited by hand in the config file past the slider range. For
        /// example, 12 reads as 7 and -3 reads as 0.
        /// </summary>
        public static float PrayerGlow => prayerGlow == null ? 1f : Mathf.Clamp(prayerGlow.Value, 0f, prayerGlowMax);
        public static float PrayerLight => prayerLight == null ? 1f : Mathf.Clamp(prayerLight.Value, 0f, prayerLightMax);
        /// <summary>
        /// SpecBar, Hitsplats and DamageTakenSound use "== null ||", so they read as on before
        /// Init. ItemDisplays and MeasureItems use "!= null &amp;&amp;", so they read as off.
        /// </summary>
        public static bool SpecBar => specBar == null || specBar.Value;
        public static GodCape GodCapeChoice => godCape == null ? GodCape.Saradomin : godCape.Value;
        public static GodCapeMode GodCapeModeChoice => godCapeMode == null ? GodCapeMode.ImbuedThenDeadman : godCapeMode.Value;
        public static CapeMotion CapeMotionChoice => capeMotion == null ? CapeMotion.SimpleSwing : capeMotion.Value;
        public static bool Hitsplats => hitsplats == null || hitsplats.Value;
        public static bool DamageTakenSound => damageTakenSound == null || damageTakenSound.Value;
        /// <summary>
        /// This fallback must match the default bound in Init so the key is the same before and
        /// after binding.
        /// </summary>
        public static KeyboardShortcut HeadbangKey => headbang == null ? new KeyboardShortcut(KeyCode.Keypad1) : headbang.Value;
        public static bool MeasureItems => measureItems != null && measureItems.Value;

        /// <summary>
        /// Changes to these entries only take effect wherever code reads the properties again. For
        /// example, the description of item displays says they apply to the next spawned
        /// Adventurer.
        /// </summary>
        public static void Init() {
            // desligado: os itens da Commando puxam ossos de proporcao diferente e brigam com o modelo
            itemDisplays = Modules.Config.BindAndOptions(visualSection, "Item displays", false,
                "Show the game's items on the Adventurer's body. Off by default. Applies to the next spawned Adventurer (next stage).");
            // The extra arguments give the slider range (0 to prayerGlowMax), a step of 1, and a
            // display format with at most two decimals.
            prayerGlow = Modules.Config.BindAndOptionsStepSlider(visualSection, "Prayer glow", 1f,
                "Strength of the outline glow while a prayer is active, from 0 to 7. 1 = default, 0 = off. Above 1 the outline also gets wider.", 0f, prayerGlowMax, 1f, "{0:0.##}");
            prayerLight = Modules.Config.BindAndOptionsStepSlider(visualSection, "Prayer light", 1f,
                "Strength of the small light while a prayer is active, from 0 to 250. 1 = default, 0 = off. Above 1 the light also reaches farther (4 m per point).", 0f, prayerLightMax, 1f, "{0:0.##}");
            specBar = Modules.Config.BindAndOptions(visualSection, "Special attack bar", true,
                "Show the OSRS special attack bar above the secondary skill icon.");
            godCape = Modules.Config.BindAndOptions(visualSection, "God cape", GodCape.Saradomin,
                "Magic cape of skins with god capes (1 Defence). Ancient shows the Ancient cloak where the plain cape would be.");
            godCapeMode = Modules.Config.BindAndOptions(visualSection, "God cape mode", GodCapeMode.ImbuedThenDeadman,
                "Which god capes the skin shows. ImbuedThenDeadman: imbued god cape, and the Deadman imbued god cape while Augury is active. GodThenImbued: god cape, and the imbued god cape while Augury is active.");
            capeMotion = Modules.Config.BindAndOptions(visualSection, "Cape motion", CapeMotion.SimpleSwing,
                "How the cape moves. SimpleSwing: the cape trails behind when running, swings when starting, stopping, strafing and turning, and lifts when falling. Vanilla: only the OSRS animation. In both modes the cape is pushed out of the body.");
            hitsplats = Modules.Config.BindAndOptions(visualSection, "Hitsplats", true,
                "Show OSRS hitsplats instead of the game's damage numbers when an Adventurer deals or takes damage. Needs the game's damage numbers turned on.");
            damageTakenSound = Modules.Config.BindAndOptions(visualSection, "Damage taken sound", true,
                "Play the OSRS hit sound when your Adventurer takes damage.");
            headbang = Modules.Config.BindAndOptions(emoteSection, "Headbang", new KeyboardShortcut(KeyCode.Keypad1),
                "Key for the Headbang emote. Moving, jumping or attacking stops the emote.");
            // This debug switch is meant to turn itself back off once the measuring run writes its
            // file.
            measureItems = Modules.Config.BindAndOptions(debugSection, "Measure item displays", false,
                "Debug. In the next run, puts every item display on the Adventurer (and on a hidden Commando) for a few seconds and writes BepInEx/OldSchoolRain_itemfit.txt. Turns itself off when done.");
            Modules.Config.SetModInfo(Modules.Osrs.OsrsSprites.Load("portrait"), "Old School RuneScape inspired survivor: the Adventurer. Built on a character template by Quill.");
        }

        /// <summary>
        /// BepInEx saves enum settings by member name, so renaming a member makes existing config
        /// files fall back to the default.
        /// </summary>
        public enum GodCape { Saradomin, Zamorak, Ancient }
        public enum GodCapeMode { ImbuedThenDeadman, GodThenImbued }
        public enum CapeMotion { SimpleSwing, Vanilla }
    }
}
