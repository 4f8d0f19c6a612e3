using UnityEngine;

namespace OldSchoolRain.Modules.Osrs
{
    // Gives the cape a hinge: a spring that rotates the sheet about its top, driven by
    // how fast the figure is moving and falling, how hard it is accelerating, and how
    // fast it is turning.
    public class OsrsCapeSwing
    {
        const float frequency = 6f, damping = 0.35f;
        public bool enabled;

        // how far the cape may lean back and forward
        public const float maxBack = 0.45f, maxForward = 0.2f;

        // how strongly motion, falling, sideways motion, turning and acceleration drive the spring
        const float dragForward = 0.028f, dragFall = 0.0125f, dragSide = 0.02f, dragYaw = 0.0002f, inertia = 0.12f;
        /// <summary>
        /// dt is clamped to 0.25 and split into substeps of at most 1/60; dt 0.04 runs 3 substeps
        /// of about 0.0133.
        /// </summary>
        const float maxSide = 0.2f, maxStep = 1f / 60f, maxDt = 0.25f;

        // the figure's motion, set by the caller before each step
        public Vector3 velocity, acceleration;
        public float yawRate;
        float pitchSpeed, rollSpeed;
        public float pitch { get; private set; }
        public float roll { get; private set; }

        // puts the spring back at rest
        public void Reset()
        {
            roll = pitch = pitchSpeed = rollSpeed = 0f;
        }

        // advances the spring by dt, in fixed substeps
        public void Step(float dt, bool active)
        {
            // A disabled swing is held at rest, so enabling it later starts from zero.
            if (!enabled) { Reset(); return; }
            if (dt <= 0)
            {
                // no time has passed, so the state does not advance
                return;
            }

            float lean = 0f, tilt = 0f, rock = 0f, banking = 0f;
            if (active)
            {
                // Running at velocity.z 10 gives 0.28; falling at 20 adds 0.25 and the sum is
                // clamped to maxBack, 0.45.
                lean = Mathf.Clamp(dragForward * velocity.z + dragFall * Mathf.Max(0f, -velocity.y), -maxForward, maxBack);
                tilt = Mathf.Clamp(dragSide * velocity.x - dragYaw * yawRate, -maxSide, maxSide);

                // the input is read once, before the substeps
                rock = inertia * acceleration.z;
                banking = inertia * acceleration.x;
            }

            // stiffness and friction of the spring, from its frequency and damping, shared by both axes
            float stiffness = frequency * frequency, friction = 2f * damping * frequency;
            dt = Mathf.Min(dt, maxDt);
            int steps = Mathf.CeilToInt(dt / maxStep);
            float substep = dt / steps;

            float pitchNow = pitch, rollNow = roll;
            for (int step = 0; step < steps; step++)
            {
                // Speed is updated before position (semi-implicit Euler), which keeps this spring
                // stable at these substep sizes.
                pitchSpeed += (stiffness * (lean - pitchNow) - friction * pitchSpeed + rock) * substep;
                pitchNow += pitchSpeed * substep;

                rollSpeed += (stiffness * (tilt - rollNow) - friction * rollSpeed + banking) * substep;
                rollNow += rollSpeed * substep;
            }

            // the rotation stays at a limit it reaches rather than bouncing off it
            pitch = Hold(pitchNow, ref pitchSpeed, -maxForward, maxBack);
            roll = Hold(rollNow, ref rollSpeed, -maxSide, maxSide);
        }

        // clamps the pitch to a range set from outside
        public void Limit(float min, float max)
        {
            float hold = pitchSpeed;
            // An inverted range collapses to min.
            pitch = Hold(pitch, ref hold, min, Mathf.Max(min, max));
            pitchSpeed = hold;
        }

        // a limit holds the value where it lands, and speed carried past it is lost
        static float Hold(float value, ref float speed, float min, float max)
        {
            // Speed is zeroed only while it still points past the limit, so motion back inward is
            // kept.
            if (value < min) { if (speed < 0f) speed = 0f; return min; }
            if (value > max) { if (speed > 0f) speed = 0f; return max; }
            return value;
        }
    }
}
