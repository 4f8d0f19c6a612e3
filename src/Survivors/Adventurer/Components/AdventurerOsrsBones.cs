/*
 * Builds and animates skeleton joints for an OSRS vertex model inside a prefab. SetupPrefab
 * creates one GameObject per bone definition under the model root and registers each in the
 * ChildLocator. It places driven joints from OSRS anchors and child joints from neutral poses
 * relative to their parent. Create then gathers the driven joints beside a given OSRS model into a
 * per-player instance. Each Update fits the rotation that best carries each joint's vertex group
 * from its rest offsets onto the current vertices, then moves the joint to the centroid plus its
 * rotated anchor; vertex groups are computed once per loadout and cached.
 */
using System;
using System.Collections.Generic;
using OldSchoolRain.Modules.Osrs;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Arrumando o esqueleto do prefab. O OSRS tem mais juntas que o template então
    // algumas partes saem de uma junta que outra ja usa.
    public class AdventurerOsrsBones
    {
        /// <summary>
        /// Static description of one joint: a null parent marks a driven joint fitted to vertices,
        /// and otherwise the joint is a fixed child of the named bone.
        /// </summary>
        private class BoneDef
        {
            /// <summary>
            /// Used both as the GameObject name suffix and as the ChildLocator entry name.
            /// </summary>
            public string name;
            public string parent;

            // O que cada parte do corpo coordenado era, no OSRS.
            public int[] labels;

            // Anchor da junta, em coordenadas do OSRS.
            public Vector3 anchor;

            // Se a junta aponta mais à frente do que acima, diga-o
            public Vector3 direction;

            // Pose neutra, já em Unity, é ela que calibra tudo
            public Vector3 commandoPosition;
            /// <summary>
            /// For driven joints the position is read only when a child names them as parent, while
            /// the rotation is their starting rotation.
            /// </summary>
            public Quaternion commandoRotation;
        }

        // Coordenadas inteiras do OSRS (Y pra baixo, X esquerda positiva)
        private const float itemScale = 1f;
        private const string objectPrefix = "OsrsBone_";
        /// <summary>
        /// Fit iterations per frame once a joint has been fitted; InitialIterations is used for the
        /// first fit, which starts from identity.
        /// </summary>
        private const int Iterations = 8;
        private const int InitialIterations = 40;

        /// <summary>
        /// Each Child entry must come after its parent, since SetupPrefab looks the parent up among
        /// transforms already built; the order of driven entries also fixes Create's list and so
        /// the group order.
        /// </summary>
        private static readonly BoneDef[] bones = new BoneDef[]
        {
            Driven("Head", new[] { 1, 3 }, new Vector3(0, -165, -4), Vector3.zero,
                new Vector3(0f, 1.562f, 0.080f), new Quaternion(-0.0145f, -0.0011f, -0.0018f, 0.9999f)),
            Driven("Chest", new[] { 8 }, new Vector3(0, -118, -2), Vector3.zero,
                new Vector3(0f, 1.186f, 0.113f), new Quaternion(-0.0441f, 0.0033f, -0.0001f, 0.999f)),
            Driven("Stomach", new[] { 4, 5, 29, 30 }, new Vector3(0, -99, 2), Vector3.zero,
                new Vector3(0.001f, 1.032f, 0.117f), new Quaternion(-0.011f, 0.0034f, 0.0032f, 0.9999f)),
            Driven("Pelvis", new[] { 4, 5, 29, 30 }, new Vector3(0, -99, 2), Vector3.zero,
                new Vector3(0.001f, 1.032f, 0.117f), new Quaternion(1f, 0f, 0f, 0f)),
            Driven("ThighL", new[] { 35, 40 }, new Vector3(10, -93, 0), new Vector3(0, 40, 0),
                new Vector3(-0.103f, 0.981f, 0.137f), new Quaternion(-0.0762f, 0.0187f, 0.9952f, 0.0585f)),
            Driven("CalfL", new[] { 37, 38 }, new Vector3(10, -53, 0), new Vector3(0, 49, 1),
                new Vector3(-0.160f, 0.509f, 0.150f), new Quaternion(0.9879f, -0.0422f, 0.0758f, -0.1283f)),
            Driven("FootL", new[] { 47, 46 }, new Vector3(10, 0, 4), new Vector3(0, 0, -1),
                new Vector3(-0.193f, 0.016f, 0.018f), new Quaternion(0.7018f, 0f, 0f, 0.7124f)),
            Driven("ThighR", new[] { 34, 42 }, new Vector3(-10, -93, 0), new Vector3(0, 40, 0),
                new Vector3(0.103f, 0.981f, 0.137f), new Quaternion(0.0588f, 0.018f, 0.9965f, -0.0562f)),
            Driven("CalfR", new[] { 31, 32 }, new Vector3(-10, -53, 0), new Vector3(0, 49, 1),
                new Vector3(0.158f, 0.509f, 0.151f), new Quaternion(0.989f, 0.0424f, -0.0583f, -0.1293f)),
            Driven("FootR", new[] { 48, 45 }, new Vector3(-10, 0, 4), new Vector3(0, 0, -1),
                new Vector3(0.193f, 0.016f, 0.018f), new Quaternion(0.7018f, 0f, 0f, 0.7124f)),
            Driven("UpperArmL", new[] { 25, 26, 23 }, new Vector3(24, -153, 0),
                new Vector3(3, 25, 1), new Vector3(-0.205f, 1.544f, 0.088f),
                new Quaternion(-0.4056f, 0.3626f, 0.5869f, 0.5997f)),
            Driven("LowerArmL", new[] { 22 }, new Vector3(27, -128, 1), new Vector3(3, 25, 0),
                new Vector3(-0.619f, 1.537f, 0.063f), new Quaternion(0.1625f, -0.1983f, 0.6933f, 0.6735f)),
            Driven("HandL", new[] { 28 }, new Vector3(30, -103, 1), new Vector3(1, 10, 0),
                new Vector3(-0.928f, 1.533f, 0.045f), new Quaternion(-0.6615f, 0.6924f, 0.2179f, 0.1884f)),
            Driven("UpperArmR", new[] { 21, 20, 17 }, new Vector3(-24, -153, 0),
                new Vector3(-3, 25, 1), new Vector3(0.205f, 1.544f, 0.088f),
                new Quaternion(-0.3552f, -0.3257f, -0.6043f, 0.6344f)),
            Driven("LowerArmR", new[] { 19 }, new Vector3(-27, -128, 1), new Vector3(-3, 25, 0),
                new Vector3(0.619f, 1.552f, 0.064f), new Quaternion(0.2094f, 0.2486f, -0.6679f, 0.6695f)),
            Driven("HandR", new[] { 27 }, new Vector3(-30, -103, 1), new Vector3(-1, 10, 0),
                new Vector3(0.928f, 1.558f, 0.048f), new Quaternion(0.6365f, 0.6839f, 0.2662f, -0.2372f)),
            Child("HeadCenter", "Head", new Vector3(0.001f, 1.831f, 0.072f),
                new Quaternion(-0.0145f, -0.0011f, -0.0018f, 0.9999f)),
            Child("Base", "Pelvis", new Vector3(0.001f, 1.032f, -0.141f),
                new Quaternion(0.7071f, 0f, 0f, 0.7071f)),
            Child("GunL", "HandL", new Vector3(-1.031f, 1.588f, -0.126f),
                new Quaternion(-0.1356f, 0.938f, 0.1995f, -0.2489f)),
            Child("GunR", "HandR", new Vector3(1.030f, 1.640f, -0.113f),
                new Quaternion(0.1404f, 0.9223f, 0.2703f, 0.2377f)),
            Child("Finger42R", "HandR", new Vector3(1.075f, 1.539f, 0.013f),
                new Quaternion(0.6561f, 0.4017f, 0.5914f, 0.2417f)),
            Child("Finger22R", "HandR", new Vector3(1.109f, 1.576f, 0.058f),
                new Quaternion(0.589f, 0.1568f, 0.6445f, 0.4617f)),
        };

        /// <summary>
        /// Joint with no parent, positioned from its OSRS anchor and moved by its vertex labels.
        /// </summary>
        private static BoneDef Driven(string name, int[] labels, Vector3 anchor,
            Vector3 direction, Vector3 commandoPosition, Quaternion commandoRotation)
        {
            return new BoneDef
            {
                name = name, labels = labels, anchor = anchor, direction = direction,
                commandoPosition = commandoPosition, commandoRotation = commandoRotation,
            };
        }

        /// <summary>
        /// Joint with no labels or anchor that only follows its parent joint.
        /// </summary>
        private static BoneDef Child(string name, string parent, Vector3 commandoPosition,
            Quaternion commandoRotation)
        {
            return new BoneDef
            {
                name = name, parent = parent,
                commandoPosition = commandoPosition, commandoRotation = commandoRotation,
            };
        }

        // Y raw é pra baixo e Unity pra cima; X e Z também são invertidos.
        private static Vector3 ToUnity(Vector3 raw)
        {
            // Negates all three axes, e.g. the anchor (0, -165, -4) becomes (0, 165, 4).
            return -raw;
        }

        private static BoneDef FindDef(string name)
        {
            foreach (BoneDef definition in bones)
                if (definition.name == name) return definition;
            return null;
        }

        /// <summary>
        /// Called on the prefab. The OSRS model's local position, rotation and x scale are baked
        /// into every joint, so they must already be final.
        /// </summary>
        public static void SetupPrefab(Transform modelRoot, Transform osrsModel)
        {
            ChildLocator locator = modelRoot.GetComponent<ChildLocator>();
            if (!locator)
            {
                Log.Warning("modelo sem ChildLocator: os itens continuam nos ossos do modelo do template");
                return;
            }
            // This rotation and x scale map OSRS coordinates into the model root's local space,
            // and Update applies the same mapping.
            Quaternion coordinate = osrsModel.localRotation;
            float osrsScale = osrsModel.localScale.x;
            Dictionary<string, Transform> byName = new Dictionary<string, Transform>();
            foreach (BoneDef definition in bones)
            {
                Transform bone = new GameObject(objectPrefix + definition.name).transform;
                if (definition.parent == null)
                {
                    bone.SetParent(modelRoot, false);
                    // E.g. the Head anchor (0, -165, -4) maps to (0, 165, 4), is scaled, rotated
                    // by the model's rotation and offset by its position.
                    bone.localPosition = osrsModel.localPosition + coordinate * (osrsScale * ToUnity(definition.anchor));
                    Quaternion rotation = definition.commandoRotation;
                    // A zero direction keeps the neutral rotation. The correction is multiplied on
                    // the left, so it acts in root space; e.g. ThighL's (0, 40, 0) becomes (0,
                    // -40, 0), turning its up axis downward before the model rotation.
                    if (definition.direction != Vector3.zero)
                    {
                        // Gira a junta pra que o eixo de cima aponte na direção dada.
                        rotation = Quaternion.FromToRotation(rotation * Vector3.up,
                            coordinate * ToUnity(definition.direction)) * rotation;
                    }
                    bone.localRotation = rotation;
                    // Driven joints carry the OSRS model's x scale times itemScale over a fixed
                    // constant, and their children inherit it through the hierarchy.
                    bone.localScale = Vector3.one * (osrsScale * itemScale / 9.9e-3f);
                }
                else
                {
                    // A child's offset and rotation are its neutral pose expressed relative to the
                    // parent's neutral pose; byName throws if the parent was not built earlier.
                    BoneDef parentDef = FindDef(definition.parent);
                    Quaternion inverse = Quaternion.Inverse(parentDef.commandoRotation);
                    bone.SetParent(byName[definition.parent], false);
                    bone.localPosition = inverse * (definition.commandoPosition - parentDef.commandoPosition);
                    bone.localRotation = inverse * definition.commandoRotation;
                    bone.localScale = Vector3.one;
                }
                byName[definition.name] = bone;
                // Registering replaces any existing entry of that name, so lookups by these names
                // reach the new joints.
                SetChild(locator, definition.name, bone);
            }
        }

        private static void SetChild(ChildLocator locator, string name, Transform bone)
        {
            // A null pair array is treated as empty.
            ChildLocator.NameTransformPair[] pairs = locator.transformPairs ?? new ChildLocator.NameTransformPair[0];
            for (int i = 0; i < pairs.Length; i++)
            {
                // A matching entry keeps its slot and only its transform changes; otherwise a copy
                // one element longer is written back with the new pair last.
                if (pairs[i].name == name)
                {
                    pairs[i].transform = bone;
                    locator.transformPairs = pairs;
                    return;
                }
            }
            ChildLocator.NameTransformPair[] expanded = new ChildLocator.NameTransformPair[pairs.Length + 1];
            pairs.CopyTo(expanded, 0);
            expanded[pairs.Length] = new ChildLocator.NameTransformPair { name = name, transform = bone };
            locator.transformPairs = expanded;
        }

        // O modelo corrente (um por jogador); a cache interna é por loadout, trocar de
        // loadout troca o preenchimento na hora.
        private readonly Transform osrsModel;
        /// <summary>
        /// Driven joints found by Create, in definition order; index i pairs with group i of every
        /// cached loadout.
        /// </summary>
        private readonly Bone[] driven;
        /// <summary>
        /// Keyed by loadout, so switching back to an earlier loadout reuses its groups without
        /// recomputing.
        /// </summary>
        private readonly Dictionary<OsrsLoadout, Group[]> groupsByLoadout
            = new Dictionary<OsrsLoadout, Group[]>();

        private AdventurerOsrsBones(Transform osrsModel, Bone[] driven)
        {
            this.osrsModel = osrsModel;
            this.driven = driven;
        }

        private class Bone
        {
            public BoneDef def;
            public Transform transform;
            /// <summary>
            /// Local rotation the joint had when found; each frame's fitted rotation is applied on
            /// top of it.
            /// </summary>
            public Quaternion restRotation;
            /// <summary>
            /// Fitted rotation in Unity-axis OSRS space, kept between frames, and across loadout
            /// switches, as the start of the next fit.
            /// </summary>
            public Quaternion rotation = Quaternion.identity;
            /// <summary>
            /// False until the first fit, which uses the larger iteration count.
            /// </summary>
            public bool fitted;
        }

        private class Group
        {
            /// <summary>
            /// Vertex indices driving this joint; an index repeats when two labels share a vertex,
            /// and then it counts double.
            /// </summary>
            public int[] vertices;
            // agrupa vértices que ele conduz, em torno do centróide, em Unity.
            public Vector3[] rest;
            /// <summary>
            /// Joint anchor relative to the rest centroid, so identity rotation with unmoved
            /// vertices puts the joint back on its anchor.
            /// </summary>
            public Vector3 anchor;
        }

        /// Cria uma instância de modelo por jogador. null se o esqueleto não é o nosso.
        public static AdventurerOsrsBones Create(Transform osrsModel)
        {
            // Joints are searched among the OSRS model's siblings, so it must be a direct child of
            // the root passed to SetupPrefab.
            Transform parent = osrsModel.parent;
            if (!parent) return null;
            List<Bone> drivenBones = new List<Bone>();
            foreach (BoneDef definition in bones)
            {
                // Child joints are skipped: they follow their parents through the hierarchy.
                if (definition.parent != null) continue;
                Transform bone = parent.Find(objectPrefix + definition.name);
                if (!bone) continue;
                drivenBones.Add(new Bone { def = definition, transform = bone, restRotation = bone.localRotation });
            }
            // Missing joints are dropped; only a model with none at all gives null.
            return drivenBones.Count > 0 ? new AdventurerOsrsBones(osrsModel, drivenBones.ToArray()) : null;
        }

        /// Faz os ossos seguirem a pose dos vértices.
        public void Update(OsrsLoadout loadout, float[] x, float[] y, float[] z)
        {
            // x, y and z must cover every index in the loadout's groups, which are bounded only by
            // loadout.x.Length.
            if (loadout == null || x == null) return;
            Group[] grouping = GetGroups(loadout);
            Quaternion coordinate = osrsModel.localRotation;
            Quaternion undoCoordinate = Quaternion.Inverse(coordinate);
            Vector3 modelPosition = osrsModel.localPosition;
            float osrsScale = osrsModel.localScale.x;
            // Joints whose group had too few vertices, or whose transform is gone, keep their last
            // pose.
            for (int i = 0; i < driven.Length; i++)
            {
                Bone bone = driven[i];
                Group group = grouping[i];
                if (group == null || !bone.transform) continue;
                int[] vertices = group.vertices;

                // Pego o centróide e minha deformação em volta dele.
                Vector3 centroid = Vector3.zero;
                foreach (int vertex in vertices)
                    centroid += ToUnity(new Vector3(x[vertex], y[vertex], z[vertex]));
                // GetGroups only keeps groups of at least three vertices, so this never divides by
                // zero.
                centroid /= vertices.Length;
                // Each vector is one column of the cross-covariance between current and rest
                // offsets: the column for the rest x, y or z component.
                Vector3 covariance0 = Vector3.zero;
                Vector3 covariance1 = Vector3.zero;
                Vector3 covariance2 = Vector3.zero;
                for (int k = 0; k < vertices.Length; k++)
                {
                    int vertex = vertices[k];
                    Vector3 centered = ToUnity(new Vector3(x[vertex], y[vertex], z[vertex])) - centroid;
                    Vector3 rest = group.rest[k];
                    covariance0 += centered * rest.x;
                    covariance1 += centered * rest.y;
                    covariance2 += centered * rest.z;
                }

                // Estimando a rotação que transforma o osso em sua pose driven, começa
                // da pose atual.
                bone.rotation = ExtractRotation(covariance0, covariance1, covariance2,
                    bone.rotation, bone.fitted ? Iterations : InitialIterations);
                // Later frames start from this result, so they need only the small iteration
                // count.
                bone.fitted = true;

                // Posicionando no centróide. A junta gira em torno dessa posição.
                Vector3 position = bone.rotation * group.anchor + centroid;
                // At rest, with identity rotation and the centroid unmoved, position equals
                // ToUnity(anchor), which is where SetupPrefab put the joint.
                bone.transform.localPosition = modelPosition + coordinate * (osrsScale * position);
                // The fitted rotation is conjugated by the model rotation to act in root space,
                // then applied over the rest rotation, so identity leaves the joint at rest.
                bone.transform.localRotation = coordinate * bone.rotation * undoCoordinate * bone.restRotation;
            }
        }

        // Grupo de vértices por junta, calculado uma vez por loadout.
        private Group[] GetGroups(OsrsLoadout loadout)
        {
            // The rest pose comes from the loadout's own x, y and z arrays, not from the frame
            // passed to Update.
            if (groupsByLoadout.TryGetValue(loadout, out Group[] cached)) return cached;
            int vertexCount = loadout.x.Length;
            // Only vertices used by faces with part 0 can drive joints.
            bool[] onBody = new bool[vertexCount];
            foreach (OsrsFace face in loadout.faces)
                if (face.part == 0) { onBody[face.a] = true; onBody[face.b] = true; onBody[face.c] = true; }
            cached = new Group[driven.Length];
            for (int i = 0; i < driven.Length; i++)
            {
                BoneDef definition = driven[i].def;
                List<int> collected = new List<int>();
                foreach (int label in definition.labels)
                {
                    // Labels missing from the loadout or past its group array contribute nothing,
                    // and vertices past the vertex count are dropped.
                    if (loadout.groups == null || label >= loadout.groups.Length || loadout.groups[label] == null) continue;
                    foreach (int vertex in loadout.groups[label])
                        if (vertex < vertexCount && onBody[vertex]) collected.Add(vertex);
                }
                // Fewer than three vertices leaves the group null, so Update skips this joint.
                if (collected.Count < 3)
                {
                    Log.Warning("osso " + definition.name + " sem vertices no loadout " + loadout.name + ": fica parado");
                    continue;
                }
                Vector3 centroid = Vector3.zero;
                foreach (int vertex in collected)
                    centroid += ToUnity(new Vector3(loadout.x[vertex], loadout.y[vertex], loadout.z[vertex]));
                centroid /= collected.Count;
                Vector3[] rest = new Vector3[collected.Count];
                for (int k = 0; k < rest.Length; k++)
                {
                    int vertex = collected[k];
                    rest[k] = ToUnity(new Vector3(loadout.x[vertex], loadout.y[vertex], loadout.z[vertex])) - centroid;
                }
                // rest holds offsets from the rest centroid, matching the centered offsets Update
                // builds each frame.
                cached[i] = new Group { vertices = collected.ToArray(), rest = rest, anchor = ToUnity(definition.anchor) - centroid };
            }
            // Groups are cached even when some joints got none, so each warning is logged once per
            // loadout.
            groupsByLoadout[loadout] = cached;
            return cached;
        }

        // Estima a rotação de mínimos quadrados por quaternio, começa na atual.
        private static Quaternion ExtractRotation(Vector3 a0, Vector3 a1, Vector3 a2, Quaternion q, int iterations)
        {
            // Each step turns q toward the rotation that best aligns its rotated axes with the
            // covariance columns, starting from the previous result.
            for (int i = 0; i < iterations; i++)
            {
                Vector3 ax = q * Vector3.right;
                Vector3 ay = q * Vector3.up;
                Vector3 az = q * Vector3.forward;
                // The summed cross products vanish when q is at a best alignment, so their
                // direction and length give the step's axis and size.
                Vector3 torque = Vector3.Cross(ax, a0) + Vector3.Cross(ay, a1) + Vector3.Cross(az, a2);
                // Dividing by the absolute sum of matching dot products makes the step independent
                // of the offsets' overall size; the tiny constant avoids division by zero.
                torque /= Mathf.Abs(Vector3.Dot(ax, a0) + Vector3.Dot(ay, a1) + Vector3.Dot(az, a2)) + 1e-9f;
                float angle = torque.magnitude;
                // Stops early when the step falls under a millionth of a radian or becomes NaN,
                // keeping the last q.
                if (angle < 1e-6f || float.IsNaN(angle)) break;
                // The step is in radians, while AngleAxis takes degrees.
                q = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, torque / angle) * q;
                // Renormalizing keeps repeated products from drifting off unit length.
                q.Normalize();
            }
            return q;
        }
    }
}
