/*
 * Draws OSRS spotanim graphics as flat-shaded, vertex-coloured triangles under a model. The
 * spotanim file is read once into a static dictionary, and a shared material and a per-name colour
 * cache are built lazily. The static helpers create a child object carrying this component.
 * PlayOnModel also schedules its destruction. Each LateUpdate advances the age, asks the spotanim
 * for two frames and a blend, and rewrites vertex positions and per-face alpha when they change.
 * It then rebuilds the triangle list back to front toward the current camera, so the transparent
 * faces blend in order.
 */
using OldSchoolRain.Modules.Osrs;
using RoR2;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //Plays an OSRS spotanim (a short one-shot or looping graphic, like ancient_teleport) as flat
    //shaded triangles, sampling and interpolating between its frames.
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AdventurerSpotanim : MonoBehaviour
    {
        /// <summary>
        /// Null until a successful read; stays null after a failed or missing file.
        /// </summary>
        private static Dictionary<string, OsrsSpotanim> data;
        /// <summary>
        /// Makes LoadData try the file only once. A failure is not retried, and later calls return
        /// false at once.
        /// </summary>
        private static bool loadTried;

        public string spotanimName;
        public bool loop;
        public bool startAgeFromEffectData;

        private static Material material;
        /// <summary>
        /// Shared by all instances and keyed by spotanim name. Each instance clones its entry,
        /// because it rewrites the alpha channel.
        /// </summary>
        private static Dictionary<string, Color32[]> colorsByName = new Dictionary<string, Color32[]>();

        /// <summary>
        /// When set, LateUpdate resets the world rotation every frame, so the graphic ignores the
        /// parent's rotation.
        /// </summary>
        public bool upright = true;
        /// <summary>
        /// Scales how fast the age advances; 2 plays the animation in half the time.
        /// </summary>
        public float speed = 1f;

        //Loads the extracted spotanim geometry and animation packets (tools/osrs-export/export-spotanims.mjs)
        public static bool LoadData()
        {
            if (loadTried)
                return data != null;
            loadTried = true;

            string path = Path.Combine(Path.GetDirectoryName(OldSchoolRainPlugin.instance.Info.Location), "OsrsData",
                "spotanims.osrs");
            if (!File.Exists(path))
            {
                Log.Warning("spotanims do OSRS nao encontrados (" + path + "). Rode tools/osrs-export/export-spotanims.mjs");
                return false;
            }
            try
            {
                data = OsrsSpotanimData.Read(path);
                Log.Info("spotanims do OSRS carregados: " + string.Join(", ", data.Keys));
            }
            catch (System.Exception e)
            {
                Log.Error("erro lendo " + path + ": " + e);
                data = null;
            }
            return data != null;
        }

        public static OsrsSpotanim Get(string name)
        {
            // Returns null for a null name, an unknown name, or when the data could not be loaded.
            return LoadData() && name != null && data.TryGetValue(name, out OsrsSpotanim s) ? s : null;
        }

        /// <summary>
        /// The name is not checked here. For an unknown name Setup keeps failing and nothing is
        /// drawn.
        /// </summary>
        public static GameObject AddTo(GameObject root, string spotanimName, bool loop, bool upright = true)
        {
            GameObject go = new GameObject("OsrsSpotanim");
            go.transform.SetParent(root.transform, false);
            //OSRS model units to world units
            go.transform.localScale = Vector3.one * 0.0099f;
            go.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;

            AdventurerSpotanim component = go.AddComponent<AdventurerSpotanim>();
            component.spotanimName = spotanimName;
            component.loop = loop;
            component.upright = upright;
            return go;
        }

        public static GameObject PlayOnModel(Transform modelTransform, string spotanimName, float heightOsrs, float speed = 1f)
        {
            OsrsSpotanim spot = Get(spotanimName);
            AdventurerOsrsModel parent = modelTransform ?
                modelTransform.GetComponentInChildren<AdventurerOsrsModel>() : null;
            if (spot == null || !parent)
                return null;

            // The graphic is parented to the AdventurerOsrsModel's object. PlayOnWeaponTip relies
            // on this to find that component through transform.parent.
            GameObject go = AddTo(parent.gameObject, spotanimName, false, false);
            go.transform.localScale = Vector3.one; //geometry is already in OSRS units
            go.transform.localPosition = new Vector3(0f, heightOsrs, 0f);
            go.layer = parent.gameObject.layer;
            // The clamp keeps the destroy delay below finite. For example, 1.2 seconds at speed 2
            // is destroyed after 0.6 + 0.1 = 0.7 s.
            speed = Mathf.Max(speed, 0.01f);
            go.GetComponent<AdventurerSpotanim>().speed = speed;
            Object.Destroy(go, spot.seconds / speed + 0.1f);
            return go;
        }

        public static GameObject PlayOnWeaponTip(Transform modelTransform, string spotanimName, Vector3 anchor, float speed = 1f)
        {
            GameObject go = PlayOnModel(modelTransform, spotanimName, 0f, speed);
            if (go)
                go.transform.parent.GetComponent<AdventurerOsrsModel>().FollowWeaponTip(go.transform, -anchor);
            return go;
        }

        public static GameObject PlayCast(Transform modelTransform, string spotanimName, float height, Vector3? tipAnchor, float speed = 1f)
        {
            return tipAnchor != null ?
                PlayOnWeaponTip(modelTransform, spotanimName, tipAnchor.Value, speed) :
                PlayOnModel(modelTransform, spotanimName, height, speed);
        }

        private static Material GetMaterial()
        {
            if (material)
                return material;

            // Reuses the default canvas material for unlit vertex-coloured drawing with alpha.
            // ZTest LessEqual lets scene geometry in front hide the graphic. Queue 3000 places it
            // with transparent objects.
            material = new Material(Canvas.GetDefaultCanvasMaterial());
            material.name = "matOsrsSpotanim";
            material.SetInt("unity_GUIZTestMode", (int)CompareFunction.LessEqual);
            material.SetVector("_TextureSampleAdd", Vector4.zero);
            material.renderQueue = 3000;
            return material;
        }

        //Cached per spotanim; converted once for the render ColorSpace
        private static Color32[] GetColors(OsrsSpotanim spot)
        {
            if (colorsByName.TryGetValue(spot.name, out Color32[] cached))
                return cached;

            // The colours are converted into the colour space active at the first request for this
            // name and are cached in that form.
            bool linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
            cached = new Color32[spot.colors.Length];
            for (int i = 0; i < cached.Length; i++)
                cached[i] = linear ? (Color32)((Color)spot.colors[i]).linear : spot.colors[i];
            colorsByName[spot.name] = cached;
            return cached;
        }

        private OsrsSpotanim spot;
        private MeshRenderer meshRenderer;
        private Mesh mesh;
        private Vector3[] vertices;
        private Vector3[] posed;
        private byte[] opacity;
        private Color32[] colors;
        private int[] triangles;
        private float[] depths;
        private int[] order;

        private float age;
        private EffectComponent startAgeEffect;
        private EffectData startAgeData;

        private int shownA, shownB;
        private float shownT;

        private bool Setup()
        {
            if (spot != null)
                return true;
            spot = Get(spotanimName);
            if (spot == null)
                return false;

            meshRenderer = GetComponent<MeshRenderer>();
            // Every face owns three consecutive vertices (indices 3f to 3f+2). This lets
            // per-vertex colours give each face one flat colour.
            int indexCount = spot.FaceCount * 3;
            vertices = new Vector3[indexCount];
            // Sized from frame 0. ApplyFrame reads this many vertices from every frame, so all
            // frames need at least this count.
            posed = new Vector3[spot.frames[0].vertices.Length];
            opacity = new byte[spot.FaceCount];
            colors = (Color32[])GetColors(spot).Clone(); //alpha rewritten every frame
            triangles = new int[indexCount];
            depths = new float[spot.FaceCount];
            order = new int[spot.FaceCount];

            mesh = new Mesh();
            mesh.name = "OsrsSpotanim " + spot.name;
            // Vertices, colours and triangles are rewritten every frame.
            mesh.MarkDynamic();
            mesh.vertices = vertices;
            mesh.colors32 = colors;
            mesh.SetTriangles(triangles, 0, false);
            // The bounds are fixed from the spotanim data instead of computed from the animated
            // vertices.
            mesh.bounds = spot.bounds;

            GetComponent<MeshFilter>().sharedMesh = mesh;
            meshRenderer.sharedMaterial = GetMaterial();
            return true;
        }

        private void OnEnable()
        {
            age = 0f;
            // Setting shownA to -1 matches no sampled frame, so the next LateUpdate always applies
            // a frame.
            shownA = -1;
            if (Setup())
                meshRenderer.enabled = true;
        }

        private void LateUpdate()
        {
            if (!Setup())
                return;

            //The effect's genericFloat gives how far into the animation it starts
            if (startAgeFromEffectData)
            {
                if (!startAgeEffect)
                    startAgeEffect = GetComponentInParent<EffectComponent>();
                // The check compares references. Age is reset only when a new EffectData object
                // arrives, not on every frame.
                if (startAgeEffect && startAgeEffect.effectData != null && startAgeEffect.effectData != startAgeData)
                {
                    startAgeData = startAgeEffect.effectData;
                    age = Mathf.Max(startAgeData.genericFloat, 0f);
                    shownA = -1;
                }
            }

            age += Time.deltaTime * speed;
            // A finished one-shot only hides its renderer. The renderer is shown again by the next
            // OnEnable.
            if (!loop && age >= spot.seconds)
            {
                meshRenderer.enabled = false;
                return;
            }

            if (upright)
                transform.rotation = Quaternion.identity;

            // ApplyFrame runs only when the frame pair or blend changes, which avoids uploading
            // identical vertex and colour data.
            spot.Sample(age, loop, out int a, out int b, out float t);
            if (a != shownA || b != shownB || t != shownT)
                ApplyFrame(a, b, t);

            Camera cam = FindCamera();
            if (cam)
                SortFaces(transform.InverseTransformPoint(cam.transform.position));
        }

        private void ApplyFrame(int a, int b, float t)
        {
            OsrsSpotanimFrame frameA = spot.frames[a], frameB = spot.frames[b];
            for (int i = 0; i < posed.Length; i++)
                posed[i] = Vector3.LerpUnclamped(frameA.vertices[i], frameB.vertices[i], t);

            for (int f = 0; f < spot.FaceCount; f++)
            {
                int j = f * 3;
                vertices[j] = posed[spot.faceA[f]];
                vertices[j + 1] = posed[spot.faceB[f]];
                vertices[j + 2] = posed[spot.faceC[f]];
                //Transparent faces get no triangle at all (SortFaces) rather than a zero-alpha one
                byte alpha = (byte)Mathf.RoundToInt(Mathf.Lerp(frameA.opacity[f], frameB.opacity[f], t));
                opacity[f] = alpha;
                colors[j].a = alpha;
                colors[j + 1].a = alpha;
                colors[j + 2].a = alpha;
            }

            mesh.vertices = vertices;
            mesh.colors32 = colors;
            shownA = a;
            shownB = b;
            shownT = t;
        }

        //Rebuilds the triangle list back to front from the camera, leaving out fully transparent
        //faces and faces turned away from the camera.
        private void SortFaces(Vector3 cameraLocal)
        {
            int count = 0;
            for (int f = 0; f < spot.FaceCount; f++)
            {
                if (opacity[f] == 0)
                    continue;

                int j = f * 3;
                Vector3 v0 = vertices[j];
                Vector3 v1 = vertices[j + 1];
                Vector3 v2 = vertices[j + 2];
                // The vector runs from the face's centroid to the camera. A face whose winding
                // normal (v1−v0)×(v2−v0) does not point toward the camera is dropped.
                Vector3 toCamera = cameraLocal - (v0 + v1 + v2) * (1f / 3f);
                if (Vector3.Dot(Vector3.Cross(v1 - v0, v2 - v0), toCamera) <= 0f)
                    continue;

                // Negative squared distance makes an ascending sort put the farthest faces first.
                // For example, distances 5 and 3 give −25 and −9, so the face at 5 is drawn first.
                depths[count] = -toCamera.sqrMagnitude;
                order[count] = f;
                count++;
            }

            // Only the first count entries are sorted, with order carried along by depth.
            System.Array.Sort(depths, order, 0, count);
            for (int i = 0; i < count; i++)
            {
                int first = order[i] * 3;
                triangles[i * 3] = first;
                triangles[i * 3 + 1] = first + 1;
                triangles[i * 3 + 2] = first + 2;
            }
            // Unused index slots become 0,0,0, a zero-area triangle that draws nothing.
            System.Array.Clear(triangles, count * 3, triangles.Length - count * 3);

            // Bounds calculation is skipped here, so the fixed bounds are set again right after.
            mesh.SetTriangles(triangles, 0, false);
            mesh.bounds = spot.bounds;
        }

        private static Camera FindCamera()
        {
            // Prefers the scene camera of the first live camera rig, then falls back to
            // Camera.main.
            foreach (CameraRigController c in CameraRigController.readOnlyInstancesList)
                if (c && c.sceneCam)
                    return c.sceneCam;
            return Camera.main;
        }

        private void OnDestroy()
        {
            // Each instance creates its own mesh, which is freed here. The material is static and
            // shared, so it is kept.
            if (mesh)
                Destroy(mesh);
        }
    }
}
