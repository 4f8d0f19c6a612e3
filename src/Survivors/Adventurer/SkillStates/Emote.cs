/*
 * Plays an emote chosen by emoteIndex from sequences. OnEnter looks up the clip, takes its length
 * or a fallback, and starts it on the model, keeping the serial that OnExit uses to stop it. Exit
 * checks run only on the authority. emoteIndex is serialized, so other copies of the state play
 * the same clip.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using OldSchoolRain.Survivors.Adventurer.Components;

namespace OldSchoolRain.Survivors.Adventurer.SkillStates
{
    // Timed cosmetic emote: plays a looping clip for its length and ends early on movement,
    // jump or leaving the ground. Any state may interrupt it.
    public class Emote : BaseState
    {
        public static readonly string[] sequences = new string[]
        {
            "emote_headbang"
        };
        /// <summary>
        /// Set before the state starts; an index outside sequences means no clip, and the state
        /// ends on its first authority tick.
        /// </summary>
        public int emoteIndex;

        private const float fallbackSeconds = 3f; // used when the clip reports no length
        /// <summary>
        /// Compared with the squared move vector, so input longer than 0.1 ends the emote.
        /// </summary>
        private const float moveThreshold = 0.01f;

        private string sequence;
        private float duration;
        /// <summary>
        /// Stays -1 unless a clip started; OnExit stops only a started clip.
        /// </summary>
        private int serial = -1;

        public override void OnEnter()
        {
            base.OnEnter();
            sequence = emoteIndex >= 0 && emoteIndex < sequences.Length ? sequences[emoteIndex] : null;
            float seconds = sequence != null ? AdventurerOsrsModel.SequenceSeconds(sequence) : 0f;
            // A clip that reports zero or negative length runs for fallbackSeconds.
            duration = seconds > 0f ? seconds : fallbackSeconds;
            if (sequence != null)
                serial = AdventurerOsrsModel.PlayAction(base.GetModelTransform(), sequence, 0f, null,
                    0f, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority)
                return;
            bool exit = sequence == null || base.fixedAge >= duration;
            if (base.inputBank)
            {
                bool jumpHeld = base.inputBank.jump.down;
                if (base.inputBank.moveVector.sqrMagnitude > moveThreshold || jumpHeld)
                    exit = true;
            }
            if (base.characterMotor && !base.characterMotor.isGrounded)
                exit = true;
            if (exit)
                this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (serial >= 0)
                AdventurerOsrsModel.StopAction(base.GetModelTransform(), serial);
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(emoteIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            emoteIndex = reader.ReadInt32();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }
}
