/*
 * Drives the lobby mannequin's Adventurer model from the loadout of the user in its slot. Awake
 * maps six skill rows to body skill slots: a weapon row and a spec row for each of three combat
 * styles. A loadout change for that user marks the component dirty. The next Update copies the
 * loadout, compares each row's variant with the previous snapshot and, for the first changed row,
 * swaps the shown weapon and plays its action and timed cues.
 */
using OldSchoolRain.Modules.Characters;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using RoR2;
using RoR2.SurvivorMannequins;
using RoR2.Skills;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerLobbyLoadout : MonoBehaviour
    {
        private SurvivorMannequinSlotController mannequinSlot;
        private AdventurerOsrsModel model;
        /// <summary>
        /// Index 2*style is the weapon row and 2*style+1 the spec row, so Weapon finds a style's
        /// weapon row by arithmetic alone.
        /// </summary>
        private Row[] rows;
        /// <summary>
        /// Variant index per row from the last loadout read; null until the first read, which only
        /// sets a baseline.
        /// </summary>
        private uint[] variants;
        /// <summary>
        /// Starts true so the first Update reads the loadout even without a change event.
        /// </summary>
        private bool dirty = true;
        private Loadout loadout;
        private BodyIndex bodyIndex = BodyIndex.None;
        private AdventurerActionCue[] cues;
        private float cueStart;
        private int nextCue;
        private GameObject lobbySpotanim;

        private struct Row
        {
            public CombatStyle style;
            public bool spec;
            public int slot;
            public SkillFamily family;
        }

        private void Awake()
        {
            mannequinSlot = GetComponentInParent<SurvivorMannequinSlotController>();
            model = GetComponentInChildren<AdventurerOsrsModel>();
            // Without a mannequin slot or model the component disables itself, so Update never
            // runs with null references.
            if (!mannequinSlot || !model) { enabled = false; return; }
            bodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<AdventurerSurvivor>.instance.bodyPrefab);
            GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            rows = new Row[6];
            for (int style = 0; style < 3; style++)
            {
                rows[style * 2] = FindRow(slots, AdventurerStyleController.weaponRowNames[style], (CombatStyle)style, false);
                rows[style * 2 + 1] = FindRow(slots, AdventurerStyleController.specRowNames[style], (CombatStyle)style, true);
            }
        }

        private static Row FindRow(GenericSkill[] slots, string rowName, CombatStyle style, bool spec)
        {
            // Slot -1 marks a row whose skill name is not on the body; such rows read as variant
            // 0, and Chosen returns null for them.
            Row row = new Row { style = style, spec = spec, slot = -1 };
            if (slots == null) return row;
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] && slots[i].skillName == rowName)
                {
                    row.slot = i;
                    row.family = slots[i].skillFamily;
                    break;
                }
            }
            return row;
        }

        private void OnEnable()
        {
            NetworkUser.onLoadoutChangedGlobal += OnLoadoutChanged;
            dirty = true;
        }

        private void OnDisable()
        {
            NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChanged;
            // Clears the cues and destroys any lobby spotanim left from the last action.
            StartCues(null);
        }

        private void OnLoadoutChanged(NetworkUser user)
        {
            if (mannequinSlot && user == mannequinSlot.networkUser) dirty = true;
        }

        private void Update()
        {
            // Cues advance every frame, before the dirty check, so a playing action keeps firing
            // while the loadout stays unchanged.
            PlayCues();
            if (!dirty) return;
            NetworkUser user = mannequinSlot ? mannequinSlot.networkUser : null;
            if (!user || user.networkLoadout == null) return;
            dirty = false;
            if (loadout == null) loadout = new Loadout();
            user.networkLoadout.CopyLoadout(loadout);
            uint[] now = new uint[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                now[i] = rows[i].slot < 0 ? 0u : loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, rows[i].slot);
            // The first snapshot plays no action and only shows the melee weapon model.
            if (variants == null)
            {
                variants = now;
                model.lobbyWeapon = Weapon(CombatStyle.Melee).model;
                return;
            }
            // Only the first differing row is acted on; if rows 0 and 3 change at once, row 0
            // wins.
            int changed = -1;
            for (int i = 0; i < rows.Length; i++)
                if (now[i] != variants[i]) { changed = i; break; }
            variants = now;
            if (changed < 0) return;
            Row row = rows[changed];
            AdventurerWeaponDef weapon = Weapon(row.style);
            model.lobbyWeapon = weapon.model;
            if (!row.spec)
            {
                AdventurerOsrsModel.PlayAction(model.transform, weapon.sequence);
                StartCues(AdventurerWeapons.Cues(weapon));
            }
            else
            {
                SpecMarkerSkillDef marker = Chosen(changed) as SpecMarkerSkillDef;
                if (marker && !string.IsNullOrEmpty(marker.sequence))
                    AdventurerOsrsModel.PlayAction(model.transform, marker.sequence, 0f, marker.model, marker.sequenceEnd);
                StartCues(marker ? marker.cues : null);
            }
        }

        private void StartCues(AdventurerActionCue[] list)
        {
            if (lobbySpotanim) Destroy(lobbySpotanim);
            lobbySpotanim = null;
            cues = list;
            cueStart = Time.time;
            nextCue = 0;
            PlayCues();
        }

        private void PlayCues()
        {
            if (cues == null) return;
            float time = Time.time - cueStart;
            // Every cue whose time has passed fires in the same frame, so with cues at 0 and 0.5
            // seconds and a 0.6 second frame gap, both play at once.
            while (nextCue < cues.Length && time >= cues[nextCue].time)
            {
                AdventurerActionCue cue = cues[nextCue++];
                if (!string.IsNullOrEmpty(cue.sound)) Util.PlaySound(cue.sound, model.gameObject);
                if (!string.IsNullOrEmpty(cue.spotanim))
                    lobbySpotanim = AdventurerSpotanim.PlayCast(model.transform, cue.spotanim, cue.spotanimHeight, cue.spotanimTipAnchor);
            }
            if (nextCue >= cues.Length) cues = null;
        }

        private AdventurerWeaponDef Weapon(CombatStyle style)
        {
            // Falls back to the style's default weapon when the weapon row is unmapped, its
            // variant is out of range, or its skill is not an IAdventurerWeaponSkill with a
            // weapon.
            return Chosen(2 * (int)style) is IAdventurerWeaponSkill weaponSkill && weaponSkill.weapon != null
                ? weaponSkill.weapon
                : AdventurerWeapons.Default(style);
        }

        private SkillDef Chosen(int rowIndex)
        {
            Row row = rows[rowIndex];
            if (row.slot < 0 || !row.family || variants == null) return null;
            uint index = variants[rowIndex];
            SkillFamily.Variant[] list = row.family.variants;
            // An index past the family's variant list yields null rather than throwing.
            return list != null && index < list.Length ? list[index].skillDef : null;
        }
    }
}
