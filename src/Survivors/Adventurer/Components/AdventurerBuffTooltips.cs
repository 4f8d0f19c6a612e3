/*
 * Builds English and Brazilian Portuguese names and descriptions for the Adventurer's buffs and
 * debuffs from the tuning values. It registers them as language tokens keyed by buff name and
 * shows them as hover tooltips on buff icons. Hook has to run first: it fills the shared entries
 * list and buffs set through Add, then subscribes OnLoad and WriteTokens. OnLoad writes the tokens
 * into the current language. Only when the plugin with lookingGlassGuid is not loaded does it also
 * hook BuffIcon.UpdateIcon, which gives each icon showing a listed buff a TooltipProvider that
 * reads those tokens.
 */
using BepInEx.Bootstrap;
using OldSchoolRain.Modules;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    public static class AdventurerBuffTooltips {

        /// <summary>
        /// Plugin GUID looked up in the BepInEx chainloader; whether it is present decides if this
        /// class installs its own icon hook.
        /// </summary>
        private const string lookingGlassGuid = "droppod.lookingglass";
        /// <summary>
        /// Each full token is a prefix plus BuffDef.name, and the same key is rebuilt in Add,
        /// WriteTokens and the tooltip content, so all three must keep using these prefixes.
        /// </summary>
        private const string namePrefix = "LG_TOKEN_NAME_";
        private const string descriptionPrefix = "LG_TOKEN_DESCRIPTION_";

        /// <summary>
        /// Fixed grey for the tooltip body; the title color comes from the buff instead.
        /// </summary>
        private static readonly Color bodyColor = new Color(0.6f, 0.6f, 0.6f, 1f);

        /// <summary>
        /// Kept so WriteTokens can rewrite the strings at load and on every language change; only
        /// buffs that passed the null check in Add end up here.
        /// </summary>
        private static readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Membership test for the icon hook: an icon whose buffDef is not in this set gets no
        /// tooltip from this class.
        /// </summary>
        private static readonly HashSet<BuffDef> buffs = new HashSet<BuffDef>();

        /// <summary>
        /// Percent text rounded to a whole number: 0.25 gives "25%" and 1/3 gives "33%".
        /// </summary>
        static string Pct(float value) {
            // Math.Round on exact halves rounds to the even neighbour, so 0.125 becomes 12.5 and
            // prints "12%", not "13%".
            return $"{Math.Round(value * 100f)}%";
        }

        /// <summary>
        /// All text is built once here from AdventurerStaticValues, so values changed after this
        /// call are not reflected in the tooltips.
        /// </summary>
        public static void Hook() {
            // Slow shown by both Shadow Barrage debuffs, computed once as the share of speed lost:
            // a slow of 0.5 divides speed by 1.5, which rounds to 33%.
            string shadowSlow = Pct(1f - (1f / (1f + AdventurerStaticValues.shadowBarrageSlow)));
            // Damage phrase shared by Piety, Rigour and Augury; a bonus of 0.1 reads "+10%
            // damage".
            string prayerDamageEn = "<style=cIsDamage>+" + Pct(AdventurerStaticValues.prayerDamageBonus) + " damage</style>";
            string prayerDamagePt = "<style=cIsDamage>+" + Pct(AdventurerStaticValues.prayerDamageBonus) + " de dano</style>";
            // Shared lead-in for the three combat style buffs.
            string triangleEn = "Combat Triangle bonus: ";
            string trianglePt = "Bonus do Triangulo de Combate: ";
            // The armor bonus is printed raw as a flat number, while move speed goes through Pct
            // as a fraction.
            Add(AdventurerBuffs.meleeStyleBuff, "Melee Style", "Estilo Melee", triangleEn + $"<style=cIsUtility>+{AdventurerStaticValues.meleeArmorBonus} armor</style> and <style=cIsUtility>+{Pct(AdventurerStaticValues.meleeMoveSpeedBonus)} movement speed</style>.", trianglePt + $"<style=cIsUtility>+{AdventurerStaticValues.meleeArmorBonus} de armadura</style> e <style=cIsUtility>+{Pct(AdventurerStaticValues.meleeMoveSpeedBonus)} de velocidade</style>.");
            Add(AdventurerBuffs.rangedStyleBuff, "Ranged Style", "Estilo Ranged", triangleEn + "<style=cIsUtility>+" + Pct(AdventurerStaticValues.rangedMoveSpeedBonus) + " movement speed</style>.", trianglePt + "<style=cIsUtility>+" + Pct(AdventurerStaticValues.rangedMoveSpeedBonus) + " de velocidade</style>.");
            // Cooldown multipliers are shown as their complement: a multiplier of 0.8 reads "20%
            // faster cooldowns".
            Add(AdventurerBuffs.magicStyleBuff, "Magic Style", "Estilo Magia", triangleEn + "<style=cIsUtility>" + Pct(1f - AdventurerStaticValues.magicCooldownMultiplier) + " faster cooldowns</style>.", trianglePt + "<style=cIsUtility>Recarga " + Pct(1f - AdventurerStaticValues.magicCooldownMultiplier) + " mais rapida</style>.");
            Add(AdventurerBuffs.pietyBuff, "Piety", "Piety", prayerDamageEn + $" and <style=cIsUtility>+{AdventurerStaticValues.pietyArmorBonus} armor</style>.", prayerDamagePt + $" e <style=cIsUtility>+{AdventurerStaticValues.pietyArmorBonus} de armadura</style>.");
            // The crit bonus is printed as-is with a % after it, so rigourCritBonus is read as
            // already in percent, unlike the fractions passed to Pct.
            Add(AdventurerBuffs.rigourBuff, "Rigour", "Rigour", prayerDamageEn + $" and <style=cIsUtility>+{AdventurerStaticValues.rigourCritBonus}% critical chance</style>.", prayerDamagePt + $" e <style=cIsUtility>+{AdventurerStaticValues.rigourCritBonus}% de chance de critico</style>.");
            Add(AdventurerBuffs.auguryBuff, "Augury", "Augury", prayerDamageEn + " and <style=cIsUtility>" + Pct(1f - AdventurerStaticValues.auguryCooldownMultiplier) + " faster cooldowns</style>.", prayerDamagePt + " e <style=cIsUtility>recarga " + Pct(1f - AdventurerStaticValues.auguryCooldownMultiplier) + " mais rapida</style>.");
            Add(AdventurerBuffs.powerOfDeathBuff, "Power of Death", "Power of Death", "Take <style=cIsUtility>" + Pct(AdventurerStaticValues.powerOfDeathDamageReduction) + " less damage</style>.", "Voce toma <style=cIsUtility>" + Pct(AdventurerStaticValues.powerOfDeathDamageReduction) + " menos dano</style>.");
            Add(AdventurerBuffs.protectFromMeleeBuff, "Protect from Melee", "Protect from Melee", "Take <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " less damage</style> from close attacks.", "Voce toma <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " menos dano</style> de ataques de perto.");
            Add(AdventurerBuffs.protectFromMissilesBuff, "Protect from Missiles", "Protect from Missiles", "Take <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " less damage</style> from projectiles and shots.", "Voce toma <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " menos dano</style> de projeteis e tiros.");
            Add(AdventurerBuffs.protectFromMagicBuff, "Protect from Magic", "Protect from Magic", "Take <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " less damage</style> from distant areas and damage over time.", "Voce toma <style=cIsUtility>" + Pct(AdventurerStaticValues.quickPrayerProtectReduction) + " menos dano</style> de areas de longe e de dano ao longo do tempo.");
            // The per-level heal is multiplied by 10 to show the gain per 10 levels: 0.005 per
            // level reads "+5% every 10 levels".
            Add(AdventurerBuffs.redemptionBuff, "Redemption", "Redemption", "A hit that leaves you below " + Pct(AdventurerStaticValues.redemptionThreshold) + " health <style=cIsHealing>heals " + Pct(AdventurerStaticValues.redemptionHealBase) + "</style> of your maximum health (+" + Pct(AdventurerStaticValues.redemptionHealPerLevel * 10f) + " every 10 levels, up to " + Pct(AdventurerStaticValues.redemptionHealMax) + ").", "Um golpe que deixa a sua vida abaixo de " + Pct(AdventurerStaticValues.redemptionThreshold) + " <style=cIsHealing>cura " + Pct(AdventurerStaticValues.redemptionHealBase) + "</style> da vida maxima (+" + Pct(AdventurerStaticValues.redemptionHealPerLevel * 10f) + " a cada 10 levels, ate " + Pct(AdventurerStaticValues.redemptionHealMax) + ").");
            // The :0 format drops the decimals from the seconds, so 7.6 displays as 8.
            Add(AdventurerBuffs.redemptionCooldownBuff, "Redemption Cooldown", "Recarga da Redemption", $"Quick-prayers can't activate <style=cIsHealing>Redemption</style> for {AdventurerStaticValues.redemptionCooldown:0} s after it heals you.", $"As Quick-prayers nao ativam a <style=cIsHealing>Redemption</style> por {AdventurerStaticValues.redemptionCooldown:0} s depois que ela cura voce.");
            Add(AdventurerBuffs.earthSurgeDebuff, "Earth Surge", "Earth Surge", $"Armor reduced by <style=cIsDamage>{AdventurerStaticValues.earthSurgeArmorReduction:0}</style>.", $"Armadura reduzida em <style=cIsDamage>{AdventurerStaticValues.earthSurgeArmorReduction:0}</style>.");
            Add(AdventurerBuffs.shadowBarrageDebuff, "Shadow Barrage", "Shadow Barrage", "Deals <style=cIsUtility>" + Pct(AdventurerStaticValues.shadowBarrageDamageReduction) + " less damage</style> and moves <style=cIsUtility>" + shadowSlow + " slower</style>.", "Causa <style=cIsUtility>" + Pct(AdventurerStaticValues.shadowBarrageDamageReduction) + " menos dano</style> e fica <style=cIsUtility>" + shadowSlow + " mais lento</style>.");
            // The scepter variant scales only the damage reduction: 0.2 times a multiplier of 1.5
            // reads "30% less damage". The slow reuses the same shadowSlow text as the normal
            // debuff.
            Add(AdventurerBuffs.shadowBarrageScepterDebuff, "Shadow Barrage", "Shadow Barrage", "Deals <style=cIsUtility>" + Pct(AdventurerStaticValues.shadowBarrageDamageReduction * AdventurerStaticValues.scepterBarrageMultiplier) + " less damage</style> and moves <style=cIsUtility>" + shadowSlow + " slower</style>.", "Causa <style=cIsUtility>" + Pct(AdventurerStaticValues.shadowBarrageDamageReduction * AdventurerStaticValues.scepterBarrageMultiplier) + " menos dano</style> e fica <style=cIsUtility>" + shadowSlow + " mais lento</style>.");
            Add(AdventurerBuffs.venomDebuff, "Venom", "Venom", $"Each Toxic Blowpipe dart adds a stack that deals <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeVenomFraction)}</style> of the dart's damage over {AdventurerStaticValues.blowpipeVenomDuration:0} s.", $"Cada dardo da Toxic Blowpipe soma uma pilha que causa <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeVenomFraction)}</style> do dano do dardo em {AdventurerStaticValues.blowpipeVenomDuration:0} s.");
            // Token writing waits for load and repeats on language changes, because
            // SetStringByToken only writes into the language object that is current at that
            // moment.
            RoR2Application.onLoad += OnLoad;
            RoR2.Language.onCurrentLanguageChanged += WriteTokens;
        }

        /// <summary>
        /// A null buff is skipped, so it gets no entry, no token and no tooltip.
        /// </summary>
        private static void Add(BuffDef buff, string nameEn, string namePt, string descriptionEn, string descriptionPt) {
            if (!buff) {
                return;
            }
            entries.Add(new Entry {
                buffName = buff.name,
                nameEn = nameEn,
                namePt = namePt,
                descriptionEn = descriptionEn,
                descriptionPt = descriptionPt
            });
            buffs.Add(buff);
            // Registers both strings with the mod's Language module under the same tokens that
            // WriteTokens later sets directly on the current RoR2 language.
            OldSchoolRain.Modules.Language.Add(namePrefix + buff.name, nameEn, namePt);
            OldSchoolRain.Modules.Language.Add(descriptionPrefix + buff.name, descriptionEn, descriptionPt);
        }

        private static void OnLoad() {
            // Covers the language already active at load, which the language-change subscription
            // would not write until the next change.
            WriteTokens();
            bool hasLookingGlass = Chainloader.PluginInfos.ContainsKey(lookingGlassGuid);
            // So constroi o tooltip quando o LookingGlass esta ausente: com ele presente o tooltip ja e montado por ele.
            if (!hasLookingGlass) {
                On.RoR2.UI.BuffIcon.UpdateIcon += BuffIcon_UpdateIcon;
            }
            // The count can be lower than the number of Add calls when some buffs were null.
            Log.Info($"descricao dos buffs: {entries.Count} buffs, tooltip " + (hasLookingGlass ? "do LookingGlass" : "proprio (sem o LookingGlass)"));
        }

        private static void WriteTokens() {
            RoR2.Language current = RoR2.Language.currentLanguage;
            // With no current language there is nothing to write yet; the next language change
            // writes the tokens.
            if (current == null) {
                return;
            }
            // Only the exact name "pt-BR" selects Portuguese; every other language gets the
            // English text.
            bool portuguese = current.name == "pt-BR";
            foreach (Entry entry in entries) {
                current.SetStringByToken(namePrefix + entry.buffName, portuguese ? entry.namePt : entry.nameEn);
                current.SetStringByToken(descriptionPrefix + entry.buffName, portuguese ? entry.descriptionPt : entry.descriptionEn);
            }
        }

        private static void BuffIcon_UpdateIcon(On.RoR2.UI.BuffIcon.orig_UpdateIcon orig, BuffIcon self) {
            // Runs the game's own update first, so self.buffDef already holds the buff this icon
            // now shows.
            orig.Invoke(self);
            if (!self) {
                return;
            }
            TooltipProvider provider = self.GetComponent<TooltipProvider>();
            BuffDef buffDef = self.buffDef;
            // A null buffDef and a buff outside the set both take the cleanup path. The owner
            // marker limits that cleanup to providers this class added, so a provider placed by
            // anything else is left alone.
            if (!buffDef || !buffs.Contains(buffDef)) {
                // Um slot que ja carregou um dos nossos buffs fica no pool de reuso: sem isto o tooltip antigo sobe no icone do proximo.
                if (provider && provider.enabled && self.GetComponent<AdventurerBuffTooltipOwner>()) {
                    // The provider is only disabled, not removed, so it and the marker are reused
                    // if the slot shows one of these buffs again.
                    provider.enabled = false;
                }
                return;
            }
            // The first time this icon shows a listed buff, the provider and the owner marker are
            // added together, so a later reuse of the slot can be recognized.
            if (!provider) {
                // Without a parent canvas nothing is attached, and the icon stays without a
                // tooltip.
                Canvas canvas = self.GetComponentInParent<Canvas>();
                if (!canvas) {
                    return;
                }
                // Hover detection needs a raycaster on the canvas; one is added only if the canvas
                // has none.
                if (!canvas.GetComponent<GraphicRaycaster>()) {
                    canvas.gameObject.AddComponent<GraphicRaycaster>();
                }
                provider = self.gameObject.AddComponent<TooltipProvider>();
                self.gameObject.AddComponent<AdventurerBuffTooltipOwner>();
            }
            // Content is reset on every update, so a reused provider switches to the current
            // buff's tokens. A white buff color is swapped for gray in the title.
            provider.SetContent(new TooltipContent {
                titleToken = namePrefix + buffDef.name,
                bodyToken = descriptionPrefix + buffDef.name,
                titleColor = buffDef.buffColor == Color.white ? Color.gray : buffDef.buffColor,
                bodyColor = bodyColor,
                disableTitleRichText = false,
                disableBodyRichText = false
            });
            // Turns back on a provider that the cleanup path disabled earlier.
            provider.enabled = true;
        }

        /// <summary>
        /// One row per registered buff; it stores the name rather than the BuffDef because the
        /// tokens are keyed by name.
        /// </summary>
        private struct Entry {

            public string buffName;
            public string nameEn;
            public string namePt;
            public string descriptionEn;
            public string descriptionPt;
        }
    }

    /// <summary>
    /// Empty marker component that only flags icons whose TooltipProvider was added by
    /// BuffIcon_UpdateIcon.
    /// </summary>
    public class AdventurerBuffTooltipOwner : MonoBehaviour {

    }
}
