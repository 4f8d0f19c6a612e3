using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerStyleController : MonoBehaviour
    {
        [NonSerialized]
        public float lastFireworksTime = float.NegativeInfinity;
        [NonSerialized]
        public float nextPrimaryTime;

        private CharacterBody characterBody;
        private SkillLocator skillLocator;
        private SkillDef currentPrimaryOverride;

        //The loadout rows, one slot per style, in style order
        private readonly GenericSkill[] weaponRows = new GenericSkill[3];
        private readonly GenericSkill[] specRows = new GenericSkill[3];

        public static readonly string[] weaponRowNames = { "MeleeWeapon", "RangedWeapon", "MagicWeapon" };
        public static readonly string[] specRowNames = { "MeleeSpec", "RangedSpec", "MagicSpec" };

        public CombatStyle style { get; private set; }

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            skillLocator = GetComponent<SkillLocator>();
            foreach (GenericSkill row in GetComponents<GenericSkill>())
            {
                int w = Array.IndexOf(weaponRowNames, row.skillName);
                if (w >= 0)
                    weaponRows[w] = row;
                int sp = Array.IndexOf(specRowNames, row.skillName);
                if (sp >= 0)
                    specRows[sp] = row;
            }
        }

        private void Start()
        {
            if (NetworkServer.active)
                ServerApplyStyleBuff();
        }

        private void FixedUpdate()
        {
            // Only the authoritative instance changes the primary override.
            if (characterBody && characterBody.hasEffectiveAuthority)
                RefreshLoadout();
        }

        //Owner reads the local field instantly; non-owners read this client's mirror of the
        //style buff.
        public static CombatStyle CurrentStyle(CharacterBody body)
        {
            AdventurerStyleController controller = body ? body.GetComponent<AdventurerStyleController>() : null;
            // Non-owners read the buff because their local style field is never set from the
            // network.
            if (controller && body.hasEffectiveAuthority)
                return controller.style;
            return BuffStyle(body);
        }

        //Exact buff state; falls back to melee while neither the ranged nor the magic buff is present
        public static CombatStyle BuffStyle(CharacterBody body)
        {
            if (body && body.HasBuff(AdventurerBuffs.rangedStyleBuff))
                return CombatStyle.Ranged;
            if (body && body.HasBuff(AdventurerBuffs.magicStyleBuff))
                return CombatStyle.Magic;
            return CombatStyle.Melee;
        }

        public static CombatStyle Next(CombatStyle current)
        {
            // Cycles melee, ranged, magic and back to melee, assuming the enum values are 0, 1 and
            // 2 in that order.
            return (CombatStyle)(((int)current + 1) % 3);
        }

        //The weapon a body's CHOSEN primary skill fires in a style
        public static AdventurerWeaponDef PrimaryWeapon(CharacterBody body, CombatStyle s)
        {
            AdventurerStyleController controller = body ? body.GetComponent<AdventurerStyleController>() : null;
            return controller ? controller.ChosenWeapon(s) : AdventurerWeapons.Default(s);
        }

        //The CHOSEN spec for the body's current style
        public static SkillDef SpecFor(CharacterBody body)
        {
            CombatStyle s = CurrentStyle(body);
            AdventurerStyleController controller = body ? body.GetComponent<AdventurerStyleController>() : null;
            return controller ? controller.ChosenSpec(s) : AdventurerWeapons.DefaultSpec(s);
        }

        //What the learned primary row holds for a style, or the style's default
        public SkillDef ChosenPrimary(CombatStyle s)
        {
            GenericSkill row = weaponRows[(int)s];
            // An empty or missing row falls back to the style's default weapon.
            return row && row.baseSkill ? row.baseSkill : AdventurerWeapons.Default(s).skillDef;
        }

        public AdventurerWeaponDef ChosenWeapon(CombatStyle s)
        {
            IAdventurerWeaponSkill weaponSkill = ChosenPrimary(s) as IAdventurerWeaponSkill;
            return weaponSkill != null && weaponSkill.weapon != null ? weaponSkill.weapon : AdventurerWeapons.Default(s);
        }

        public SkillDef ChosenSpec(CombatStyle s)
        {
            GenericSkill row = specRows[(int)s];
            return row && row.baseSkill ? row.baseSkill : AdventurerWeapons.DefaultSpec(s);
        }

        public void SetStyle(CombatStyle newStyle, bool hasAuthority)
        {
            style = newStyle;
            // Buffs are changed only on the server; clients get the change through the buff.
            if (NetworkServer.active)
                ServerApplyStyleBuff();
            if (hasAuthority)
                RefreshLoadout();
        }

        //Only the instance with authority applies it, as an override on top of the primary row
        private void RefreshLoadout()
        {
            ApplyPrimaryOverride();
        }

        //Keep the style as a buff so other clients can mirror the model and action.
        private void ServerApplyStyleBuff()
        {
            if (!characterBody)
                return;

            BuffDef target = GetStyleBuff(style);
            foreach (BuffDef buff in new BuffDef[] { AdventurerBuffs.meleeStyleBuff,
                AdventurerBuffs.rangedStyleBuff, AdventurerBuffs.magicStyleBuff })
                if (buff != target && characterBody.HasBuff(buff))
                    characterBody.RemoveBuff(buff);
            // Adds the target buff only when it is missing, so it never stacks.
            if (!characterBody.HasBuff(target))
                characterBody.AddBuff(target);
        }

        private static BuffDef GetStyleBuff(CombatStyle s)
        {
            return s == CombatStyle.Ranged ? AdventurerBuffs.rangedStyleBuff :
                s == CombatStyle.Magic ? AdventurerBuffs.magicStyleBuff : AdventurerBuffs.meleeStyleBuff;
        }

        //Applies the current style's learned primary as an override of the primary skill, and
        //lifts it again once that is the primary's own skill.
        private void ApplyPrimaryOverride()
        {
            if (!skillLocator || !skillLocator.primary)
                return;

            SkillDef desired = ChosenPrimary(style);
            // When the chosen skill is already the primary's base skill, no override is needed.
            if (desired == skillLocator.primary.baseSkill)
                desired = null;
            if (desired == currentPrimaryOverride)
                return;

            // The old override is removed before the new one is set, so at most one from this
            // component is active.
            if (currentPrimaryOverride)
            {
                skillLocator.primary.UnsetSkillOverride(this, currentPrimaryOverride,
                    GenericSkill.SkillOverridePriority.Contextual);
                currentPrimaryOverride = null;
            }
            if (desired)
            {
                skillLocator.primary.SetSkillOverride(this, desired, GenericSkill.SkillOverridePriority.Contextual);
                currentPrimaryOverride = desired;
            }
        }
    }
}
