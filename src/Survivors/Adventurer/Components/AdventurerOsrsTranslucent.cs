/*
 * Draws the translucent part of an OsrsMesh and lights it from the scene. SetMesh must be called
 * before UpdateLight: until an OsrsMesh is stored, UpdateLight keeps the renderer off. Each
 * UpdateLight call samples ambient light at a point above the model and finds a sun. It checks
 * whether world geometry blocks that sun, eases the sun's share toward lit or hidden, and hands
 * the result to the OsrsMesh. OnWillRenderObject re-sorts the mesh for each camera just before it
 * draws. The material, the cached sun and its search timer are static, so every instance shares
 * them.
 */
using System;
using OldSchoolRain;
using OldSchoolRain.Modules.Osrs;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // Draws the translucent parts of the model in a mesh of their own, sorted back to front
    // for the camera that renders it, and lit from the ambient probe and the strongest sun.
    // The renderer is switched off when there is nothing to draw.
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AdventurerOsrsTranslucent : MonoBehaviour
    {
        public const string childName = "OsrsTranslucent";

        /// <summary>
        /// The occlusion ray reaches this far from the sample point; geometry farther away never
        /// hides the sun.
        /// </summary>
        private const float sunRayLength = 500f;

        // The sun's share fades between lit and hidden in this long.
        private const float sunFadeTime = 0.2f;

        /// <summary>
        /// A fallback sun found by scanning is reused for at most this many seconds of unscaled
        /// time before the scene is scanned again.
        /// </summary>
        private const float sunSearchInterval = 2f;

        /// <summary>
        /// Built once for all instances from the first palette passed in; palettes passed later are
        /// ignored.
        /// </summary>
        private static Material material;

        /// <summary>
        /// Ranges from 0 (sun hidden) to 1 (sun lit). It starts at 1, so the first frame counts as
        /// fully sunlit.
        /// </summary>
        private float sunVisible = 1f;

        private static Light sun;
        private static float sunSearchAt;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private OsrsMesh osrsMesh;

        /// <summary>
        /// A local-space offset, so the transform's scale and rotation apply to it; ambient light
        /// and the sun ray are both taken from this point.
        /// </summary>
        private static readonly Vector3 lightCenter = new Vector3(0f, 100f, 0f);

        private static Material GetMaterial(Texture palette)
        {
            // Unity's bool check also fails on a destroyed material, so a destroyed material is
            // rebuilt.
            if (material) return material;
            material = new Material(Canvas.GetDefaultCanvasMaterial());
            material.name = "matOsrsAdventurerTranslucent";
            material.mainTexture = palette;
            // The default UI shader reads its depth test from this property; LessEqual lets scene
            // geometry in front hide the mesh.
            material.SetInt("unity_GUIZTestMode", (int)CompareFunction.LessEqual);
            // The default UI shader adds this value to each texture sample; zero leaves the
            // palette colors unchanged.
            material.SetVector("_TextureSampleAdd", Vector4.zero);
            // In the transparent queue, sorted back to front every frame.
            material.renderQueue = 3000;
            material.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return material;
        }

        public void SetMesh(OsrsMesh mesh)
        {
            osrsMesh = mesh;
            if (!meshFilter)
            {
                meshFilter = GetComponent<MeshFilter>();
            }
            // The mesh is shared rather than copied, so any change OsrsMesh makes to it shows up
            // here directly.
            meshFilter.sharedMesh = mesh.translucentMesh;
        }

        public void UpdateLight(float opacity, Texture palette)
        {
            if (!meshRenderer)
            {
                meshRenderer = GetComponent<MeshRenderer>();
            }

            bool visible = opacity > 0f && osrsMesh != null && osrsMesh.TranslucentCount > 0;
            meshRenderer.enabled = visible;
            if (!visible) return;

            // The material is only assigned once there is something to draw.
            if (!meshRenderer.sharedMaterial)
            {
                meshRenderer.sharedMaterial = GetMaterial(palette);
            }

            Vector3 point = transform.TransformPoint(lightCenter);
            SphericalHarmonicsL2 ambient;
            // Scenes without light probes fall back to the global ambient probe.
            if (LightmapSettings.lightProbes != null && LightmapSettings.lightProbes.count > 0)
            {
                LightProbes.GetInterpolatedProbe(point, meshRenderer, out ambient);
            }
            else
            {
                ambient = RenderSettings.ambientProbe;
            }

            Light sunLight = FindSun();
            Vector3 direction = Vector3.up;
            Color sunColor = Color.black;
            if (sunLight)
            {
                direction = -sunLight.transform.forward;
                // The sun only counts while no world geometry stands between it and the model.
                bool lit = !Physics.Raycast(
                    point,
                    direction,
                    sunRayLength,
                    LayerIndex.world.mask,
                    QueryTriggerInteraction.Ignore);
                // For example, at 0.05 s per frame the step is 0.05 / 0.2 = 0.25, so moving from
                // fully lit to hidden takes four frames.
                sunVisible = Mathf.MoveTowards(
                    sunVisible,
                    lit ? 1f : 0f,
                    Time.deltaTime / sunFadeTime);
                // Without any sun the color stays black, so only ambient light reaches the mesh.
                sunColor = LightColor(sunLight) * sunVisible;
            }
            osrsMesh.UpdateTranslucentLight(transform.rotation, ambient, direction, sunColor, opacity);
        }

        // Camera.current is the camera about to render this object.
        private void OnWillRenderObject()
        {
            Camera camera = Camera.current;
            if (osrsMesh == null || !camera)
            {
                return;
            }

            // The camera is brought into the mesh's local space, so sorting compares against
            // untransformed vertex positions.
            Vector3 viewPosition = transform.InverseTransformPoint(camera.transform.position);
            osrsMesh.SortTranslucent(viewPosition);
        }

        // The light's color times its intensity, in the active color space.
        private static Color LightColor(Light light)
        {
            Color color = light.color;
            if (QualitySettings.activeColorSpace != ColorSpace.Linear)
            {
                // In gamma space the color is scaled as it is.
                return color * light.intensity;
            }
            if (!GraphicsSettings.lightsUseLinearIntensity)
            {
                // The intensity is applied in gamma space and the product is then converted, so
                // intensity 2 on a 0.5 channel gives 1.0 before conversion.
                return (color * light.intensity).linear;
            }
            // The color is converted first and then scaled linearly.
            return color.linear * light.intensity;
        }

        private static Light FindSun()
        {
            // The scene's assigned sun always wins when it is active.
            Light active = RenderSettings.sun;
            if (active && active.isActiveAndEnabled)
            {
                return active;
            }
            // The cached fallback is used only while it is still active and its search window has
            // not run out.
            if (sun && sun.isActiveAndEnabled && Time.unscaledTime < sunSearchAt)
            {
                return sun;
            }
            sunSearchAt = Time.unscaledTime + sunSearchInterval;
            sun = null;
            // Picks the most intense active directional light. On a tie the first one found is
            // kept, and if none is found the result is null.
            foreach (Light light in UnityEngine.Object.FindObjectsOfType<Light>())
            {
                if (light.type != LightType.Directional || !light.isActiveAndEnabled)
                {
                    continue;
                }
                if (!sun || light.intensity > sun.intensity)
                {
                    sun = light;
                }
            }
            return sun;
        }
    }
}
