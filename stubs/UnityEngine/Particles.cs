// Stand-in for Unity's ParticleSystem: the modules keep their settings (read and written through the
// system, as in Unity), MinMaxCurve/MinMaxGradient with their modes, and play/stop state.
// No particles are simulated.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Curve and TwoCurves modes, so TwoConstants is 3 there but 1 in this stub. A
    /// cast between a number and a mode gives different results.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial;
        public Mesh mesh;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            // The single number that scales the curve, whatever its mode.
            internal float multiplier
            {
                get => mode == ParticleSystemCurveMode.Constant ? constant : mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
                set
                {
                    if (mode == ParticleSystemCurveMode.Constant) constant = value;
                    else if (mode != ParticleSystemCurveMode.TwoConstants) curveMultiplier = value;
                    else { constantMin = constantMax != 0 ? constantMin * value / constantMax : constantMin; constantMax = value; }
                }
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient, gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public class MainModule
        {
            public float duration = 5;
            public MinMaxCurve startLifetime = 5, startSpeed = 5, startSize = 1, startSizeX = 1, startSizeY = 1, startSizeZ = 1, gravityModifier;
            public bool startSize3D;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000;
            public float startSizeMultiplier { get => startSize.multiplier; set => startSize.multiplier = value; }
        }
        [Serializable] public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }
        [Serializable] public class TrailModule { public bool enabled; public MinMaxGradient colorOverLifetime = Color.white, colorOverTrail = Color.white; public MinMaxCurve widthOverTrail = 1; }
        [Serializable] public class ShapeModule { public bool enabled = true; public float radius = 1; }
        [Serializable] public class EmissionModule { public MinMaxCurve rateOverTime = 10; }
        [Serializable] public class LimitVelocityOverLifetimeModule { public bool enabled, separateAxes; public MinMaxCurve limit = 1, limitX = 1, limitY = 1, limitZ = 1; }
        [Serializable] public class VelocityOverLifetimeModule { public bool enabled; public MinMaxCurve x, y, z, radial; }
        [Serializable] public class NoiseModule { public bool enabled, separateAxes; public MinMaxCurve strength = 1, strengthX = 1, strengthY = 1, strengthZ = 1; }

        public MainModule main = new MainModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public TrailModule trails = new TrailModule();
        public ShapeModule shape = new ShapeModule();
        public EmissionModule emission = new EmissionModule();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime = new LimitVelocityOverLifetimeModule();
        public VelocityOverLifetimeModule velocityOverLifetime = new VelocityOverLifetimeModule();
        public NoiseModule noise = new NoiseModule();

        // Nothing is simulated, so there is nothing to stop.
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting) { }
    }
}
