namespace OldSchoolRain.Modules
{
    /// <summary>
    /// Target colour for EffectRecolor: hue and saturation replace the source's, solidValue and
    /// glowValue scale the brightness of solid and glowing parts. A diffuse tint recolours every
    /// colour, grey ones included (allColors).
    /// </summary>
    public class EffectTint
    {
        public readonly float hue;
        public readonly float saturation;
        public readonly float solidValue;
        public readonly float glowValue;
        public readonly bool allColors;

        public EffectTint(float hue, float saturation, float solidValue, float glowValue, bool diffuse = false)
        {
            this.hue = hue;
            this.saturation = saturation;
            this.solidValue = solidValue;
            this.glowValue = glowValue;
            allColors = diffuse;
        }
    }
}
