using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Power of Death: a body holding the buff takes half damage from every hit.
    public static class AdventurerPowerOfDeath
    {
        public static void Hook()
        {
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Applied before the original runs, so armor and later steps see the halved value;
            // several hooks on this method multiply together.
            if (damageInfo != null && self && self.body && self.body.HasBuff(AdventurerBuffs.powerOfDeathBuff))
            {
                damageInfo.damage *= 0.5f;
            }
            orig.Invoke(self, damageInfo);
        }
    }
}
