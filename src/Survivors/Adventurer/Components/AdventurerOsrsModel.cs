using System;
using System.Collections.Generic;
using System.IO;
using OldSchoolRain.Modules.Osrs;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //The OSRS model on the body and on the lobby display: one loadout (skin, held weapon and cape)
    //posed each frame from the rest stance with the running action over it, plus the cape, the
    //item-display bones and the translucent faces.
    public class AdventurerOsrsModel : MonoBehaviour
    {
        // A ordem segue os callers: primarias por estilo, depois as armas dos specs por estilo.
        public enum Weapon
        {
            DragonScimitar, AbyssalWhip, ElderMaul, ColossalBlade,
            MagicShortbow, ToxicBlowpipe, ArmadylCrossbow, Chinchompa,
            KodaiWand, SanguinestiStaff, TumekensShadow,
            DragonClaws, ArmadylGodsword, DragonDagger,
            VenatorBow, DarkBow, HeavyBallista,
            VolatileNightmareStaff, ToxicStaffOfTheDead,
        }

        private const string fileName = "adventurer.osrs";
        //OSRS model units to world units, the same as the spotanims
        private const float scale = 0.0099f;

        // Loadouts are named skin_weapon, plus _variant_god for the magic weapons of a skin with
        // god capes, e.g. "one_defence_kodaiwand_imbued_saradomin". A skin index out of this
        // list counts as the first.
        private static readonly string[] skinNames = { "default", "one_defence" };
        private const int godCapeSkin = 1;
        // The variant SetLoadout picks: 0 plain god cape (the Ancient cloak for Ancient), 1 imbued,
        // 2 Deadman.
        private static readonly string[] capeVariants = { "god", "imbued", "deadman" };

        private static OsrsModelData modelData;
        private static bool loadTried;
        private static Material material;
        private static int nextSerial;
        // Each missing loadout is warned about once per session.
        private static readonly HashSet<string> missing = new HashSet<string>();

        public Weapon? lobbyWeapon;
        public Weapon? debugWeapon;
        public OsrsMesh OsrsMesh { get; private set; }

        private CharacterModel characterModel;
        private ModelSkinController skinController;
        private MeshRenderer meshRenderer;
        private AdventurerOsrsTranslucent translucent;
        private AdventurerOsrsBones bones;
        private OsrsPoser poser;
        // -1 until the first pick, so Init always sets a loadout on a new mesh.
        private int loadoutKey = -1;
        // The held weapon's points (faces of part 1) in the current loadout, and the highest of
        // them in its rest pose.
        private int[] held = new int[0];
        private int tip = -1;

        private class RunningAction
        {
            public OsrsSequence sequence;
            public float start;
            public float speed;
            public float end;
            public Weapon? weapon;
            public bool loop;
            public bool hideWeapon;
            public int serial;
        }
        private RunningAction action;

        private readonly List<KeyValuePair<Transform, Vector3>> followers = new List<KeyValuePair<Transform, Vector3>>();

        private bool hasMotion;
        private Vector3 lastPosition;
        private Vector3 lastForward;

        public static bool HasData => LoadData();

        //Loads the exported OSRS model once (loadouts, skeletons, sequences), like the spotanims
        public static bool LoadData()
        {
            // Loading is tried only once; after a failure every later call returns false without
            // reading the file again.
            if (loadTried)
                return modelData != null;
            loadTried = true;

            string path = Path.Combine(Path.GetDirectoryName(OldSchoolRainPlugin.instance.Info.Location), "OsrsData", fileName);
            if (!File.Exists(path))
            {
                Log.Warning("modelo do OSRS nao encontrado (" + path + "). O Adventurer fica com o modelo do template");
                return false;
            }
            try
            {
                modelData = OsrsModelData.Load(path);
                Log.Info("modelo do OSRS carregado: " + modelData.loadouts.Length + " loadouts, " + modelData.sequences.Length + " sequencias");
            }
            catch (Exception e)
            {
                Log.Error("erro lendo " + path + ": " + e);
                modelData = null;
            }
            return modelData != null;
        }

        //Puts the OSRS model under a model root (body model or lobby display) in place of the
        //template's renderers. Without data the model is left as it was.
        public static void SetupPrefab(GameObject modelObject, CharacterModel model)
        {
            if (!modelObject || !LoadData())
                return;
            Transform root = modelObject.transform;

            GameObject osrs = new GameObject("OsrsModel");
            // Same layer as the model, so the same cameras draw it.
            osrs.layer = modelObject.layer;
            osrs.transform.SetParent(root, false);
            osrs.transform.localScale = Vector3.one * scale;
            osrs.AddComponent<MeshFilter>();
            MeshRenderer renderer = osrs.AddComponent<MeshRenderer>();

            GameObject translucentObject = new GameObject(AdventurerOsrsTranslucent.childName);
            translucentObject.layer = modelObject.layer;
            translucentObject.transform.SetParent(osrs.transform, false);
            translucentObject.AddComponent<MeshFilter>();
            MeshRenderer translucentRenderer = translucentObject.AddComponent<MeshRenderer>();
            translucentRenderer.shadowCastingMode = ShadowCastingMode.Off;
            translucentRenderer.receiveShadows = false;
            translucentObject.AddComponent<AdventurerOsrsTranslucent>();

            // The bones go in before the component, so Create finds them when Awake runs at once.
            AdventurerOsrsBones.SetupPrefab(root, osrs.transform);

            // Os renderers do template somem; o CharacterModel passa a cuidar so do OSRS.
            Material template = null;
            if (model)
            {
                foreach (CharacterModel.RendererInfo info in model.baseRendererInfos ?? new CharacterModel.RendererInfo[0])
                {
                    if (!info.renderer)
                        continue;
                    if (!template)
                        template = info.defaultMaterial ? info.defaultMaterial : info.renderer.sharedMaterial;
                    info.renderer.enabled = false;
                }
            }
            renderer.sharedMaterial = GetMaterial(template);
            if (model)
            {
                model.baseRendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        renderer = renderer,
                        defaultMaterial = renderer.sharedMaterial,
                        defaultShadowCastingMode = ShadowCastingMode.On,
                    }
                };
            }

            osrs.AddComponent<AdventurerPrayerGlow>();
            AdventurerOsrsModel component = osrs.AddComponent<AdventurerOsrsModel>();
            component.characterModel = model;
            // On an inactive prefab Awake has not run, so the prefab gets its mesh here.
            if (component.OsrsMesh == null)
                component.Init();
        }

        //The template's lit material with the OSRS palette; one for every model, as the palette is shared
        private static Material GetMaterial(Material template)
        {
            if (material)
                return material;
            // Without a template material the UI material of the translucent faces is used.
            material = new Material(template ? template : Canvas.GetDefaultCanvasMaterial());
            material.name = "matOsrsAdventurer";
            material.mainTexture = modelData.palette;
            material.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return material;
        }

        private void Awake()
        {
            if (!LoadData())
            {
                enabled = false;
                return;
            }
            characterModel = GetComponentInParent<CharacterModel>();
            // Every copy builds its own mesh, as each body is posed on its own.
            Init();
        }

        private void Init()
        {
            if (!characterModel)
                characterModel = GetComponentInParent<CharacterModel>();
            skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
            meshRenderer = GetComponent<MeshRenderer>();
            OsrsMesh = new OsrsMesh("mdlOsrsAdventurer");
            GetComponent<MeshFilter>().sharedMesh = OsrsMesh.mesh;
            Transform child = transform.Find(AdventurerOsrsTranslucent.childName);
            translucent = child ? child.GetComponent<AdventurerOsrsTranslucent>() : null;
            if (translucent)
                translucent.SetMesh(OsrsMesh);
            // null when the model root has no ChildLocator, and then no bones follow the pose.
            bones = AdventurerOsrsBones.Create(transform);
            loadoutKey = -1;
            action = null;
            followers.Clear();
            hasMotion = false;
            Pose(0f);
        }

        private void OnDestroy()
        {
            // The meshes were created at runtime, so they are destroyed with the model.
            if (OsrsMesh != null)
            {
                Destroy(OsrsMesh.mesh);
                Destroy(OsrsMesh.translucentMesh);
            }
        }

        private void LateUpdate()
        {
            if (OsrsMesh == null)
                return;
            Pose(Time.deltaTime);

            // Spotanims on the weapon tip follow it after the pose.
            for (int i = followers.Count - 1; i >= 0; i--)
            {
                if (!followers[i].Key)
                    followers.RemoveAt(i);
                else
                    followers[i].Key.localPosition = Local(tip) + followers[i].Value;
            }

            // The translucent renderer is not in baseRendererInfos, so it fades and hides with
            // the model here.
            if (translucent)
            {
                float opacity = meshRenderer && meshRenderer.enabled && AdventurerPrayerGlow.IsModelVisible(characterModel)
                    ? (characterModel ? characterModel.fade : 1f) : 0f;
                translucent.UpdateLight(opacity, modelData.palette);
            }
        }

        // Loadout, stance, action, cape, textures and bones for this frame.
        private void Pose(float dt)
        {
            float now = Time.time;
            // A one-shot action ends at its sequence end; the model goes back to the stance.
            if (action != null && !action.loop && (now - action.start) * action.speed >= action.end)
                action = null;
            CharacterBody body = characterModel ? characterModel.body : null;
            SetLoadout(body);

            // A postura e o loadout em repouso; a acao posa por cima dela, e os slots que a
            // sequencia lista em leave ficam com a postura.
            poser.Reset();
            if (action != null)
                poser.Apply(action.sequence, (now - action.start) * action.speed, action.loop, OsrsFilter.NotLeave, action.sequence.leave);
            OsrsMesh.hideWeapon = action != null && action.hideWeapon;

            UpdateCapeMotion(dt);
            bool airborne = body && body.characterMotor && !body.characterMotor.isGrounded;
            // In both cape modes the cape is pushed out of the body.
            OsrsMesh.UpdatePose(poser.X, poser.Y, poser.Z, dt, true, airborne);
            OsrsMesh.UpdateTextures(now);
            if (bones != null)
                bones.Update(OsrsMesh.loadout, poser.X, poser.Y, poser.Z);
        }

        // debugWeapon, else the running action's weapon, else lobbyWeapon, else the weapon of the
        // body's current style.
        private Weapon HeldWeapon(CharacterBody body)
        {
            Weapon? weapon = debugWeapon ?? (action != null ? action.weapon : null) ?? lobbyWeapon;
            if (weapon.HasValue)
                return weapon.Value;
            AdventurerWeaponDef def = AdventurerStyleController.PrimaryWeapon(body, AdventurerStyleController.CurrentStyle(body));
            return def != null ? def.model : Weapon.DragonScimitar;
        }

        // The magic weapons wear the god cape in a skin with god capes.
        private static bool HasGodCape(Weapon weapon)
        {
            return weapon == Weapon.KodaiWand || weapon == Weapon.SanguinestiStaff || weapon == Weapon.TumekensShadow
                || weapon == Weapon.VolatileNightmareStaff || weapon == Weapon.ToxicStaffOfTheDead;
        }

        private void SetLoadout(CharacterBody body)
        {
            Weapon weapon = HeldWeapon(body);
            int skin = skinController ? skinController.currentSkinIndex : 0;
            if (skin < 0 || skin >= skinNames.Length)
                skin = 0;
            int cape = -1;
            if (skin == godCapeSkin && HasGodCape(weapon))
            {
                // Augury troca a capa conforme o modo: ImbuedThenDeadman vai de imbued para
                // Deadman, GodThenImbued de god cape para imbued.
                bool augury = body && AdventurerBuffs.auguryBuff && body.HasBuff(AdventurerBuffs.auguryBuff);
                int variant = AdventurerConfig.GodCapeModeChoice == AdventurerConfig.GodCapeMode.ImbuedThenDeadman
                    ? (augury ? 2 : 1) : (augury ? 1 : 0);
                cape = variant * 3 + (int)AdventurerConfig.GodCapeChoice;
            }
            // The name is only built when skin, weapon or cape change.
            int key = (skin * 64 + (int)weapon) * 16 + cape + 1;
            if (key == loadoutKey)
                return;
            loadoutKey = key;

            string name = skinNames[skin] + "_" + weapon.ToString().ToLowerInvariant();
            if (cape >= 0)
                name += "_" + capeVariants[cape / 3] + "_" + ((AdventurerConfig.GodCape)(cape % 3)).ToString().ToLowerInvariant();
            OsrsLoadout loadout = modelData.Loadout(name);
            if (loadout == null)
            {
                if (missing.Add(name))
                    Log.Warning("loadout " + name + " nao esta no modelo do OSRS: fica o primeiro loadout do arquivo");
                loadout = modelData.loadouts[0];
            }
            if (loadout == OsrsMesh.loadout)
                return;
            OsrsMesh.SetLoadout(loadout, modelData);
            poser = new OsrsPoser(modelData, loadout);

            // Os pontos da arma na mao, cada um uma vez; a ponta e o mais alto em repouso (y do
            // OSRS cresce para baixo).
            List<int> points = new List<int>();
            bool[] seen = new bool[loadout.x.Length];
            foreach (OsrsFace face in loadout.faces)
            {
                if (face.part != 1)
                    continue;
                foreach (int v in new[] { face.a, face.b, face.c })
                {
                    if (seen[v])
                        continue;
                    seen[v] = true;
                    points.Add(v);
                }
            }
            held = points.ToArray();
            tip = -1;
            foreach (int v in held)
                if (tip < 0 || loadout.y[v] < loadout.y[tip])
                    tip = v;
        }

        // The swing reads the model's own motion in metres, in its facing (x right, y up, z forward).
        private void UpdateCapeMotion(float dt)
        {
            OsrsCapeSwing swing = OsrsMesh.capeSwing;
            swing.enabled = AdventurerConfig.CapeMotionChoice == AdventurerConfig.CapeMotion.SimpleSwing;
            Vector3 position = transform.position;
            Vector3 forward = transform.forward;
            if (hasMotion && dt > 0f)
            {
                Vector3 velocity = Quaternion.Inverse(transform.rotation) * ((position - lastPosition) / dt);
                swing.acceleration = (velocity - swing.velocity) / dt;
                swing.velocity = velocity;
                // Degrees per second, positive turning right.
                swing.yawRate = Vector3.SignedAngle(lastForward, forward, Vector3.up) / dt;
            }
            hasMotion = true;
            lastPosition = position;
            lastForward = forward;
        }

        // A posed point in this object's local space: every axis negated, as OsrsMesh does.
        private Vector3 Local(int vertex)
        {
            if (vertex < 0 || poser == null)
                return Vector3.zero;
            return new Vector3(-poser.X[vertex], -poser.Y[vertex], -poser.Z[vertex]);
        }

        private static AdventurerOsrsModel OsrsOf(Transform modelTransform)
        {
            return modelTransform ? modelTransform.GetComponentInChildren<AdventurerOsrsModel>() : null;
        }

        private static OsrsSequence SequenceOf(string sequence)
        {
            // Unknown names and sequences without frames count as missing.
            OsrsSequence s = sequence != null && LoadData() ? modelData.Sequence(sequence) : null;
            return s != null && s.frames.Length > 0 ? s : null;
        }

        //Plays a sequence on the model under modelTransform. duration 0 plays it at its own speed,
        //otherwise the whole sequence is fitted to duration; sequenceEnd above 0 ends it at that
        //sequence time; model holds that weapon while it runs. Returns the action's serial, or -1
        //when nothing played.
        public static int PlayAction(Transform modelTransform, string sequence, float duration = 0f, Weapon? model = null,
            float sequenceEnd = 0f, bool loop = false, bool hideWeapon = false)
        {
            AdventurerOsrsModel osrs = OsrsOf(modelTransform);
            OsrsSequence s = SequenceOf(sequence);
            if (!osrs || s == null)
                return -1;
            // A new action replaces the running one.
            osrs.action = new RunningAction
            {
                sequence = s,
                start = Time.time,
                speed = ActionSpeed(sequence, duration),
                end = sequenceEnd > 0f ? Mathf.Min(sequenceEnd, s.seconds) : s.seconds,
                weapon = model,
                loop = loop,
                hideWeapon = hideWeapon,
                serial = ++nextSerial,
            };
            return osrs.action.serial;
        }

        //Stops the action only while it is still the one with that serial
        public static void StopAction(Transform modelTransform, int serial)
        {
            AdventurerOsrsModel osrs = OsrsOf(modelTransform);
            if (osrs && osrs.action != null && osrs.action.serial == serial)
                osrs.action = null;
        }

        public static float SequenceSeconds(string sequence)
        {
            OsrsSequence s = SequenceOf(sequence);
            return s != null ? s.seconds : 0f;
        }

        // Sequence seconds per state second; e.g. a 1.8 s sequence in a 1.2 s state runs at 1.5.
        // 1 for duration 0 or an unknown sequence.
        public static float ActionSpeed(string sequence, float duration)
        {
            float seconds = SequenceSeconds(sequence);
            return seconds > 0f && duration > 0f ? seconds / duration : 1f;
        }

        // When, on the state's clock, the sequence reaches animTime; e.g. 0.9 of a 1.8 s sequence
        // in a 1.2 s state is 0.6.
        public static float ActionTime(string sequence, float animTime, float duration)
        {
            return animTime / ActionSpeed(sequence, duration);
        }

        // When, on the state's clock, the sequence ends; an unknown sequence ends with the state.
        public static float ActionEnd(string sequence, float duration)
        {
            float seconds = SequenceSeconds(sequence);
            return seconds > 0f ? ActionTime(sequence, seconds, duration) : duration;
        }

        //The centre of the held weapon's points, in world space
        public static bool TryGetWeaponCenter(Transform modelTransform, out Vector3 center)
        {
            center = Vector3.zero;
            AdventurerOsrsModel osrs = OsrsOf(modelTransform);
            if (!osrs || osrs.poser == null || osrs.held.Length == 0)
                return false;
            Vector3 sum = Vector3.zero;
            foreach (int v in osrs.held)
                sum += osrs.Local(v);
            center = osrs.transform.TransformPoint(sum / osrs.held.Length);
            return true;
        }

        //The held weapon's tip plus offset (OSRS units, y up, in the model's facing), in world space
        public static bool TryGetWeaponTip(Transform modelTransform, Vector3 offset, out Vector3 tip)
        {
            tip = Vector3.zero;
            AdventurerOsrsModel osrs = OsrsOf(modelTransform);
            if (!osrs || osrs.poser == null || osrs.tip < 0)
                return false;
            tip = osrs.transform.TransformPoint(osrs.Local(osrs.tip) + offset);
            return true;
        }

        //Keeps a child of this model at the weapon tip plus offset (OSRS units) every frame
        public void FollowWeaponTip(Transform target, Vector3 offset)
        {
            if (!target)
                return;
            followers.Add(new KeyValuePair<Transform, Vector3>(target, offset));
            target.localPosition = Local(tip) + offset;
        }
    }
}
