/*
 * Lets the local player trigger the Emote state with the HeadbangKey binding. Update passes only
 * bodies that this client controls as a player. TryEmote then requires a living, grounded body,
 * input not blocked by focused UI, and a Weapon machine in its main state before it hands that
 * machine an Emote with emoteIndex 0.
 */
using EntityStates;
using Rewired;
using RoR2;
using OldSchoolRain.Survivors.Adventurer.SkillStates;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // Atalhos de emote: a tecla liga a animacao por cima do que esta rodando, como estado de interrupcao da maquina Weapon.
    public class AdventurerEmotes : MonoBehaviour {

        private CharacterBody body;
        /// <summary>
        /// Looked up on the first emote attempt and cached; the lookup is retried while it is still
        /// null.
        /// </summary>
        private EntityStateMachine weapon;

        private void Awake() {
            body = GetComponent<CharacterBody>();
        }

        private void Update() {
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) {
                return;
            }
            if (!Modules.Config.GetKeyPressed(AdventurerConfig.HeadbangKey)) {
                return;
            }
            TryEmote(0);
        }

        private void TryEmote(int emoteIndex) {
            // Emote so com o corpo vivo e no chao.
            if (!body.healthComponent || !body.healthComponent.alive) {
                return;
            }
            if (!body.characterMotor || !body.characterMotor.isGrounded) {
                return;
            }
            if (!CanSendInput()) {
                return;
            }
            if (!weapon) {
                weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            }
            // The emote starts only from the main state, so it never cuts into a running skill.
            if (!weapon || !weapon.IsInMainState()) {
                return;
            }
            weapon.SetInterruptState(new Emote {
                emoteIndex = emoteIndex
            }, InterruptPriority.Any);
        }

        private bool CanSendInput() {
            PlayerCharacterMasterController masterController = body.master ? body.master.playerCharacterMasterController : null;
            // No master controller, CanSendBodyInput returning false, or a focused UI each
            // suppress the emote.
            if (!masterController || !PlayerCharacterMasterController.CanSendBodyInput(masterController.networkUser, out _, out _, out _, out bool isUIFocused)) {
                return false;
            }
            return !isUIFocused;
        }
    }
}
