/*
 * Turns on the prayer for the current combat style. The authority reads the style and serializes
 * it to the other peers, and every peer plays the click sound. The server clears any style and
 * quick prayers, adds a timed buff for the style, then calls the subclass hook. The state returns
 * to main after a short fixed time.
 */
using OldSchoolRain.Survivors.Adventurer.Components;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
	public class StylePrayer : BaseSkillState
	{
		public static float duration = 0.1f;
		public CombatStyle prayerStyle;

		public override void OnEnter()
		{
			base.OnEnter();
			AdventurerStyleController stance = GetComponent<AdventurerStyleController>();
			if (isAuthority && stance)
			{
				// Non-authority copies get prayerStyle from OnDeserialize instead.
				prayerStyle = stance.style;
			}
			Util.PlaySound(ActivationSound(prayerStyle), gameObject);
			// OSRS prayers don't stack: clicking another one swaps it out
			if (NetworkServer.active)
			{
				RemovePrayer(AdventurerBuffs.pietyBuff);
				RemovePrayer(AdventurerBuffs.rigourBuff);
				RemovePrayer(AdventurerBuffs.auguryBuff);
				AdventurerQuickPrayers.RemovePrayers(characterBody);
				// The buff lasts PrayerDuration, which subclasses can override, as QuickPrayers
				// does.
				characterBody.AddTimedBuff(AdventurerBuffs.GetPrayerBuff(prayerStyle), PrayerDuration);
				OnPrayerServer();
			}
		}

		protected virtual float PrayerDuration => AdventurerStaticValues.prayerDuration;

		// the OSRS click sound: the style's own prayer unless a prayer overrides it
		protected virtual string ActivationSound(CombatStyle style)
		{
			return PrayerSound(style);
		}

		// runs on the server once the timed buff is in
		protected virtual void OnPrayerServer()
		{
		}

		private static string PrayerSound(CombatStyle style)
		{
			if (style == CombatStyle.Ranged) return "OsrsRigour";
			if (style == CombatStyle.Magic) return "OsrsAugury";
			return "OsrsPiety";
		}

		private void RemovePrayer(BuffDef buff)
		{
			characterBody.ClearTimedBuffs(buff);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Only the authority ends the state.
			if (fixedAge >= duration && isAuthority)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// Sent as an int and cast back in OnDeserialize, so both sides read the same enum
			// value.
			writer.Write((int)prayerStyle);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			prayerStyle = (CombatStyle)reader.ReadInt32();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Any;
		}
	}
}
