/*
 * Chinchompa primary built on PrimaryProjectileAttack; its only change is swapping which
 * projectile prefab is thrown.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    public class FireChinchompa : PrimaryProjectileAttack
    {
        protected override AdventurerWeaponDef Weapon => AdventurerWeapons.chinchompa;

        // While the Rigour buff is active, the black chinchompa projectile is thrown instead.
        public override void ModifyProjectileInfo(ref FireProjectileInfo fireProjectileInfo)
        {
            // Base settings go in first and only the prefab is replaced. Without the black
            // projectile asset, a body or the buff, the normal projectile is kept.
            base.ModifyProjectileInfo(ref fireProjectileInfo);
            if (AdventurerAssets.blackChinchompaProjectile && characterBody && characterBody.HasBuff(AdventurerBuffs.rigourBuff))
                fireProjectileInfo.projectilePrefab = AdventurerAssets.blackChinchompaProjectile;
        }
    }
}
