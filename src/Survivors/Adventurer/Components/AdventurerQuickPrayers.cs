using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Protect prayers and Redemption. A Protect buff cuts the damage of hits of its own combat
    // style; Redemption heals once when health drops low, then goes on cooldown.

    public static class AdventurerQuickPrayers
    {
        /// <summary>
        /// Attack being resolved; the previous value is saved and restored, so nested calls keep
        /// the outer one.
        /// </summary>
        private static GameObject overlapAttacker;
        private static GameObject overlapInflictor;
        private static GameObject bulletOwner;

        public static void Hook()
        {
            // Only hooked when the scepter mod is installed.
            if (!AdventurerScepter.Installed)
            {
                return;
            }
            On.RoR2.OverlapAttack.Fire += OverlapAttack_Fire;
            On.RoR2.BulletAttack.DefaultHitCallbackImplementation += BulletAttack_DefaultHitCallbackImplementation;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }

        // A cast swaps the prayers in place instead of stacking them.
        public static void Apply(CharacterBody body, CombatStyle style, float duration)
        {
            if (!body)
            {
                return;
            }

            RemovePrayers(body);
            body.AddTimedBuff(AdventurerBuffs.GetProtectBuff(style), duration);

            // Skipped while the cooldown is up, so a refresh cannot
            // hand out a free Redemption.
            if (!body.HasBuff(AdventurerBuffs.redemptionCooldownBuff))
            {
                body.AddTimedBuff(AdventurerBuffs.redemptionBuff, duration);
            }
        }

        public static void RemovePrayers(CharacterBody body)
        {
            // Does nothing until the buffs are registered.
            if (!body || !AdventurerBuffs.redemptionBuff)
            {
                return;
            }

            body.ClearTimedBuffs(AdventurerBuffs.protectFromMeleeBuff);
            body.ClearTimedBuffs(AdventurerBuffs.protectFromMissilesBuff);
            body.ClearTimedBuffs(AdventurerBuffs.protectFromMagicBuff);
            body.ClearTimedBuffs(AdventurerBuffs.redemptionBuff);
        }

        // 25% of max health, plus 0.5% per level over the first, capped at 50%.
        public static float RedemptionHealFraction(float level)
        {
            return Mathf.Min(
                AdventurerStaticValues.redemptionHealBase + AdventurerStaticValues.redemptionHealPerLevel * Mathf.Max(0f, level - 1f),
                AdventurerStaticValues.redemptionHealMax);
        }

        private static bool OverlapAttack_Fire(On.RoR2.OverlapAttack.orig_Fire orig, OverlapAttack self, List<HurtBox> hitResults)
        {
            GameObject previousAttacker = overlapAttacker;
            GameObject previousInflictor = overlapInflictor;
            overlapAttacker = self.attacker;
            overlapInflictor = self.inflictor;
            try
            {
                // Hits landing inside this call are seen by TakeDamageProcess with these fields
                // set.
                return orig.Invoke(self, hitResults);
            }
            finally
            {
                overlapAttacker = previousAttacker;
                overlapInflictor = previousInflictor;
            }
        }

        // Remembers the owner of the bullet being resolved, so its hits count as ranged.
        private static bool BulletAttack_DefaultHitCallbackImplementation(On.RoR2.BulletAttack.orig_DefaultHitCallbackImplementation orig, BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo)
        {
            GameObject previousOwner = bulletOwner;
            bulletOwner = bulletAttack != null ? bulletAttack.owner : null;
            try
            {
                return orig.Invoke(bulletAttack, ref hitInfo);
            }
            finally
            {
                bulletOwner = previousOwner;
            }
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            CharacterBody body = self ? self.body : null;
            if (damageInfo == null || !body)
            {
                orig.Invoke(self, damageInfo);
                return;
            }

            // Only one Protect applies, checked in the order melee, missiles, magic.
            if (TryGetProtect(body, out CombatStyle protectStyle) && TryGetDamageStyle(self, damageInfo, out CombatStyle damageStyle))
            {
                // Protect cuts 60% of the hits of its own style.
                float reduction = damageStyle == protectStyle
                    ? AdventurerStaticValues.quickPrayerProtectReduction
                    : AdventurerStaticValues.quickPrayerOffTypeReduction;
                damageInfo.damage *= 1f - reduction;
            }

            // Redemption is checked after the hit has landed, so it sees the health it left.
            orig.Invoke(self, damageInfo);

            // Redemption: below 10% of the combined health pool, heal a level-scaled share of
            // max health. One proc, then a 60 s cooldown.
            if (body.HasBuff(AdventurerBuffs.redemptionBuff)
                && self.alive
                && !damageInfo.rejected
                && self.combinedHealthFraction < AdventurerStaticValues.redemptionThreshold)
            {
                // Cleared before the heal, so damage during the heal cannot trigger it again.
                body.ClearTimedBuffs(AdventurerBuffs.redemptionBuff);
                body.AddTimedBuff(AdventurerBuffs.redemptionCooldownBuff, AdventurerStaticValues.redemptionCooldown);
                // Heals by full health, not combined health, so shields are not counted.
                self.Heal(self.fullHealth * RedemptionHealFraction(body.level), default(ProcChainMask), true);
                if (AdventurerAssets.redemptionEffect)
                {
                    EffectData redemptionData = new EffectData()
                    {
                        origin = body.footPosition,
                        scale = 1f
                    };
                    redemptionData.SetNetworkedObjectReference(body.gameObject);
                    EffectManager.SpawnEffect(AdventurerAssets.redemptionEffect, redemptionData, true);
                }
            }
        }

        private static bool TryGetProtect(CharacterBody body, out CombatStyle style)
        {
            style = CombatStyle.Melee;
            if (body.HasBuff(AdventurerBuffs.protectFromMeleeBuff))
            {
                return true;
            }
            style = CombatStyle.Ranged;
            if (body.HasBuff(AdventurerBuffs.protectFromMissilesBuff))
            {
                return true;
            }
            style = CombatStyle.Magic;
            return body.HasBuff(AdventurerBuffs.protectFromMagicBuff);
        }

        // Hits with no attacker or from the victim itself stay outside Protect. Damage over
        // time and anything unclear counts as magic, projectiles and bullets as ranged, and
        // overlap attacks and attackers within close reach as melee.
        private static bool TryGetDamageStyle(HealthComponent victim, DamageInfo damageInfo, out CombatStyle style)
        {
            style = CombatStyle.Magic;
            GameObject attacker = damageInfo.attacker;
            if (!attacker || attacker == victim.gameObject)
            {
                return false;
            }
            // Checked first, so a bleed from a projectile still counts as magic.
            if (damageInfo.dotIndex != DotController.DotIndex.None || (damageInfo.damageType.damageType & DamageType.DoT) != DamageType.Generic)
            {
                return true;
            }
            if (damageInfo.inflictor && damageInfo.inflictor.GetComponent<ProjectileController>())
            {
                style = CombatStyle.Ranged;
                return true;
            }
            if (bulletOwner && bulletOwner == attacker)
            {
                style = CombatStyle.Ranged;
                return true;
            }
            // Only a hit whose inflictor matches too, so other damage dealt during the attack is
            // not taken as melee.
            if (overlapAttacker && overlapAttacker == attacker && damageInfo.inflictor == overlapInflictor)
            {
                style = CombatStyle.Melee;
                return true;
            }
            CharacterBody attackerBody = attacker.GetComponent<CharacterBody>();
            CharacterBody victimBody = victim.body;
            // Gap between body surfaces, not centers: within 6 m counts as melee, otherwise magic.
            if (attackerBody && victimBody
                && Vector3.Distance(attackerBody.corePosition, victimBody.corePosition)
                    - attackerBody.radius - victimBody.radius <= AdventurerStaticValues.quickPrayerMeleeRange)
            {
                style = CombatStyle.Melee;
            }
            return true;
        }
    }
}
