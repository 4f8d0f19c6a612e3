/*
 * Shows a colored rim glow and a point light on the character while it holds a prayer buff.
 * LateUpdate reads the prayer from the parent CharacterModel's body and eases a strength value
 * toward 1 or 0. On the first frame that strength rises above zero, it builds a child glow mesh
 * and a light. Each frame after that it drives their tint, fresnel, intensity and range from
 * config scales, a pulse and the model's fade. It hides both whenever the model is not fully
 * visible. The glow material is loaded at most once for all instances, and a failed load leaves
 * only the light. Diagnostic logging is capped across every instance.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    // 3D Prayers: a glow around the character plus a point light while a prayer is active.
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class AdventurerPrayerGlow : MonoBehaviour
    {
        private const string baseMaterialKey = "RoR2/Base/Huntress/matHuntressFlashBright.mat";
        private static Material material;
        /// <summary>
        /// Set before the first load attempt, so a failed load is never retried and GetMaterial
        /// keeps returning null.
        /// </summary>
        private static bool materialTried;
        private const int maxSettingLogs = 3;
        /// <summary>
        /// Shared by all instances, so at most three logs are written in total.
        /// </summary>
        private static int settingLogs;

        /// <summary>
        /// These IDs feed a per-renderer MaterialPropertyBlock, so the shared material itself is
        /// never modified.
        /// </summary>
        private static readonly int tintColorId = Shader.PropertyToID("_TintColor");
        private static readonly int fresnelPowerId = Shader.PropertyToID("_FresnelPower");

        /// <summary>
        /// Resolved by name when the class is first used.
        /// </summary>
        private static readonly VisibilityLevel visibleLevel =
            (VisibilityLevel)Enum.Parse(typeof(VisibilityLevel), "Visible");

        private CharacterModel characterModel;

        private MeshFilter meshFilter;
        private MeshRenderer baseRenderer;
        private bool setupDone;

        private MeshFilter glowFilter;
        private MeshRenderer glowRenderer;
        private MaterialPropertyBlock block;
        private Light glowLight;
        private Color color;
        /// <summary>
        /// The glow's fade level, from 0 to 1.
        /// </summary>
        private float strength;
        private bool wasPraying;
        /// <summary>
        /// Zero means no log is pending.
        /// </summary>
        private float logAt;

        // A copy of the Huntress flash material with fresnel and clouds switched on.
        public static Material GetMaterial()
        {
            if (materialTried)
            {
                return material;
            }
            materialTried = true;

            Material src = null;
            try
            {
                // WaitForCompletion blocks until the asset is loaded.
                src = Addressables.LoadAssetAsync<Material>(baseMaterialKey).WaitForCompletion();
            }
            catch (Exception e)
            {
                Log.Warning("erro carregando RoR2/Base/Huntress/matHuntressFlashBright.mat: " + e.Message);
            }

            if (!src)
            {
                Log.Warning("material do brilho da oracao nao encontrado (RoR2/Base/Huntress/matHuntressFlashBright.mat). Fica so a luz.");
                return null;
            }

            // The source asset is copied, so the Huntress material stays untouched.
            material = new Material(src);
            material.name = "matAdventurerPrayerGlow";

            // The source's main texture fills both cloud slots.
            Texture cloud = src.GetTexture("_MainTex");
            material.EnableKeyword("FRESNEL");
            material.SetFloat("_FresnelOn", 1f);
            material.SetFloat("_FresnelPower", AdventurerStaticValues.prayerGlowFresnelPower);
            material.EnableKeyword("USE_CLOUDS");
            material.SetFloat("_CloudsOn", 1f);
            material.SetTexture("_Cloud1Tex", cloud);
            material.SetTexture("_Cloud2Tex", cloud);
            material.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return material;
        }

        private static Color GlowColor(BuffDef prayer)
        {
            if (prayer == AdventurerBuffs.rigourBuff)
            {
                return AdventurerStaticValues.rigourGlowColor;
            }
            if (prayer == AdventurerBuffs.auguryBuff)
            {
                return AdventurerStaticValues.auguryGlowColor;
            }
            // Any prayer other than Rigour or Augury gets the Piety color.
            return AdventurerStaticValues.pietyGlowColor;
        }

        private void Awake()
        {
            // This may be null; every use falls back to a default.
            characterModel = GetComponentInParent<CharacterModel>();
            meshFilter = GetComponent<MeshFilter>();
            baseRenderer = GetComponent<MeshRenderer>();
        }

        private void LateUpdate()
        {
            CharacterBody body = characterModel ? characterModel.body : null;
            // A dead or missing body counts as not praying, so the glow fades out.
            BuffDef prayer = body && body.healthComponent && body.healthComponent.alive
                ? AdventurerBuffs.GetActivePrayer(body)
                : null;
            if (prayer)
            {
                // The last color is kept after the prayer ends, so the fade-out keeps that color.
                color = GlowColor(prayer);
            }

            // Log the live settings a second after a prayer goes up, a few times at most.
            if (prayer && !wasPraying && settingLogs < maxSettingLogs)
            {
                logAt = Time.time + 1f;
            }
            wasPraying = prayer;

            float target = prayer ? 1f : 0f;
            float fadeTime = AdventurerStaticValues.prayerGlowFadeTime;
            // For example, with a fade time of 0.25 s and a 0.02 s frame, the step is 0.08, so a
            // full fade takes about 13 frames. A fade time of zero or less gives a step of 1,
            // which switches the glow instantly.
            strength = Mathf.MoveTowards(strength, target, fadeTime > 0f ? Time.deltaTime / fadeTime : 1f);

            // Nothing is created until a prayer first raises the strength above zero.
            if (strength <= 0f && !setupDone)
            {
                return;
            }
            if (!setupDone)
            {
                Setup();
            }

            float fade = characterModel ? characterModel.fade : 1f;
            bool visible = strength > 0f && fade > 0.01f && baseRenderer.enabled && ModelVisible();

            // The angular speed is 5π/3 rad/s, so the pulse repeats every 1.2 s and swings between
            // 1 − prayerGlowPulse and 1 + prayerGlowPulse.
            float pulse = 1f + AdventurerStaticValues.prayerGlowPulse * Mathf.Sin(Time.time * 5.2359877f);
            float amount = strength * pulse * fade;

            // Negative config values count as zero, which switches that part off.
            float glowScale = Mathf.Max(0f, AdventurerConfig.PrayerGlow);
            float lightScale = Mathf.Max(0f, AdventurerConfig.PrayerLight);

            if (glowRenderer)
            {
                // glow 0 hides the mesh; the light follows its own setting
                bool glowVisible = visible && glowScale > 0f;
                glowRenderer.enabled = glowVisible;
                if (glowVisible)
                {
                    // Follows the base mesh if it is swapped.
                    if (glowFilter.sharedMesh != meshFilter.sharedMesh)
                    {
                        glowFilter.sharedMesh = meshFilter.sharedMesh;
                    }
                    Color tint = color * (AdventurerStaticValues.prayerGlowIntensity * glowScale * amount);
                    // Only the RGB channels carry the strength; alpha stays at 1.
                    tint.a = 1f;
                    block.SetColor(tintColorId, tint);
                    // a stronger glow setting widens the rim
                    block.SetFloat(fresnelPowerId, AdventurerStaticValues.prayerGlowFresnelPower / Mathf.Max(1f, glowScale));
                    glowRenderer.SetPropertyBlock(block);
                }
            }

            if (glowLight)
            {
                bool lightVisible = visible && lightScale > 0f;
                glowLight.enabled = lightVisible;
                if (lightVisible)
                {
                    glowLight.color = color;
                    glowLight.intensity = AdventurerStaticValues.prayerLightIntensity * lightScale * amount;
                    // Range only grows for light scales above 1; smaller scales dim the light
                    // without shrinking its range.
                    glowLight.range = AdventurerStaticValues.prayerLightRange * Mathf.Max(1f, lightScale);
                    if (body)
                    {
                        glowLight.transform.position = body.corePosition;
                    }
                }
            }

            // A pending log fires once and then clears.
            if (logAt > 0f && Time.time >= logAt)
            {
                logAt = 0f;
                settingLogs++;
                Log.Info("brilho da oracao: opcoes glow " + glowScale.ToString("0.00") + " e light " + lightScale.ToString("0.00")
                    + "; modelo " + (characterModel ? "visibilidade " + characterModel.visibility + ", invisivel " + characterModel.invisibilityCount + ", fade " + fade.ToString("0.00") : "sem CharacterModel")
                    + ", renderer " + (baseRenderer.enabled ? "ligado" : "desligado")
                    + "; contorno " + (glowRenderer
                        ? (glowRenderer.enabled ? "ligado" : "desligado") + ", visto pela camera " + glowRenderer.isVisible
                            + ", fresnel " + (AdventurerStaticValues.prayerGlowFresnelPower / Mathf.Max(1f, glowScale)).ToString("0.00")
                        : "sem material")
                    + "; luz " + (glowLight ? (glowLight.enabled ? "ligada" : "desligada") + ", intensidade " + glowLight.intensity.ToString("0.00") + ", alcance " + glowLight.range.ToString("0.0") + " m" : "nenhuma"));
            }
        }

        // hidden while the model is made invisible or not fully visible
        private bool ModelVisible()
        {
            return IsModelVisible(characterModel);
        }

        internal static bool IsModelVisible(CharacterModel characterModel)
        {
            // With no CharacterModel the glow is treated as visible.
            return !characterModel
                || (characterModel.invisibilityCount <= 0
                    && characterModel.visibility == visibleLevel);
        }

        private void Setup()
        {
            // Set first, so Setup never runs twice, even when the material is missing.
            setupDone = true;

            Material matGlow = GetMaterial();
            if (matGlow)
            {
                GameObject glowObject = new GameObject("PrayerGlow");
                // Shares the base object's layer, so the same cameras draw it.
                glowObject.layer = gameObject.layer;
                // Passing false keeps the local transform at identity, so the glow sits exactly on
                // the base mesh.
                glowObject.transform.SetParent(transform, false);
                glowFilter = glowObject.AddComponent<MeshFilter>();
                glowFilter.sharedMesh = meshFilter.sharedMesh;
                glowRenderer = glowObject.AddComponent<MeshRenderer>();
                glowRenderer.sharedMaterial = matGlow;
                glowRenderer.shadowCastingMode = ShadowCastingMode.Off;
                glowRenderer.receiveShadows = false;
                glowRenderer.enabled = false;
                // The property block exists only together with the glow renderer, and LateUpdate
                // only touches it then.
                block = new MaterialPropertyBlock();
            }

            // The light is created even without a material, so a failed load still leaves the
            // light.
            GameObject lightObject = new GameObject("PrayerLight");
            lightObject.transform.SetParent(transform, false);
            glowLight = lightObject.AddComponent<Light>();
            glowLight.type = LightType.Point;
            glowLight.range = AdventurerStaticValues.prayerLightRange;
            glowLight.shadows = LightShadows.None;
            glowLight.enabled = false;
        }
    }
}
