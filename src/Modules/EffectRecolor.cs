/*
 * Recolors the materials, particle colors and lights under a GameObject hierarchy toward the hue
 * and saturation of an EffectTint, scaling each color's brightness by a value chosen per material.
 * Recolor first swaps each renderer's materials for clones, cached for the call so a shared
 * material is cloned once. It then rewrites particle start, lifetime and trail colors, and finally
 * light colors. Materials that IsSolid accepts use tint.solidValue and all others use
 * tint.glowValue. A remap texture whose name has a stop table is rebuilt by sampling the table and
 * recoloring it through the same Apply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OldSchoolRain.Modules
{
    public static class EffectRecolor
    {
        /// <summary>
        /// One key point on a color ramp: x is a position from 0 to 255, and color is unpacked from
        /// a 32-bit value with red in the top byte and alpha in the lowest.
        /// </summary>
        private readonly struct RampStop
        {
            public readonly int x;
            public readonly Color32 color;
            /// <summary>
            /// Each shift moves one byte to the bottom and the byte cast drops the rest, so the
            /// eight bits above alpha become blue, and so on.
            /// </summary>
            public RampStop(int x, uint rgba) { this.x = x; color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba); }
        }

        /// <summary>
        /// Colors at or below this HSV saturation are left unchanged unless tint.allColors is set.
        /// </summary>
        private const float minSaturation = 0.15f;
        private static readonly string[] colorProperties = { "_Color", "_TintColor", "_EmColor" };
        /// <summary>
        /// Stop tables keyed by remap texture name, in ascending x from 0 to 255, which Sample
        /// relies on; a texture whose name is not a key keeps its original ramp.
        /// </summary>
        private static readonly Dictionary<string, RampStop[]> colorRamps = new Dictionary<string, RampStop[]>
        {
            { "texRampIce", new[] { new RampStop(0, 0x00000000), new RampStop(35, 0x00000000), new RampStop(44, 0x08050806), new RampStop(52, 0x080D120D), new RampStop(64, 0x181A261D), new RampStop(76, 0x1B253125), new RampStop(96, 0x23304231), new RampStop(120, 0x2B374739), new RampStop(156, 0x29384A39), new RampStop(158, 0x29384A3C), new RampStop(159, 0x424D6B54), new RampStop(160, 0x8492CEA0), new RampStop(161, 0x9CA6E7B5), new RampStop(162, 0x9CA6E7B9), new RampStop(206, 0x9CAAE7B9), new RampStop(207, 0xC6E3F7DE), new RampStop(255, 0xC5E3F4DE) } },
            { "texRampHuntress", new[] { new RampStop(0, 0x000000FF), new RampStop(108, 0x000000FF), new RampStop(109, 0x2D415EFF), new RampStop(214, 0x2D415EFF), new RampStop(215, 0x8BFFF7FF), new RampStop(255, 0x8BFFF7FF) } },
            { "texRampImp", new[] { new RampStop(0, 0xFFFFFF00), new RampStop(2, 0xFFFFFF00), new RampStop(3, 0xFF030300), new RampStop(33, 0xFF030300), new RampStop(34, 0xFF030349), new RampStop(35, 0xFF0303CF), new RampStop(36, 0xFF0303FF), new RampStop(37, 0xFD0205FF), new RampStop(38, 0xEE020FFF), new RampStop(39, 0xDB021EFF), new RampStop(40, 0xC6012EFF), new RampStop(41, 0x6D0053FF), new RampStop(42, 0x5E004EFF), new RampStop(43, 0x4F0045FF), new RampStop(44, 0x41003AFF), new RampStop(45, 0x32002DFF), new RampStop(46, 0x240022FF), new RampStop(47, 0x170015FF), new RampStop(48, 0x0D000CFF), new RampStop(49, 0x040003FF), new RampStop(50, 0x000000FF), new RampStop(255, 0x000000FF) } },
            { "texRampGolemElectric", new[] { new RampStop(0, 0x000000FF), new RampStop(35, 0x000000FF), new RampStop(36, 0x9F251DFF), new RampStop(43, 0x9F251DFF), new RampStop(44, 0x9C2421FF), new RampStop(45, 0xFF384AFF), new RampStop(47, 0xFF384AFF), new RampStop(48, 0xFF3A4CFF), new RampStop(71, 0xFF3A4CFF), new RampStop(72, 0xFF384AFF), new RampStop(74, 0xFF384AFF), new RampStop(75, 0x9C2421FF), new RampStop(78, 0x9C2421FF), new RampStop(79, 0x000000FF), new RampStop(255, 0x000000FF) } },
            { "texRampBrotherPillar", new[] { new RampStop(0, 0x00000000), new RampStop(84, 0x00000802), new RampStop(86, 0x08081005), new RampStop(87, 0x18182119), new RampStop(88, 0x0808100B), new RampStop(92, 0x1014291A), new RampStop(96, 0x211C422A), new RampStop(100, 0x29285A39), new RampStop(104, 0x33347047), new RampStop(108, 0x3C3F8052), new RampStop(112, 0x44478E5D), new RampStop(116, 0x444B9662), new RampStop(120, 0x4A519C68), new RampStop(128, 0x5256A56F), new RampStop(140, 0x575FAD75), new RampStop(150, 0x5D65AF7C), new RampStop(160, 0x636DB582), new RampStop(170, 0x6B73B587), new RampStop(180, 0x707BBA8C), new RampStop(192, 0x7B86BD93), new RampStop(193, 0x8E9FD0A6), new RampStop(194, 0xA1B9E3C3), new RampStop(195, 0xB5D3F7D7), new RampStop(196, 0xB5D8FFD9), new RampStop(244, 0xB5D7FFD9), new RampStop(246, 0xCBE3FFE2), new RampStop(247, 0xE1EFFFF6), new RampStop(248, 0xFFFFFFFF), new RampStop(255, 0xFFFFFFFF) } }
        };

        public static void Recolor(GameObject root, EffectTint tint)
        {
            // Maps original to clone for this call only, so renderers sharing a material all get
            // the same clone.
            var clones = new Dictionary<Material, Material>();
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // The edited array only reaches the renderer when it is assigned back two lines
                // down.
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++) materials[i] = CloneMaterial(materials[i], tint, clones);
                renderer.sharedMaterials = materials;
                // Trail materials are not in sharedMaterials, so they are cloned here through the
                // same cache.
                if (renderer is ParticleSystemRenderer particle && particle.trailMaterial) particle.trailMaterial = CloneMaterial(particle.trailMaterial, tint, clones);
            }
            foreach (var system in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                var particleRenderer = system.GetComponent<ParticleSystemRenderer>();
                // The renderer's material has already been replaced by its clone here, and the
                // clone keeps the original's shader and blend settings.
                var value = particleRenderer && IsSolid(particleRenderer.sharedMaterial) ? tint.solidValue : tint.glowValue;
                // These module structs write through to the particle system when a property is
                // set, so editing the local copies is enough.
                var main = system.main;
                main.startColor = Apply(main.startColor, tint, value);
                var colorOverLifetime = system.colorOverLifetime;
                if (colorOverLifetime.enabled) colorOverLifetime.color = Apply(colorOverLifetime.color, tint, value);
                var trails = system.trails;
                if (trails.enabled)
                {
                    trails.colorOverLifetime = Apply(trails.colorOverLifetime, tint, value);
                    trails.colorOverTrail = Apply(trails.colorOverTrail, tint, value);
                }
            }
            // Lights always use glowValue, whatever the materials nearby.
            foreach (var light in root.GetComponentsInChildren<Light>(true)) light.color = Apply(light.color, tint, tint.glowValue);
        }

        /// <summary>
        /// Shader name is checked first: "Additive" gives false even if "Deferred" is also present.
        /// Otherwise a _DstBlend of 0 (destination factor Zero) counts as solid. A missing material
        /// or shader counts as glow.
        /// </summary>
        private static bool IsSolid(Material material)
        {
            if (!material || !material.shader) return false;
            var shaderName = material.shader.name;
            if (shaderName.Contains("Additive")) return false;
            if (shaderName.Contains("Deferred")) return true;
            return material.HasProperty("_DstBlend") && material.GetFloat("_DstBlend") == 0;
        }

        private static Material CloneMaterial(Material material, EffectTint tint, Dictionary<Material, Material> clones)
        {
            // A null or destroyed material is returned as is, so the slot stays empty.
            if (!material) return material;
            if (clones.TryGetValue(material, out var clone)) return clone;
            // DontUnloadUnusedAsset keeps the clone alive during unused-asset unloads even when
            // nothing references it.
            clone = new Material(material) { name = material.name + "Recolor", hideFlags = HideFlags.DontUnloadUnusedAsset };
            var value = IsSolid(material) ? tint.solidValue : tint.glowValue;
            foreach (var property in colorProperties) if (clone.HasProperty(property)) clone.SetColor(property, Apply(clone.GetColor(property), tint, value));
            if (clone.HasProperty("_RemapTex"))
            {
                var texture = clone.GetTexture("_RemapTex");
                // The rebuilt ramp takes the "Recolor" suffix, so its name no longer matches a
                // table key.
                if (texture && colorRamps.TryGetValue(texture.name, out var stops)) clone.SetTexture("_RemapTex", CreateRamp(texture.name, stops, tint, value));
            }
            // With allColors, a _Boost above 1 is lowered to 1, and values of 1 or below are kept.
            if (tint.allColors && clone.HasProperty("_Boost") && clone.GetFloat("_Boost") > 1) clone.SetFloat("_Boost", 1);
            clones[material] = clone;
            return clone;
        }

        private static Texture2D CreateRamp(string name, RampStop[] stops, EffectTint tint, float value)
        {
            // One column per ramp position across 256 columns, with 4 identical rows; Clamp stops
            // the ends wrapping into each other under bilinear filtering.
            var texture = new Texture2D(256, 4, TextureFormat.RGBA32, false, false) { name = name + "Recolor", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.DontUnloadUnusedAsset };
            var pixels = new Color[1024];
            for (int x = 0; x < 256; x++)
            {
                var sample = Apply(Sample(stops, x), tint, value);
                // SetPixels takes rows one after another, so pixel (x, y) sits at y * 256 + x.
                for (int y = 0; y < 4; y++) pixels[y * 256 + x] = sample;
            }
            texture.SetPixels(pixels);
            // Uploads without mipmaps and frees the CPU copy, so the texture cannot be read or
            // rewritten afterwards.
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>
        /// Interpolates linearly between the first stop whose x is at or past the sample and the
        /// stop before it. With stops (0,A), (108,A), (109,B): x = 50 gives t = 50/108 and so A,
        /// and x = 109 gives t = 1 and so B. If two stops share an x, t is 1 and the later stop
        /// wins. Past the last stop, the last color is returned.
        /// </summary>
        private static Color Sample(RampStop[] stops, int x)
        {
            for (int i = 1; i < stops.Length; i++)
            {
                if (x <= stops[i].x)
                {
                    var a = stops[i - 1];
                    var b = stops[i];
                    var t = b.x > a.x ? (float)(x - a.x) / (b.x - a.x) : 1f;
                    return Color32.Lerp(a.color, b.color, t);
                }
            }
            return stops[stops.Length - 1].color;
        }

        /// <summary>
        /// Keeps only the brightness of the input, replaces hue and saturation with the tint's,
        /// multiplies brightness by value and restores alpha. HDR output lets brightness 0.8 with
        /// value 1.5 reach 1.2.
        /// </summary>
        private static Color Apply(Color color, EffectTint tint, float value)
        {
            Color.RGBToHSV(color, out _, out var saturation, out var brightness);
            if (!tint.allColors && saturation <= minSaturation) return color;
            var recolored = Color.HSVToRGB(tint.hue, tint.saturation, brightness * value, true);
            recolored.a = color.a;
            return recolored;
        }

        private static Gradient Apply(Gradient gradient, EffectTint tint, float value)
        {
            // A null gradient passes through as null.
            if (gradient == null) return null;

            var keys = gradient.colorKeys;
            for (int i = 0; i < keys.Length; i++) keys[i].color = Apply(keys[i].color, tint, value);

            // The recolored keys go into a fresh Gradient with the original mode and alpha keys,
            // so the passed gradient object is left as it was.
            var recolored = new Gradient { mode = gradient.mode };
            recolored.SetKeys(keys, gradient.alphaKeys);
            return recolored;
        }

        private static ParticleSystem.MinMaxGradient Apply(ParticleSystem.MinMaxGradient gradient, EffectTint tint, float value)
        {
            // Each mode is rebuilt with the same shape and its colors recolored, and any mode not
            // listed is returned unchanged.
            switch (gradient.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Apply(gradient.color, tint, value));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Apply(gradient.colorMin, tint, value), Apply(gradient.colorMax, tint, value));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Apply(gradient.gradient, tint, value));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Apply(gradient.gradientMin, tint, value), Apply(gradient.gradientMax, tint, value));
                case ParticleSystemGradientMode.RandomColor:
                    // The gradient constructor sets Gradient mode, so mode is set back to
                    // RandomColor afterwards.
                    return new ParticleSystem.MinMaxGradient(Apply(gradient.gradient, tint, value)) { mode = ParticleSystemGradientMode.RandomColor };
                default:
                    return gradient;
            }
        }
    }
}
