// Stand-in for the game's static content lists and the small game types the mod's damage prediction
// reads. Buffs and items that the stand-in game has are found by path; the others are absent (null),
// as they are when their expansion is not installed.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility => LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility");
            public static BuffDef Immune => LegacyResourcesAPI.Load<BuffDef>("BuffDefs/Immune");
            public static BuffDef DeathMark, LunarShell;
        }

        public static class Items
        {
            public static ItemDef Crowbar, NearbyDamageBonus, BossDamageBonus;
        }
    }

    public static class DLC1Content
    {
        public static class Buffs { public static BuffDef BearVoidReady; }
        public static class Items { public static ItemDef FragileDamageBonus; }
    }

    public static class DLC2Content
    {
        public static class Buffs { public static BuffDef HiddenRejectAllDamage, SojournVehicle, lunarruin; }
    }

    public static class DLC3Content
    {
        public static class Buffs { public static BuffDef DroneArmor; }
    }

    public static class JunkContent
    {
        public static class Buffs { public static BuffDef GoldEmpowered, BodyArmor; }
    }

    public class TeamDef
    {
        public float friendlyFireScaling = 0.5f;
    }

    public static class TeamCatalog
    {
        static readonly TeamDef[] defs = { new TeamDef(), new TeamDef(), new TeamDef(), new TeamDef(), new TeamDef() };
        public static TeamDef GetTeamDef(TeamIndex teamIndex) => teamIndex >= 0 && (int)teamIndex < defs.Length ? defs[(int)teamIndex] : null;
    }

    // The knockback fin's bonus: the item is not in the stand-in game, so the hit is left as it is.
    public static class KnockbackFinUtil
    {
        public static void ModifyDamageInfo(ref DamageInfo damageInfo, CharacterBody attacker, CharacterBody victim) { }
    }

    public class CombatSquad : MonoBehaviour
    {
        readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
    }

    public class ItemFollower : MonoBehaviour { }

    public struct PhysForceInfo
    {
        public Vector3 force;
        public bool massIsOne, resetVelocity, ignoreGroundStick, disableAirControlUntilCollision;
        public static PhysForceInfo Create() => new PhysForceInfo();
    }
}
