/*
 * Registers the Adventurer's buffs and debuffs with the game's content system in Init and keeps
 * each one in a public static field for other code to read. Most icons come from an OSRS sprite
 * when one loads, drawn in white. Otherwise they use a vanilla buff's icon tinted with the given
 * colour, and the HiddenInvincibility icon is the last resort. The lookup helpers only read the
 * fields, so they return null until Init has run.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer {
    // Icones OSRS quando existem em Resources/icons. Os que faltam caem num icone do jogo.
    public static class AdventurerBuffs {

        /// <summary>
        /// The three combat style buffs always use vanilla icons with a colour. The other buffs try
        /// an OSRS sprite first.
        /// </summary>
        public static BuffDef meleeStyleBuff;
        public static BuffDef rangedStyleBuff;
        public static BuffDef magicStyleBuff;
        public static BuffDef pietyBuff;
        public static BuffDef rigourBuff;
        public static BuffDef auguryBuff;
        public static BuffDef powerOfDeathBuff;
        public static BuffDef protectFromMeleeBuff;
        public static BuffDef protectFromMissilesBuff;
        public static BuffDef protectFromMagicBuff;
        public static BuffDef redemptionBuff;
        public static BuffDef redemptionCooldownBuff;
        public static BuffDef earthSurgeDebuff;
        public static BuffDef shadowBarrageDebuff;
        public static BuffDef shadowBarrageScepterDebuff;
        public static BuffDef venomDebuff;

        /// <summary>
        /// Fills every field above. It has to run before GetProtectBuff, GetPrayerBuff or
        /// GetActivePrayer can return anything but null.
        /// </summary>
        public static void Init(AssetBundle assetBundle) {
            meleeStyleBuff = Modules.Content.CreateAndAddBuff("AdventurerCombatStyleMelee", LoadBuffIcon("BuffDefs/ArmorBoost"), new Color(0.85f, 0.2f, 0.2f));
            rangedStyleBuff = Modules.Content.CreateAndAddBuff("AdventurerCombatStyleRanged", LoadBuffIcon("BuffDefs/CloakSpeed"), new Color(0.3f, 0.8f, 0.3f));
            magicStyleBuff = Modules.Content.CreateAndAddBuff("AdventurerCombatStyleMagic", LoadBuffIcon("BuffDefs/NoCooldowns"), new Color(0.3f, 0.5f, 1f));

            pietyBuff = CreatePrayerBuff("AdventurerPrayerPiety", "prayer_piety", "BuffDefs/Warbanner", new Color(1f, 0.45f, 0.35f));
            rigourBuff = CreatePrayerBuff("AdventurerPrayerRigour", "prayer_rigour", "BuffDefs/FullCrit", new Color(0.45f, 1f, 0.45f));
            auguryBuff = CreatePrayerBuff("AdventurerPrayerAugury", "prayer_augury", "BuffDefs/Immune", new Color(0.45f, 0.7f, 1f));
            // Built through the prayer factory, so it is not a debuff, but GetActivePrayer does
            // not count it as a prayer.
            powerOfDeathBuff = CreatePrayerBuff("AdventurerPowerOfDeath", "buff_power_of_death", "BuffDefs/ArmorBoost", new Color(0.4f, 0.85f, 0.3f));

            protectFromMeleeBuff = CreatePrayerBuff("AdventurerQuickPrayerProtectFromMelee", "prayer_protect_from_melee", "BuffDefs/ArmorBoost", new Color(1f, 0.45f, 0.35f));
            protectFromMissilesBuff = CreatePrayerBuff("AdventurerQuickPrayerProtectFromMissiles", "prayer_protect_from_missiles", "BuffDefs/ArmorBoost", new Color(0.45f, 1f, 0.45f));
            protectFromMagicBuff = CreatePrayerBuff("AdventurerQuickPrayerProtectFromMagic", "prayer_protect_from_magic", "BuffDefs/ArmorBoost", new Color(0.45f, 0.7f, 1f));
            redemptionBuff = CreatePrayerBuff("AdventurerQuickPrayerRedemption", "prayer_redemption", "BuffDefs/MedkitHeal", new Color(0.4f, 0.85f, 0.8f));
            // cooldown: sprite da Redemption desligada, ou o icone reserva em cinza
            redemptionCooldownBuff = CreatePrayerBuff("AdventurerQuickPrayerRedemptionCooldown", "prayer_redemption_off", "BuffDefs/MedkitHeal", new Color(0.5f, 0.5f, 0.5f));
            // Set after creation because the shared factory has no cooldown parameter.
            redemptionCooldownBuff.isCooldown = true;

            // The debuff factory differs from the prayer factory only by passing isDebuff: true.
            earthSurgeDebuff = CreateDebuff("AdventurerEarthSurgeDebuff", "debuff_earth_surge", "BuffDefs/Pulverized", new Color(0.6f, 0.45f, 0.25f));
            shadowBarrageDebuff = CreateDebuff("AdventurerShadowBarrageDebuff", "debuff_shadow_barrage", "BuffDefs/Weak", new Color(0.45f, 0.3f, 0.6f));
            // o do Ancient Scepter (ver AdventurerScepter): mesmo visual
            shadowBarrageScepterDebuff = CreateDebuff("AdventurerShadowBarrageScepterDebuff", "debuff_shadow_barrage", "BuffDefs/Weak", new Color(0.45f, 0.3f, 0.6f));
            // Venom is built inline rather than through CreateDebuff because it passes two extra
            // positional flags to CreateAndAddBuff.
            Sprite venomSprite = Modules.Osrs.OsrsSprites.Load("debuff_venom");
            venomDebuff = Modules.Content.CreateAndAddBuff("AdventurerVenomDebuff", venomSprite ? venomSprite : LoadBuffIcon("BuffDefs/Blight"), venomSprite ? Color.white : new Color(0.3f, 0.6f, 0.55f), true, true);
        }

        // ---- estado ----

        public static BuffDef GetProtectBuff(CombatStyle style) => style == CombatStyle.Ranged ? protectFromMissilesBuff : style == CombatStyle.Magic ? protectFromMagicBuff : protectFromMeleeBuff;
        /// <summary>
        /// Any style other than Ranged or Magic, Melee included, falls through to the melee
        /// variant. For example, Magic gives augury and Melee gives piety. GetProtectBuff above
        /// follows the same mapping.
        /// </summary>
        public static BuffDef GetPrayerBuff(CombatStyle style) => style == CombatStyle.Ranged ? rigourBuff : style == CombatStyle.Magic ? auguryBuff : pietyBuff;

        // em qual oracao o corpo esta agora (null se nenhuma)
        public static BuffDef GetActivePrayer(CharacterBody body) {
            // A destroyed or null body has no prayer.
            if (!body) return null;
            // Checked in the order piety, rigour, augury, so if a body somehow carried two
            // prayers, the earlier one is returned. The protect prayers and power of death are
            // never reported here.
            if (body.HasBuff(pietyBuff)) return pietyBuff;
            if (body.HasBuff(rigourBuff)) return rigourBuff;
            if (body.HasBuff(auguryBuff)) return auguryBuff;
            return null;
        }

        // ---- fabrica ----

        // Icone OSRS quando existe Resources/icons/<osrsSprite>.png, senao icone do jogo em cor
        private static BuffDef CreatePrayerBuff(string name, string osrsSprite, string fallbackIcon, Color fallbackColor) {
            // A loaded OSRS sprite is drawn in white so its own colours show. Only the vanilla
            // fallback icon gets the fallback colour.
            Sprite sprite = Modules.Osrs.OsrsSprites.Load(osrsSprite);
            return Modules.Content.CreateAndAddBuff(name, sprite ? sprite : LoadBuffIcon(fallbackIcon), sprite ? Color.white : fallbackColor);
        }

        private static BuffDef CreateDebuff(string name, string osrsSprite, string fallbackIcon, Color fallbackColor) {
            Sprite sprite = Modules.Osrs.OsrsSprites.Load(osrsSprite);
            return Modules.Content.CreateAndAddBuff(name, sprite ? sprite : LoadBuffIcon(fallbackIcon), sprite ? Color.white : fallbackColor, isDebuff: true);
        }

        // Quando falta o icone na hora de criar o buff ele fica sem icone (frame bugado, invisivel)
        private static Sprite LoadBuffIcon(string path) {
            // The path names a vanilla BuffDef, and only its icon sprite is borrowed.
            BuffDef vanilla = LegacyResourcesAPI.Load<BuffDef>(path);
            if (vanilla && vanilla.iconSprite) return vanilla.iconSprite;
            // A missing icon is logged, and the buff still gets a sprite so it is not created
            // without one.
            Log.Warning("Icone de buff nao encontrado: " + path + ". Usando icone reserva.");
            return LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility").iconSprite;
        }
    }
}
