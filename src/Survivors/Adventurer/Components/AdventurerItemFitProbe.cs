/*
 * Measures where item display prefabs land on the live body, and on a reference Commando built
 * from the Commando body prefab. After a delay it places every ParentedPrefab rule on the
 * Adventurer's bones and, when a paired rule exists, on a stripped Commando copy spawned below. It
 * then steps the Adventurer through three weapons and writes body triangles, ChildLocator bones
 * and sampled item points into one text buffer, each in its body's unscaled root space. Meshes
 * come from baking, readable CPU arrays or GPU buffers, with a bounds box as the last resort for
 * items. The file is saved under the BepInEx root, and the placed items and the Commando copy are
 * destroyed before the component removes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace OldSchoolRain.Survivors.Adventurer.Components {
    // Mede, no corpo vivo, onde caem os itens do equipamento: anda o Aventureiro
    // pelas tres armas e, junto, um Commando com as mesmas regras. Pendura as pecas
    // nos ossos de cada um e escreve os triangulos do corpo, os ossos e os vertices
    // de cada peca transformados no espaco do corpo. Depois da medida nao sobra nada
    // na tela, e a opcao de medir termina desligada.
    public class AdventurerItemFitProbe : MonoBehaviour {
        /// <summary>
        /// The Adventurer's display rules; Start gives up if this is unset. Only ParentedPrefab
        /// entries are measured.
        /// </summary>
        public ItemDisplayRuleSet rules;

        /// <summary>
        /// Filled once by CollectRules. Positions in this list are the rule numbers written on RULE
        /// lines and referenced by ITEM lines through Placed.rule.
        /// </summary>
        private readonly List<RuleInfo> ruleList = new List<RuleInfo>();
        /// <summary>
        /// Holds the whole output; it reaches disk in a single write at the end of Start.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Collected before any item is placed on the Commando, so the item renderers later
        /// parented under its bones are not measured as body.
        /// </summary>
        private readonly List<Renderer> commandoRenderers = new List<Renderer>();
        /// <summary>
        /// Keeps the Commando copy 300 units below the Adventurer so the two bodies and their items
        /// stay apart; output is in each body's own space, so the offset does not appear in the
        /// file.
        /// </summary>
        private static readonly Vector3 commandoOffset = new Vector3(0f, -300f, 0f);
        private const float startDelay = 3f;
        /// <summary>
        /// Seconds to wait after each weapon change, followed by an end-of-frame wait, before
        /// anything is read.
        /// </summary>
        private const float settleTime = 1.2f;
        /// <summary>
        /// Cap on points per ITEM line; larger point sets are thinned evenly in WriteItems.
        /// </summary>
        private const int maxPoints = 400;
        /// <summary>
        /// Order of the adventurer_&lt;weapon&gt; subjects in the output.
        /// </summary>
        private static readonly AdventurerOsrsModel.Weapon[] weapons = {
            AdventurerOsrsModel.Weapon.DragonScimitar, AdventurerOsrsModel.Weapon.MagicShortbow, AdventurerOsrsModel.Weapon.KodaiWand
        };
        private const string fileName = "OldSchoolRain_itemfit.txt";
        /// <summary>
        /// Static, so only one probe measures at a time across all instances.
        /// </summary>
        private static bool running;
        /// <summary>
        /// Marks the instance that set running; an instance that aborts early must not clear the
        /// flag for the one still running.
        /// </summary>
        private bool started;
        private GameObject commando;
        /// <summary>
        /// Taken from the clone's first skin in SpawnCommando and applied afterwards in Start.
        /// </summary>
        private SkinDef commandoSkin;
        private const float skinTimeout = 10f;

        /// <summary>
        /// One measured rule. index is its position in the item's full rule array, non-parented
        /// rules included. commandoRule is the Commando rule paired by parented order.
        /// </summary>
        private class RuleInfo {
            public string key;
            public int index;
            public ItemDisplayRule rule;
            public bool hasCommandoRule;
            public ItemDisplayRule commandoRule;
            public GameObject prefab;
        }

        private class Placed {
            public int rule;
            public GameObject instance;
            public string flags;
        }

        /// <summary>
        /// Vertices in the renderer's local or baked space. normals and triangles may be null.
        /// method names the read path written to the file: bake, bake1, bind, mesh, gpu or box.
        /// </summary>
        private class MeshData {
            public Vector3[] vertices;
            public Vector3[] normals;
            public int[] triangles;
            public string method;
        }

        private IEnumerator Start() {
            yield return new WaitForSeconds(startDelay);

            CharacterModel model = GetComponent<CharacterModel>();
            CharacterBody body = model ? model.body : null;
            AdventurerOsrsModel osrs = GetComponentInChildren<AdventurerOsrsModel>();
            ChildLocator locator = GetComponent<ChildLocator>();
            // Any missing piece, or another probe already running, ends this one with no side
            // effects. Only the copy with effective authority over its body measures.
            if (running || !body || !body.hasEffectiveAuthority || !rules || !osrs || !locator) {
                Destroy(this);
                yield break;
            }

            // Set before the try so that the finally's Destroy(this) and then OnDestroy always
            // clear it.
            running = true;
            started = true;
            Log.Info("medindo os itens no corpo (debug)...");
            List<Placed> mine = null;
            List<Placed> theirs = null;
            try {
                CollectRules();
                commando = SpawnCommando();
                if (commando && commandoSkin) {
                    // The inner coroutine is stepped by hand inside this one, and each value it
                    // yields is passed on. Child 0 is the cloned model, the only child
                    // SpawnCommando gives the root.
                    IEnumerator load = ApplySkin(commandoSkin, commando.transform.GetChild(0).gameObject);
                    while (load.MoveNext()) yield return load.Current;
                }
                ChildLocator commandoLocator = commando ? commando.GetComponentInChildren<ChildLocator>(true) : null;
                if (commando && !commandoLocator) Log.Warning("ItemFitProbe: Commando sem ChildLocator, sem referencia");
                if (commandoLocator) CollectCommandoRenderers(commandoLocator.transform);

                // Both sides index the same ruleList, so a rule number means the same rule on
                // either body. The Commando side may hold fewer items.
                mine = PlaceAll(locator, false);
                theirs = commandoLocator ? PlaceAll(commandoLocator, true) : new List<Placed>();

                sb.AppendLine("# OldSchoolRain itemfit 1");
                WriteRules();
                foreach (AdventurerOsrsModel.Weapon weapon in weapons) {
                    osrs.debugWeapon = weapon;
                    yield return new WaitForSeconds(settleTime);
                    yield return new WaitForEndOfFrame();

                    string subject = "adventurer_" + weapon;
                    // Recomputed for each weapon because the body can move during the waits.
                    Matrix4x4 space = Space(transform);
                    // Each section is guarded separately, so a failing section leaves a partial
                    // record and later sections still run.
                    Guard("corpo " + subject, () => WriteAdventurerBody(subject, osrs, space));
                    Guard("ossos " + subject, () => WriteBones(subject, locator, space));
                    Guard("itens " + subject, () => WriteItems(subject, mine, space));
                }
                // Cleared here before the Commando section; the finally clears it again for runs
                // that exit early.
                osrs.debugWeapon = null;
                if (commandoLocator) {
                    Matrix4x4 space = Space(commandoLocator.transform);
                    Guard("corpo commando", () => WriteCommandoBody(space));
                    Guard("ossos commando", () => WriteBones("commando", commandoLocator, space));
                    Guard("itens commando", () => WriteItems("commando", theirs, space));
                }

                string file = Path.Combine(BepInEx.Paths.BepInExRootPath, fileName);
                File.WriteAllText(file, sb.ToString());
                Log.Info("itens medidos: " + ruleList.Count + " regras, " + mine.Count + " no Aventureiro, " + theirs.Count + " no Commando. Arquivo: " + file);
                // Turned off only after a successful write, so a run that throws leaves the option
                // on.
                if (AdventurerConfig.measureItems != null) AdventurerConfig.measureItems.Value = false;
            } finally {
                // Runs on completion or on an escaping exception. Destroy(this) leads to
                // OnDestroy, which clears running and removes the Commando copy.
                osrs.debugWeapon = null;
                DestroyAll(mine);
                DestroyAll(theirs);
                Destroy(this);
            }
        }

        /// <summary>
        /// The early-abort Destroy(this) also arrives here, with started false, so the running flag
        /// owned by another probe is left alone.
        /// </summary>
        private void OnDestroy() {
            if (started) running = false;
            if (commando) Destroy(commando);
        }

        // Uma parte que falha nao pode levar o probe inteiro embora: o que falhou
        // vira uma linha de aviso e a medicao segue.
        private static void Guard(string what, Action action) {
            try {
                action();
            } catch (Exception e) {
                Log.Warning("ItemFitProbe: erro em " + what + ": " + e);
            }
        }

        private static void DestroyAll(List<Placed> placed) {
            if (placed == null) return;
            foreach (Placed p in placed) if (p.instance) Destroy(p.instance);
        }

        // Espaco do corpo: posicao e rotacao da raiz, sem escala.
        private static Matrix4x4 Space(Transform root) {
            // Inverse of the root's position and rotation at unit scale, so coordinates stay in
            // world units. For example, with an unrotated root at (10,0,0), world (10,2,0) maps to
            // (0,2,0) whatever the root's scale.
            return Matrix4x4.TRS(root.position, root.rotation, Vector3.one).inverse;
        }

        /// <summary>
        /// Builds ruleList from the Adventurer rules, pairing each with the Commando rule of the
        /// same item and parented order.
        /// </summary>
        private void CollectRules() {
            Dictionary<string, ItemDisplayRule> commandoRules = CommandoRules();
            foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in rules.keyAssetRuleGroups) {
                if (!group.keyAsset || group.displayRuleGroup.rules == null) continue;
                int pi = 0;
                for (int i = 0; i < group.displayRuleGroup.rules.Length; i++) {
                    ItemDisplayRule rule = group.displayRuleGroup.rules[i];
                    if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;

                    // The key joins the item name and pi, which counts only ParentedPrefab rules
                    // as CommandoRules does, so the nth parented rule pairs with Commando's nth.
                    bool hasCommandoRule = commandoRules.TryGetValue(group.keyAsset.name + "/" + pi++, out ItemDisplayRule commandoRule);
                    GameObject prefab = null;
                    try {
                        // The addressable prefab is preferred and loaded synchronously. A load
                        // failure is logged, and the direct followerPrefab reference is used
                        // instead.
                        if (rule.followerPrefabAddress != null && rule.followerPrefabAddress.RuntimeKeyIsValid()) {
                            prefab = Addressables.LoadAssetAsync<GameObject>(rule.followerPrefabAddress.RuntimeKey).WaitForCompletion();
                        }
                    } catch (Exception e) {
                        Log.Warning("ItemFitProbe: prefab de " + group.keyAsset.name + " nao carregou: " + e.Message);
                    }
                    if (!prefab) prefab = rule.followerPrefab;

                    // Rules with no prefab are still recorded so that rule numbering is stable;
                    // PlaceAll skips them.
                    ruleList.Add(new RuleInfo { key = group.keyAsset.name, index = i, rule = rule,
                        prefab = prefab, hasCommandoRule = hasCommandoRule, commandoRule = commandoRule });
                }
            }
        }

        /// <summary>
        /// Keys are "itemName/n", where n counts only parented rules. For example, an item with
        /// rules [LimbMask, Parented, Parented] yields item/0 and item/1. A repeated key keeps the
        /// last rule. Missing Commando data gives an empty table, so nothing pairs.
        /// </summary>
        private static Dictionary<string, ItemDisplayRule> CommandoRules() {
            Dictionary<string, ItemDisplayRule> table = new Dictionary<string, ItemDisplayRule>();
            GameObject body = BodyCatalog.FindBodyPrefab("CommandoBody");
            ModelLocator loc = body ? body.GetComponent<ModelLocator>() : null;
            CharacterModel model = (loc && loc.modelTransform) ? loc.modelTransform.GetComponent<CharacterModel>() : null;
            ItemDisplayRuleSet set = model ? model.itemDisplayRuleSet : null;
            if (!set || set.keyAssetRuleGroups == null) {
                Log.Warning("ItemFitProbe: regras do Commando nao encontradas, sem referencia");
                return table;
            }
            foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in set.keyAssetRuleGroups) {
                if (!group.keyAsset || group.displayRuleGroup.rules == null) continue;
                int pi = 0;
                foreach (ItemDisplayRule rule in group.displayRuleGroup.rules) {
                    if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;
                    table[group.keyAsset.name + "/" + pi] = rule;
                    pi++;
                }
            }
            return table;
        }

        private List<Placed> PlaceAll(ChildLocator locator, bool commandoSide) {
            List<Placed> placed = new List<Placed>();
            for (int ri = 0; ri < ruleList.Count; ri++) {
                RuleInfo info = ruleList[ri];
                // The Commando side skips rules with no pair, so the two lists can differ in
                // length.
                if (commandoSide && !info.hasCommandoRule) continue;
                ItemDisplayRule rule = commandoSide ? info.commandoRule : info.rule;

                Transform child = locator.FindChild(rule.childName);
                // A bone name missing from this body or a missing prefab skips the rule without a
                // warning.
                if (!child || !info.prefab) continue;

                // O LimbMatcher precisa do ChildLocator do corpo em que a peca foi posta.
                try {
                    // The prefab is parented to the bone, then its local pose is set from the rule
                    // relative to that bone.
                    GameObject instance = UnityEngine.Object.Instantiate(info.prefab, child);
                    instance.transform.localPosition = rule.localPos;
                    instance.transform.localRotation = Quaternion.Euler(rule.localAngles);
                    instance.transform.localScale = rule.localScale;
                    LimbMatcher matcher = instance.GetComponent<LimbMatcher>();
                    if (matcher) matcher.SetChildLocator(locator);
                    placed.Add(new Placed { rule = ri, instance = instance, flags = Flags(instance) });
                } catch (Exception e) {
                    Log.Warning("ItemFitProbe: " + info.key + " nao foi colocado: " + e.Message);
                }
            }
            return placed;
        }

        /// <summary>
        /// Notes which of four component kinds appear anywhere in the instance, inactive ones
        /// included. It returns "-" when there are none, so the field is never empty in the
        /// space-separated line.
        /// </summary>
        private static string Flags(GameObject instance) {
            List<string> flags = new List<string>();
            if (instance.GetComponentInChildren<ItemFollower>(true)) flags.Add("follower");
            if (instance.GetComponentInChildren<LimbMatcher>(true)) flags.Add("limb");
            if (instance.GetComponentInChildren<Animator>(true)) flags.Add("anim");
            if (instance.GetComponentInChildren<ParticleSystem>(true)) flags.Add("particles");
            return flags.Count > 0 ? string.Join(",", flags.ToArray()) : "-";
        }

        // O Commando de referencia e uma copia do modelo do prefab, longe do corpo,
        // sem os componentes do jogo alem do ChildLocator e do CharacterModel.
        private GameObject SpawnCommando() {
            GameObject body = BodyCatalog.FindBodyPrefab("CommandoBody");
            ModelLocator loc = body ? body.GetComponent<ModelLocator>() : null;
            Transform model = loc ? loc.modelTransform : null;
            if (!model) {
                Log.Warning("ItemFitProbe: modelo do Commando nao encontrado, sem referencia");
                return null;
            }
            GameObject root = new GameObject("ItemFitCommando");
            // The root stays inactive while cloning and stripping, so the clone's components do
            // not wake before they are removed. Activation comes at the end.
            root.SetActive(false);
            root.transform.position = transform.position + commandoOffset;
            root.transform.rotation = transform.rotation;

            GameObject clone = UnityEngine.Object.Instantiate(model.gameObject, root.transform, false);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            clone.SetActive(true);

            ModelSkinController skins = clone.GetComponent<ModelSkinController>();
            // The skin is read before the loop below, because ModelSkinController is a
            // MonoBehaviour and is destroyed there.
            commandoSkin = skins && skins.skins != null && skins.skins.Length > 0 ? skins.skins[0] : null;
            if (!commandoSkin) Log.Warning("ItemFitProbe: Commando sem skin");

            MonoBehaviour[] all = clone.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = all.Length - 1; i >= 0; i--) {
                MonoBehaviour c = all[i];
                // Every MonoBehaviour except ChildLocator and CharacterModel is removed at once,
                // on the clone and all its children.
                if (c && !(c is ChildLocator) && !(c is CharacterModel)) UnityEngine.Object.DestroyImmediate(c);
            }
            // Disabled so nothing moves the copy's bones while it is measured.
            foreach (Animator animator in clone.GetComponentsInChildren<Animator>(true)) animator.enabled = false;
            foreach (CharacterModel cm in clone.GetComponentsInChildren<CharacterModel>(true)) cm.body = null;
            root.SetActive(true);
            return root;
        }

        // Aplica o skin aos poucos, com prazo; uma falha so vira aviso.
        private IEnumerator ApplySkin(SkinDef skin, GameObject model) {
            IEnumerator apply;
            try {
                apply = skin.ApplyAsync(model, new List<AssetReferenceT<Material>>(),
                    new List<AssetReferenceT<Mesh>>(), RoR2.ContentManagement.AsyncReferenceHandleUnloadType.OnSceneUnload);
            } catch (Exception e) {
                Log.Warning("ItemFitProbe: skin do Commando nao aplicou: " + e.Message);
                yield break;
            }
            // Unscaled time, so a changed time scale does not stretch the deadline.
            float deadline = Time.unscaledTime + skinTimeout;
            while (true) {
                bool more;
                // Only the step sits in the try, because C# forbids yield return inside a try that
                // has a catch.
                try { more = apply.MoveNext(); } catch (Exception e) {
                    Log.Warning("ItemFitProbe: skin do Commando nao aplicou: " + e.Message);
                    yield break;
                }
                if (!more) break;
                if (Time.unscaledTime > deadline) {
                    Log.Warning("ItemFitProbe: skin do Commando demorou demais");
                    yield break;
                }
                yield return apply.Current;
            }
        }

        /// <summary>
        /// Logs each renderer's mesh name, readability, vertex count and position format, which
        /// explains later bake or GPU read failures.
        /// </summary>
        private void CollectCommandoRenderers(Transform root) {
            commandoRenderers.Clear();
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>()) {
                commandoRenderers.Add(renderer);
                Mesh mesh = renderer is SkinnedMeshRenderer skinned ? skinned.sharedMesh :
                    (renderer.GetComponent<MeshFilter>() ? renderer.GetComponent<MeshFilter>().sharedMesh : null);
                string info = mesh ? mesh.name + ", legivel " + mesh.isReadable + ", " + mesh.vertexCount + " vertices" : "sem malha";
                if (mesh && mesh.HasVertexAttribute(UnityEngine.Rendering.VertexAttribute.Position))
                    info += ", posicao " + mesh.GetVertexAttributeFormat(UnityEngine.Rendering.VertexAttribute.Position) + " x" + mesh.GetVertexAttributeDimension(UnityEngine.Rendering.VertexAttribute.Position);
                Log.Info("ItemFitProbe: Commando " + renderer.GetType().Name + " " + renderer.name + ": " + info);
            }
        }

        /// <summary>
        /// One line per rule: number, item, original index, bone, position, angles, scale and
        /// prefab. Then, when paired, the Commando position and scale follow; Commando angles are
        /// not written.
        /// </summary>
        private void WriteRules() {
            for (int ri = 0; ri < ruleList.Count; ri++) {
                RuleInfo info = ruleList[ri];
                sb.Append("RULE ").Append(ri).Append(' ').Append(Name(info.key)).Append(' ').Append(info.index)
                  .Append(' ').Append(Name(info.rule.childName));
                V(info.rule.localPos); V(info.rule.localAngles); V(info.rule.localScale);
                sb.Append(' ').Append(Name(info.prefab ? info.prefab.name : null));
                if (info.hasCommandoRule) { V(info.commandoRule.localPos); V(info.commandoRule.localScale); }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Each bone is written as a 3x4 matrix from the bone's local space to body space. Null
        /// transforms are skipped.
        /// </summary>
        private void WriteBones(string subject, ChildLocator locator, Matrix4x4 space) {
            if (locator.transformPairs == null) return;
            foreach (ChildLocator.NameTransformPair pair in locator.transformPairs) {
                if (!pair.transform) continue;
                sb.Append("BONE ").Append(subject).Append(' ').Append(Name(pair.name));
                M(space * pair.transform.localToWorldMatrix);
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Every three consecutive vertices are treated as one triangle; the index list is not
        /// read. For example, 9000 vertices give 3000 T lines. The face part number comes from
        /// OsrsMesh.FacePart for face i.
        /// </summary>
        private void WriteAdventurerBody(string subject, AdventurerOsrsModel osrs, Matrix4x4 space) {
            MeshFilter filter = osrs.GetComponent<MeshFilter>();
            Mesh mesh = filter ? filter.sharedMesh : null;
            if (!mesh || osrs.OsrsMesh == null) return;

            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Matrix4x4 toTarget = space * osrs.transform.localToWorldMatrix;
            int count = vertices.Length / 3;
            sb.Append("BODY ").Append(subject).Append(" osrs osrs ").Append(count).AppendLine();
            for (int i = 0; i < count; i++) {
                int vi = i * 3;
                // The three vertex normals are summed and normalized. The normal is zero when the
                // normal count differs from the vertex count.
                Vector3 normal = normals.Length == vertices.Length
                    ? toTarget.MultiplyVector(normals[vi] + normals[vi + 1] + normals[vi + 2]).normalized
                    : Vector3.zero;
                Triangle(osrs.OsrsMesh.FacePart(i), toTarget.MultiplyPoint3x4(vertices[vi]),
                    toTarget.MultiplyPoint3x4(vertices[vi + 1]), toTarget.MultiplyPoint3x4(vertices[vi + 2]), normal);
            }
        }

        // Sem bake, a malha do Commando cai no bind pose; sem normais, a do triangulo.
        private void WriteCommandoBody(Matrix4x4 space) {
            foreach (Renderer renderer in commandoRenderers) {
                if (!renderer) continue;
                MeshData data = RendererMesh(renderer, true, out Matrix4x4 toWorld);
                // A renderer that cannot be read still gets a BODY line with method none and count
                // 0.
                if (data == null || data.triangles == null) {
                    Log.Warning("ItemFitProbe: malha do Commando " + renderer.name + " nao leu (" + (data == null ? "sem vertices" : "sem triangulos") + ")");
                    sb.Append("BODY commando ").Append(Name(renderer.name)).Append(" none 0").AppendLine();
                    continue;
                }
                Matrix4x4 toTarget = space * toWorld;
                int count = data.triangles.Length / 3;
                bool hasNormals = data.normals != null && data.normals.Length == data.vertices.Length;
                sb.Append("BODY commando ").Append(Name(renderer.name)).Append(' ').Append(data.method).Append(' ').Append(count).AppendLine();
                for (int i = 0; i < count; i++) {
                    int ta = data.triangles[i * 3], tb = data.triangles[i * 3 + 1], tc = data.triangles[i * 3 + 2];
                    Vector3 a = toTarget.MultiplyPoint3x4(data.vertices[ta]), b = toTarget.MultiplyPoint3x4(data.vertices[tb]), c = toTarget.MultiplyPoint3x4(data.vertices[tc]);
                    Vector3 normal = hasNormals
                        ? toTarget.MultiplyVector(data.normals[ta] + data.normals[tb] + data.normals[tc]).normalized
                        : Vector3.Cross(b - a, c - a).normalized;
                    Triangle(0, a, b, c, normal);
                }
            }
        }

        /// <summary>
        /// Writes "T part" plus four vectors: three corners and the normal, thirteen numbers in
        /// all. Commando triangles always use part 0.
        /// </summary>
        private void Triangle(int part, Vector3 a, Vector3 b, Vector3 c, Vector3 normal) {
            sb.Append("T ").Append(part);
            V(a); V(b); V(c); V(normal);
            sb.AppendLine();
        }

        /// <summary>
        /// Gathers points from every mesh and skinned renderer of each item into body space. The
        /// distinct read methods used are listed in the ITEM line's source field.
        /// </summary>
        private void WriteItems(string subject, List<Placed> placed, Matrix4x4 space) {
            List<Vector3> points = new List<Vector3>();
            List<string> sources = new List<string>();
            foreach (Placed p in placed) {
                if (!p.instance) continue;
                points.Clear();
                sources.Clear();
                foreach (Renderer renderer in p.instance.GetComponentsInChildren<Renderer>()) {
                    if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;
                    // Sem malha que se leia, fica a caixa dos bounds do renderer.
                    MeshData data = RendererMesh(renderer, false, out Matrix4x4 toWorld);
                    data = data ?? BoundsBox(renderer, out toWorld);
                    if (data == null) continue;
                    if (!sources.Contains(data.method)) sources.Add(data.method);
                    Matrix4x4 toTarget = space * toWorld;
                    foreach (Vector3 v in data.vertices) points.Add(toTarget.MultiplyPoint3x4(v));
                }

                sb.Append("ITEM ").Append(subject).Append(' ').Append(p.rule).Append(' ')
                  .Append(sources.Count > 0 ? string.Join(",", sources.ToArray()) : "none").Append(' ').Append(p.flags);
                M(space * p.instance.transform.localToWorldMatrix);
                // Sampling keeps evenly spaced indices. For example, 1000 points and 400 drawn
                // give indices 0, 2, 5, 7 and so on. The long product keeps i * total from
                // overflowing int. With 400 points or fewer, every point is written in order.
                int total = points.Count, drawn = Mathf.Min(total, maxPoints);
                sb.Append(' ').Append(drawn).AppendLine();
                // A count of 0 means no P line follows.
                if (drawn == 0) continue;
                sb.Append('P');
                for (int i = 0; i < drawn; i++) V(points[(int)((long)i * total / drawn)]);
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Null or empty becomes "-", and spaces become underscores, so every field stays one
        /// whitespace-free token.
        /// </summary>
        private static string Name(string s) { return string.IsNullOrEmpty(s) ? "-" : s.Replace(' ', '_'); }
        /// <summary>
        /// Invariant culture, with at most four decimals and a leading space: 1.23456 gives "
        /// 1.2346" and 0.5 gives " 0.5".
        /// </summary>
        private void F(float value) { sb.Append(' ').Append(value.ToString("0.####", CultureInfo.InvariantCulture)); }
        private void V(Vector3 v) { F(v.x); F(v.y); F(v.z); }
        /// <summary>
        /// Writes only the top three rows, row by row, twelve numbers. The bottom row is 0,0,0,1
        /// for these position, rotation and scale products.
        /// </summary>
        private void M(Matrix4x4 m) { for (int r = 0; r < 3; r++) for (int c = 0; c < 4; c++) F(m[r, c]); }

        // Vertices do renderer: skinned pelo Bake, ou pelo bind pose se falhar;
        // estatico pelo MeshFilter.
        private static MeshData RendererMesh(Renderer renderer, bool needTriangles, out Matrix4x4 toWorld) {
            toWorld = renderer.transform.localToWorldMatrix;
            if (renderer is SkinnedMeshRenderer skinned) {
                MeshData baked = Bake(skinned, out toWorld);
                if (baked != null) return baked;
                toWorld = renderer.transform.localToWorldMatrix;
                MeshData bind = ReadMesh(skinned.sharedMesh, needTriangles);
                if (bind != null) bind.method = "bind";
                return bind;
            }
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            return filter ? ReadMesh(filter.sharedMesh, needTriangles) : null;
        }

        // A malha assada pode estar com ou sem a escala do renderer: fica o espaco
        // cujos bounds batem com os bounds do proprio renderer.
        private static MeshData Bake(SkinnedMeshRenderer skinned, out Matrix4x4 toWorld) {
            Transform t = skinned.transform;
            toWorld = t.localToWorldMatrix;
            // A fresh Mesh receives the bake and is destroyed in the finally after its arrays have
            // been copied into data.
            if (!skinned.sharedMesh) return null;
            Mesh baked = new Mesh();
            try {
                skinned.BakeMesh(baked, true);
                if (baked.vertexCount == 0) { Log.Warning("ItemFitProbe: BakeMesh de " + skinned.name + " sem vertices"); return null; }
                MeshData data = new MeshData { vertices = baked.vertices, normals = baked.normals, triangles = baked.triangles, method = "bake" };
                Matrix4x4 unscaledToWorld = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
                // Both candidate spaces are scored against the renderer's world bounds; the
                // unscaled space wins only when it fits better, and it is marked bake1.
                if (BoundsError(data.vertices, unscaledToWorld, skinned.bounds) < BoundsError(data.vertices, toWorld, skinned.bounds)) {
                    toWorld = unscaledToWorld;
                    data.method = "bake1";
                }
                return data;
            } catch (Exception e) {
                Log.Warning("ItemFitProbe: BakeMesh de " + skinned.name + " falhou: " + e.Message);
                return null;
            } finally {
                Destroy(baked);
            }
        }

        /// <summary>
        /// Builds the axis-aligned box of the transformed vertices and sums the distance between
        /// centers and the difference in sizes; zero means a perfect match. At least one vertex is
        /// needed, and Bake ensures that.
        /// </summary>
        private static float BoundsError(Vector3[] vertices, Matrix4x4 m, Bounds target) {
            Bounds b = new Bounds(m.MultiplyPoint3x4(vertices[0]), Vector3.zero);
            for (int i = 1; i < vertices.Length; i++) b.Encapsulate(m.MultiplyPoint3x4(vertices[i]));
            return (b.center - target.center).magnitude + (b.size - target.size).magnitude;
        }

        /// <summary>
        /// A readable mesh uses its CPU arrays. Otherwise positions, normals and, when asked,
        /// indices are read from the GPU, and the result is null if positions fail. Items skip
        /// triangles.
        /// </summary>
        private static MeshData ReadMesh(Mesh mesh, bool needTriangles) {
            if (!mesh) return null;
            if (mesh.isReadable) {
                return new MeshData { vertices = mesh.vertices, normals = mesh.normals,
                    triangles = needTriangles ? mesh.triangles : null, method = "mesh" };
            }
            Vector3[] vertices = ReadGpu(mesh, UnityEngine.Rendering.VertexAttribute.Position);
            if (vertices == null) return null;
            return new MeshData { vertices = vertices,
                normals = ReadGpu(mesh, UnityEngine.Rendering.VertexAttribute.Normal),
                triangles = needTriangles ? ReadGpuTriangles(mesh) : null, method = "gpu" };
        }

        // Malha ilegivel: le o atributo direto do buffer de vertices na GPU.
        private static Vector3[] ReadGpu(Mesh mesh, UnityEngine.Rendering.VertexAttribute attribute) {
            try {
                if (!mesh.HasVertexAttribute(attribute)) return null;
                // Only Float32 attributes with at least three components are decoded.
                if (mesh.GetVertexAttributeFormat(attribute) != UnityEngine.Rendering.VertexAttributeFormat.Float32 || mesh.GetVertexAttributeDimension(attribute) < 3) {
                    Log.Warning("ItemFitProbe: " + attribute + " de " + mesh.name + " em " + mesh.GetVertexAttributeFormat(attribute) + " x" + mesh.GetVertexAttributeDimension(attribute) + ", nao leu na GPU");
                    return null;
                }
                int stream = mesh.GetVertexAttributeStream(attribute);
                int stride = mesh.GetVertexBufferStride(stream);
                int offset = mesh.GetVertexAttributeOffset(attribute);
                if (stride % 4 != 0 || offset % 4 != 0) {
                    Log.Warning("ItemFitProbe: " + attribute + " de " + mesh.name + " fora do alinhamento, nao leu na GPU");
                    return null;
                }
                int count = mesh.vertexCount;
                // The whole stream is read as floats. For example, a stride of 32 bytes and an
                // offset of 12 give floatStride 8 and floatOffset 3, so vertex i's x is
                // floats[8i+3].
                float[] floats = new float[count * stride / 4];
                using (GraphicsBuffer buffer = mesh.GetVertexBuffer(stream)) {
                    if (buffer == null) { Log.Warning("ItemFitProbe: " + mesh.name + " sem buffer de vertices na GPU"); return null; }
                    buffer.GetData(floats);
                }
                int floatStride = stride / 4, floatOffset = offset / 4;
                Vector3[] vertices = new Vector3[count];
                for (int i = 0; i < count; i++)
                    vertices[i] = new Vector3(floats[i * floatStride + floatOffset], floats[i * floatStride + floatOffset + 1], floats[i * floatStride + floatOffset + 2]);
                return vertices;
            } catch (Exception e) {
                Log.Warning("ItemFitProbe: " + attribute + " de " + mesh.name + " nao leu na GPU: " + e.Message);
                return null;
            }
        }

        private static int[] ReadGpuTriangles(Mesh mesh) {
            try {
                int[] indices;
                using (GraphicsBuffer buffer = mesh.GetIndexBuffer()) {
                    if (buffer == null) { Log.Warning("ItemFitProbe: " + mesh.name + " sem buffer de indices na GPU"); return null; }
                    indices = new int[buffer.count];
                    // 16-bit indices are read as ushort and widened to int.
                    if (mesh.indexFormat == UnityEngine.Rendering.IndexFormat.UInt16) {
                        ushort[] shorts = new ushort[buffer.count];
                        buffer.GetData(shorts);
                        for (int i = 0; i < shorts.Length; i++) indices[i] = shorts[i];
                    } else buffer.GetData(indices);
                }
                List<int> triangles = new List<int>();
                // Triangle submeshes are concatenated, each index shifted by its baseVertex; other
                // topologies are skipped. The bound check stops at the end of the buffer.
                for (int s = 0; s < mesh.subMeshCount; s++) {
                    UnityEngine.Rendering.SubMeshDescriptor desc = mesh.GetSubMesh(s);
                    if (desc.topology != MeshTopology.Triangles) continue;
                    for (int i = desc.indexStart; i < desc.indexStart + desc.indexCount && i < indices.Length; i++)
                        triangles.Add(indices[i] + desc.baseVertex);
                }
                return triangles.ToArray();
            } catch (Exception e) {
                Log.Warning("ItemFitProbe: triangulos de " + mesh.name + " nao leram na GPU: " + e.Message);
                return null;
            }
        }

        private static MeshData BoundsBox(Renderer renderer, out Matrix4x4 toWorld) {
            toWorld = renderer.transform.localToWorldMatrix;
            Bounds bounds;
            // A skinned renderer's localBounds are placed in rootBone space when it has a root
            // bone.
            if (renderer is SkinnedMeshRenderer skinned) {
                bounds = skinned.localBounds;
                if (skinned.rootBone) toWorld = skinned.rootBone.localToWorldMatrix;
            } else {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (!filter || !filter.sharedMesh) return null;
                bounds = filter.sharedMesh.bounds;
            }
            List<Vector3> points = new List<Vector3>();
            // Samples a 5x5 grid on each of the six box faces, 150 points with repeats on the
            // edges. For example, axis 0, sign -1, u 0 and v 4 give corner (-1,-1,1), scaled by
            // extents around the center.
            for (int axis = 0; axis < 3; axis++)
                for (int sign = -1; sign <= 1; sign += 2)
                    for (int u = 0; u <= 4; u++)
                        for (int v = 0; v <= 4; v++) {
                            Vector3 corner = Vector3.zero;
                            corner[axis] = sign;
                            corner[(axis + 1) % 3] = u * 2f / 4 - 1;
                            corner[(axis + 2) % 3] = v * 2f / 4 - 1;
                            points.Add(bounds.center + Vector3.Scale(bounds.extents, corner));
                        }
            return new MeshData { vertices = points.ToArray(), method = "box" };
        }
    }
}
