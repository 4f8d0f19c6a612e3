/*
 * gives hits whose inflictor carries this component a 10 percent chance of a bonus hit sized from
 * the victim's health. The hit is queued on the server and dealt on the next fixed update. The
 * damage hook snapshots the victim just before the triggering hit is processed. The damage-dealt
 * handler rolls the chance and predicts the result from the right health values. The fixed update
 * deals each queued hit and compares a fresh prediction with the damage reported back; if the
 * victim has died by then, only the effect is spawned, carrying the predicted number. All of this
 * state is static and shared by every instance.
 */
using RoR2;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //bonus hit on a share of the victim's current health: the damage is predicted when the triggering hit
    //lands and applied on the next fixed update
    public class AdventurerRubyBolt : MonoBehaviour
    {
        /// <summary>
        /// snapshot of the victim taken just before a triggering hit is processed; the damage-dealt
        /// handler reads it when that victim is already dead, so health-based values come from
        /// before the killing blow.
        /// </summary>
        private static HealthComponent hitVictim;
        private static VictimState hitBefore;
        /// <summary>
        /// checkInfo is set only around the bonus hit's TakeDamage call, so the damage-dealt
        /// handler can recognise that exact DamageInfo and store what was really dealt and its
        /// color; checkWarnings caps the mismatch log at five lines.
        /// </summary>
        private static DamageInfo checkInfo;
        private static float checkDamage;
        private static DamageColorIndex checkColor;
        private static int checkWarnings;

        /// <summary>
        /// resolved lazily on the first prediction; None or null means the buff, item or method was
        /// not found, and its check is then skipped.
        /// </summary>
        private static bool lookupsDone;
        private static BuffIndex damageReductionBuff = BuffIndex.None;
        private static BuffIndex brotherThroneShieldBuff = BuffIndex.None;
        private static ItemIndex vengefulSpiritItem = ItemIndex.None;
        private static MethodInfo findSpiritController;

        /// <summary>
        /// the three victim values that the prediction reads and that a hit can change.
        /// </summary>
        private struct VictimState
        {
            public float health;
            public float combinedHealth;
            public float adaptiveArmor;
        }

        /// <summary>
        /// one queued bonus hit: the raw damage to deal, plus the number and color predicted when
        /// it was queued, which are shown if the victim is gone by the fixed update.
        /// </summary>
        private struct PendingHit
        {
            public HealthComponent victim;
            public GameObject attacker;
            public TeamIndex team;
            public float damage;
            public float shownDamage;
            public DamageColorIndex shownColor;
            public Vector3 position;
        }

        /// <summary>
        /// filled by the damage-dealt handler and emptied by the fixed update.
        /// </summary>
        private static readonly List<PendingHit> pending = new List<PendingHit>();

        public static void Hook()
        {
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            RoR2Application.onFixedUpdate += OnFixedUpdate;
        }

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // hits whose inflictor lacks this component pass straight through untouched.
            if (damageInfo == null || !damageInfo.inflictor || !damageInfo.inflictor.GetComponent<AdventurerRubyBolt>())
            {
                orig(self, damageInfo);
                return;
            }
            // the previous snapshot is kept and restored in finally, so a triggering hit processed
            // inside another one leaves the outer snapshot intact, and an exception still restores
            // it.
            HealthComponent prevVictim = hitVictim;
            VictimState prevBefore = hitBefore;
            hitVictim = self;
            hitBefore = Current(self);
            try
            {
                orig(self, damageInfo);
            }
            finally
            {
                hitVictim = prevVictim;
                hitBefore = prevBefore;
            }
        }

        private static VictimState Current(HealthComponent victim)
        {
            VictimState state = new VictimState();
            state.health = victim.health;
            state.combinedHealth = victim.combinedHealth;
            state.adaptiveArmor = victim.adaptiveArmorValue;
            return state;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // this is the bonus hit itself: record the real outcome for the prediction check and
            // stop, so it never queues another bolt.
            if (checkInfo != null && ReferenceEquals(report.damageInfo, checkInfo))
            {
                checkDamage = report.damageDealt;
                checkColor = report.damageInfo.damageColorIndex;
                return;
            }
            DamageInfo damageInfo = report.damageInfo;
            // needs a victim and an attacker body, since the bonus is capped by the attacker's
            // damage stat.
            if (damageInfo == null || !damageInfo.inflictor || !report.victim || !report.attackerBody
                || !damageInfo.inflictor.GetComponent<AdventurerRubyBolt>())
                return;
            HealthComponent victim = report.victim;
            // a 10 percent roll, with the attacker's master passed in.
            if (!Util.CheckRoll(10f, report.attackerMaster))
                return;
            VictimState state;
            // picks the health the bonus is sized from: a living victim uses its values after this
            // hit; a dead one uses the pre-hit snapshot while the hook is still processing it, and
            // otherwise the combined health the report recorded before the damage.
            if (victim.alive)
                state = Current(victim);
            else if (hitVictim == victim)
                state = hitBefore;
            else
            {
                state = Current(victim);
                state.health = report.combinedHealthBeforeDamage;
                state.combinedHealth = report.combinedHealthBeforeDamage;
            }
            // the bonus is the smaller of a share of the chosen health and a multiple of the
            // attacker's damage; for example, with a fraction of 0.1 and a coefficient of 3,
            // health 2000 and attacker damage 12 give min(200, 36) = 36.
            float damage = Mathf.Min(state.health * AdventurerStaticValues.rubyBoltHealthFraction, AdventurerStaticValues.rubyBoltMaxCoefficient * report.attackerBody.damage);
            if (damage <= 0f)
                return;
            Vector3 position = victim.body ? victim.body.corePosition : damageInfo.position;
            // this prediction includes the block roll; it is only shown if the victim dies before
            // the hit is dealt.
            float predicted = PredictDamage(victim, report.attackerBody, damage, position, state, true, out DamageColorIndex color);
            pending.Add(new PendingHit
            {
                victim = victim,
                attacker = damageInfo.attacker,
                team = report.attackerTeamIndex,
                damage = damage,
                shownDamage = predicted,
                shownColor = color,
                position = position
            });
        }

        private static void OnFixedUpdate()
        {
            // clients never deal these hits, so anything queued there is dropped.
            if (!NetworkServer.active)
            {
                pending.Clear();
                return;
            }
            if (pending.Count == 0)
                return;
            // the queue is copied and cleared first, so hits queued while these are being dealt
            // wait for the next update instead of changing the list mid-loop.
            PendingHit[] hits = pending.ToArray();
            pending.Clear();
            for (int i = 0; i < hits.Length; i++)
            {
                PendingHit hit = hits[i];
                EffectData effectData = new EffectData();
                effectData.origin = hit.position;
                effectData.scale = 1f;
                if (!hit.victim || !hit.victim.alive)
                {
                    //the victim is gone: the effect carries the predicted damage number
                    effectData.genericFloat = hit.shownDamage;
                    // team and color are packed into one uint for AdventurerDamageNumberEffect.
                    effectData.genericUInt = AdventurerDamageNumberEffect.Pack(hit.team, hit.shownColor);
                    if (AdventurerAssets.rubyBoltEffect)
                        EffectManager.SpawnEffect(AdventurerAssets.rubyBoltEffect, effectData, true);
                    continue;
                }
                // the null inflictor keeps this hit off the bolt path in both handlers; it also
                // has a proc coefficient of 0 and no crit.
                DamageInfo damageInfo = new DamageInfo
                {
                    damage = hit.damage,
                    attacker = hit.attacker,
                    inflictor = null,
                    force = Vector3.zero,
                    crit = false,
                    procCoefficient = 0f,
                    position = hit.position,
                    damageColorIndex = DamageColorIndex.Item,
                    damageType = DamageTypeCombo.GenericPrimary,
                    procChainMask = default(ProcChainMask)
                };
                //the prediction is compared with the damage actually dealt
                CharacterBody attackerBody = hit.attacker ? hit.attacker.GetComponent<CharacterBody>() : null;
                DamageColorIndex predictedColor = DamageColorIndex.Item;
                // the second prediction uses the victim's current values and no block roll, so it
                // should match this exact TakeDamage; -1 marks the hit as unchecked when the
                // attacker has no body.
                float predictedApply = attackerBody ? PredictDamage(hit.victim, attackerBody, hit.damage, hit.position,
                    Current(hit.victim), false, out predictedColor) : -1f;
                checkInfo = damageInfo;
                // stays -1 if no report for this DamageInfo arrives during the call, which skips
                // the comparison.
                checkDamage = -1f;
                hit.victim.TakeDamage(damageInfo);
                checkInfo = null;
                if (predictedApply >= 0f && checkDamage >= 0f && checkWarnings < 5)
                {
                    // the tolerance is 0.01 plus 0.01 percent of the real damage: 500 dealt allows
                    // 0.06 either way.
                    if (Mathf.Abs(checkDamage - predictedApply) > 0.01f + 1E-4f * checkDamage || checkColor != predictedColor)
                    {
                        checkWarnings++;
                        Log.Warning("ruby bolt: previsao " + predictedApply + " (" + predictedColor + ") != real "
                            + checkDamage + " (" + checkColor + ")");
                    }
                }
                if (AdventurerAssets.rubyBoltEffect)
                    EffectManager.SpawnEffect(AdventurerAssets.rubyBoltEffect, effectData, true);
            }
        }

        /// <summary>
        /// mirrors the damage steps on a copy of the numbers. It returns 0 for a hit that would be
        /// rejected, and otherwise the amount expected to leave the victim's health. The out color
        /// is the one the number would take, where later steps override the color set by earlier
        /// ones.
        /// </summary>
        private static float PredictDamage(HealthComponent victim, CharacterBody attackerBody, float damage,
            Vector3 position, VictimState state, bool rollBlock, out DamageColorIndex color)
        {
            color = DamageColorIndex.Item;
            CharacterBody victimBody = victim.body;
            // no body, god mode, repairing, or a running ospTimer: nothing lands.
            if (!victimBody || victim.godMode || victim.isRepairing || victim.ospTimer > 0f)
                return 0f;
            Lookup();
            //buffs that reject the hit entirely
            if (victimBody.HasBuff(DLC2Content.Buffs.HiddenRejectAllDamage)
                || victimBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility)
                || victimBody.HasBuff(DLC2Content.Buffs.SojournVehicle)
                || (victimBody.HasBuff(RoR2Content.Buffs.Immune) && !attackerBody.HasBuff(JunkContent.Buffs.GoldEmpowered))
                || victimBody.HasBuff(JunkContent.Buffs.BodyArmor)
                || (brotherThroneShieldBuff != BuffIndex.None && victimBody.HasBuff(brotherThroneShieldBuff))
                || victimBody.HasBuff(DLC1Content.Buffs.BearVoidReady))
                return 0f;
            // with rollBlock, the victim's bear items get their block roll, with a chance that
            // rises with stack count through the game's amplification-to-reduction conversion;
            // false skips it, so a hit is not rolled twice.
            int bearCount = victim.itemCounts.bear;
            if (rollBlock && bearCount > 0 && Util.CheckRoll(Util.ConvertAmplificationPercentageIntoReductionPercentage(15f * bearCount), 0f, victimBody.master))
                return 0f;
            // knockback fin may change both damage and color, and a throwaway DamageInfo carries
            // them through it.
            DamageInfo offsetInfo = new DamageInfo { damage = damage, damageColorIndex = color };
            KnockbackFinUtil.ModifyDamageInfo(ref offsetInfo, attackerBody, victimBody);
            damage = offsetInfo.damage;
            color = offsetInfo.damageColorIndex;
            if (victimBody.HasBuff(DLC2Content.Buffs.lunarruin))
            {
                // each lunarruin stack adds 10 percent: 3 stacks turn 100 into 130.
                float ruinTotal = victimBody.GetBuffCount(DLC2Content.Buffs.lunarruin) * 0.1f;
                damage += damage * ruinTotal;
                color = DamageColorIndex.Void;
            }
            float apply = damage;
            TeamIndex attackerTeam = attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None;
            // same-team hits are scaled by the team's friendly-fire factor; a zero result returns
            // before any item bonus.
            if (victimBody.teamComponent && attackerTeam == victimBody.teamComponent.teamIndex)
            {
                TeamDef teamDef = TeamCatalog.GetTeamDef(attackerTeam);
                if (teamDef != null)
                    apply *= teamDef.friendlyFireScaling;
            }
            if (apply <= 0f)
                return apply;
            CharacterMaster master = attackerBody.master;
            if (master && master.inventory)
            {
                Inventory inventory = master.inventory;
                //crowbar only counts at 90% health or above
                if (state.combinedHealth >= victim.fullCombinedHealth * 0.9f)
                {
                    // +75 percent per stack, so 2 crowbars give 2.5 times; the health test uses
                    // the chosen state, so a victim killed by the trigger is judged on its health
                    // from before that hit.
                    int crowbars = inventory.GetItemCountEffective(RoR2Content.Items.Crowbar);
                    if (crowbars > 0)
                        apply *= 1f + 0.75f * crowbars;
                }
                int focusCrystals = inventory.GetItemCountEffective(RoR2Content.Items.NearbyDamageBonus);
                // 169 is 13 squared, so this bonus applies within 13 units of the attacker's core,
                // at +20 percent per stack.
                if (focusCrystals > 0 && (attackerBody.corePosition - position).sqrMagnitude <= 169f)
                {
                    color = DamageColorIndex.Nearby;
                    apply *= 1f + focusCrystals * 0.2f;
                }
                int delicateWatches = inventory.GetItemCountEffective(DLC1Content.Items.FragileDamageBonus);
                if (delicateWatches > 0)
                    apply *= 1f + delicateWatches * 0.2f;
                if (victimBody.isBoss)
                {
                    // applies only to bosses, at +20 percent per stack.
                    int armorPiercingRounds = inventory.GetItemCountEffective(RoR2Content.Items.BossDamageBonus);
                    if (armorPiercingRounds > 0)
                    {
                        apply *= 1f + 0.2f * armorPiercingRounds;
                        color = DamageColorIndex.WeakPoint;
                    }
                }
            }
            if (victimBody.HasBuff(RoR2Content.Buffs.DeathMark))
            {
                // its color wins over every earlier one.
                apply *= 1.5f;
                color = DamageColorIndex.DeathMark;
            }
            if (damageReductionBuff != BuffIndex.None && victimBody.HasBuff(damageReductionBuff))
                apply *= 0.1f;
            //armor
            float totalArmor = victimBody.armor + state.adaptiveArmor;
            // armor factor: 100 armor halves the hit (1 - 100/200), and -100 armor gives 2 -
            // 100/200 = 1.5 times; the result is never below 1.
            float rampMod = totalArmor >= 0f ? 1f - totalArmor / (totalArmor + 100f) : 2f - 100f / (100f - totalArmor);
            apply = Mathf.Max(1f, apply * rampMod);
            //flat post-armor reductions
            int armorPlates = victim.itemCounts.armorPlate;
            if (armorPlates > 0)
                apply = Mathf.Max(1f, apply - 5f * armorPlates);
            if (victimBody.HasBuff(DLC3Content.Buffs.DroneArmor))
                apply -= apply * (victimBody.GetBuffCount(DLC3Content.Buffs.DroneArmor) * 0.05f);
            // Lunar shell caps a hit at a tenth of full health.
            if (victimBody.HasBuff(RoR2Content.Buffs.LunarShell))
                apply = Mathf.Min(apply, victim.fullHealth * 0.1f);
            int minHealthPercentage = victim.itemCounts.minHealthPercentage;
            // damage stops where combined health would fall under that percentage of full: with
            // full 1000, 20 percent and 500 left, at most 300 gets through; at or below the line,
            // nothing does.
            if (minHealthPercentage > 0)
                apply = Mathf.Max(0f, Mathf.Min(apply, state.combinedHealth - victim.fullCombinedHealth * (minHealthPercentage / 100f)));
            if (HasLivingSpirits(victimBody))
                apply -= apply * 0.5f;
            return apply;
        }

        //catalog keys resolved once, the spirit controller found by reflection; a missing one only drops its effect
        private static void Lookup()
        {
            if (lookupsDone)
                return;
            // set before searching, so a name that is not found is not searched again.
            lookupsDone = true;
            damageReductionBuff = BuffCatalog.FindBuffIndex("bdDamageReduction");
            brotherThroneShieldBuff = BuffCatalog.FindBuffIndex("bdBrotherThroneShield");
            vengefulSpiritItem = ItemCatalog.FindItemIndex("VengefulSpirit");
            // the controller type and its static finder are looked up by name; if either is
            // absent, findSpiritController stays null and HasLivingSpirits returns false.
            System.Type controller = typeof(HealthComponent).Assembly.GetType("RoR2.Items.VengefulSpiritAttachmentController");
            if (controller != null)
                findSpiritController = controller.GetMethod("FindSpiritAttachmentControllerForBody",
                    BindingFlags.Public | BindingFlags.Static);
        }

        private static bool HasLivingSpirits(CharacterBody body)
        {
            // requires the item, the finder and at least one effective copy in the victim's
            // inventory.
            if (vengefulSpiritItem == ItemIndex.None || findSpiritController == null || !body.inventory
                || body.inventory.GetItemCountEffective(vengefulSpiritItem) <= 0)
                return false;
            // the finder is invoked with the body; a null or non-Component result means no
            // spirits.
            Component controller = findSpiritController.Invoke(null, new object[] { body }) as Component;
            CombatSquad squad = controller ? controller.GetComponent<CombatSquad>() : null;
            if (!squad)
                return false;
            foreach (CharacterMaster member in squad.readOnlyMembersList)
            {
                CharacterBody spiritBody = member ? member.GetBody() : null;
                if (spiritBody && spiritBody.healthComponent && spiritBody.healthComponent.alive)
                    return true;
            }
            return false;
        }
    }
}
