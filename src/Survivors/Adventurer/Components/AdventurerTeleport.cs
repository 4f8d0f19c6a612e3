using OldSchoolRain.Modules.Osrs;
using OldSchoolRain.Survivors.Adventurer;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //Adds the OSRS teleport to the engine's teleport-out: when the controller starts on a client
    //for a body with an OSRS model, the teleport action, the ancient_teleport graphic and the
    //teleport sound are played there.
    public static class AdventurerTeleport
    {
        public static void Hook()
        {
            On.RoR2.TeleportOutController.OnStartClient += OnStartClient;
        }

        //Starts the action after its delay and keeps itself and the graphic on the model
        private class TeleportCast : MonoBehaviour
        {
            public Transform model; //plays the action
            public Transform anchor; //the OSRS model, followed
            public Transform blocks; //the ancient_teleport graphic
            public Vector3 blocksLocal;
            public float animDelay;

            private float age;
            private bool animStarted;

            private void LateUpdate()
            {
                age += Time.deltaTime;
                if (!animStarted && age >= animDelay)
                {
                    animStarted = true;
                    if (model)
                        AdventurerOsrsModel.PlayAction(model, sequence, 0f, null, 0f, false, true);
                }

                if (anchor)
                {
                    transform.position = anchor.position;
                    if (blocks)
                        blocks.SetPositionAndRotation(anchor.TransformPoint(blocksLocal), anchor.rotation);
                }
            }
        }

        private const string sequence = "teleport";

        //Runs the engine's own OnStartClient, then adds the client-only companion.
        private static void OnStartClient(On.RoR2.TeleportOutController.orig_OnStartClient orig, TeleportOutController self)
        {
            // The engine's own setup always runs first, even when the code below throws.
            orig(self);

            // Errors are logged, so a failure here does not stop the teleport itself.
            try
            {
                GameObject target = self.target;
                CharacterBody body = target ? target.GetComponent<CharacterBody>() : null;
                Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                AdventurerOsrsModel osrsModel = model ? model.GetComponentInChildren<AdventurerOsrsModel>() : null;
                if (!osrsModel)
                    return;

                TeleportCast cast = new GameObject("AdventurerTeleport").AddComponent<TeleportCast>();
                cast.transform.position = osrsModel.transform.position;
                cast.model = model;
                cast.anchor = osrsModel.transform;
                // The action starts late enough to end at the two second mark. For example, a 1.5
                // second sequence starts after 0.5 seconds; a sequence longer than two seconds
                // starts at once.
                cast.animDelay = Mathf.Max(0f, AdventurerStaticValues.teleportVanishTime - AdventurerOsrsModel.SequenceSeconds(sequence));

                //The graphic is placed on the model, then unparented and moved along with it
                GameObject blocks = AdventurerSpotanim.PlayOnModel(model, "ancient_teleport", AdventurerStaticValues.teleportBlocksHeight);
                if (blocks)
                {
                    cast.blocksLocal = blocks.transform.localPosition;
                    // Unparented but moved along with the model each frame, so it keeps following
                    // without being parented to it.
                    blocks.transform.SetParent(null, true);
                    cast.blocks = blocks.transform;
                }

                Util.PlaySound("OsrsTeleport", cast.gameObject);
                // Removes the companion after three seconds, past the two seconds in which the
                // action finishes.
                Object.Destroy(cast.gameObject, AdventurerStaticValues.teleportCastLifetime);
            }
            catch (System.Exception e)
            {
                Log.Error("teleporte do OSRS: " + e);
            }
        }
    }
}
