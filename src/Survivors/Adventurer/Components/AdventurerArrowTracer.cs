/*
 * Moves a cosmetic arrow and its trails from the effect's start point to its end point over a
 * short flight, optionally along an arc and with an accelerating pace. OnEnable resets it and
 * hides it, and Update waits for Begin to read the EffectComponent's data. Begin fixes the start,
 * the end or tracked target, the flight time and the arc height. Each frame after that, the
 * position is interpolated, lifted by a parabola and faced along its motion. At the end of the
 * flight the arrow is hidden and the trails stop emitting.
 */
using RoR2;
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    public class AdventurerArrowTracer : MonoBehaviour
    {
        public float speed = 200f;
        public float maxFlightTime = 0.25f;
        /// <summary>
        /// Arc height as a fraction of the flight distance, indexed by the effect data's
        /// genericUInt and clamped to the last entry.
        /// </summary>
        public float[] arcHeights;
        /// <summary>
        /// Lower bound on the distance used for arcs, so very short shots still get a visible arc.
        /// </summary>
        public float minArcDistance;
        /// <summary>
        /// Time constant of the exponential speed-up; zero or less means linear motion.
        /// </summary>
        public float accelerationTime;
        private EffectComponent effect;
        private TrailRenderer[] trails;
        private Transform arrow;
        private Transform target;
        private Vector3 start;
        private Vector3 end;
        private Vector3 previous;
        private float arcHeight;
        private float age;
        private float flightTime;
        private bool started;

        private void Awake()
        {
            effect = GetComponent<EffectComponent>();
            trails = GetComponentsInChildren<TrailRenderer>(true);
            AdventurerSpotanim spotanim = GetComponentInChildren<AdventurerSpotanim>(true);
            arrow = spotanim ? spotanim.transform : null;
        }

        /// <summary>
        /// Resets all per-flight state, so an instance that is enabled again starts a new flight
        /// instead of continuing the old one.
        /// </summary>
        private void OnEnable()
        {
            started = false;
            age = 0f;
            target = null;
            arcHeight = 0f;
            foreach (TrailRenderer trail in trails)
            {
                trail.emitting = false;
                trail.Clear();
            }
            if (arrow)
            {
                arrow.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (!started && !Begin())
            {
                return;
            }
            age += Time.deltaTime;
            // A tracked hurtbox target updates the end point each frame, so the arrow lands on a
            // moving enemy.
            if (target)
            {
                end = target.position;
            }
            // t is normalized flight time; a zero flight time jumps straight to the end.
            float t = flightTime > 0f ? Mathf.Clamp01(age / flightTime) : 1f;
            float fraction = PathFraction(t);
            Vector3 position = Vector3.Lerp(start, end, fraction);
            if (arcHeight > 0f)
            {
                // 4h·f·(1−f) is zero at both ends and peaks at h when f is 0.5, since 4·0.25 = 1.
                position += Vector3.up * (4f * arcHeight * fraction * (1f - fraction));
            }
            transform.position = position;
            Vector3 tangent = position - previous;
            // Straight untracked shots keep the rotation Begin set; the tiny-length check avoids
            // LookRotation on a zero vector once the arrow stops moving.
            if ((arcHeight > 0f || target) && tangent.sqrMagnitude > 0.000001f)
            {
                transform.rotation = Quaternion.LookRotation(tangent);
            }
            previous = position;
            if (t >= 1f)
            {
                // Trails stop emitting without being cleared, so they can fade out behind the
                // hidden arrow.
                if (arrow && arrow.gameObject.activeSelf)
                {
                    arrow.gameObject.SetActive(false);
                }
                foreach (TrailRenderer trail in trails)
                {
                    trail.emitting = false;
                }
            }
        }

        /// <summary>
        /// Maps normalized time to path progress as (e^(τt)−1)/(e^τ−1), which runs from 0 to 1 and
        /// grows ever faster. For example, with τ = 2 and t = 0.5, the result is (e−1)/(e²−1) ≈
        /// 0.27, so the arrow covers barely a quarter of the path in half the time.
        /// </summary>
        private float PathFraction(float t)
        {
            if (accelerationTime <= 0f || flightTime <= 0f)
            {
                return t;
            }
            float tau = flightTime / accelerationTime;
            return (Mathf.Exp(tau * t) - 1f) / (Mathf.Exp(tau) - 1f);
        }

        /// <summary>
        /// Returns false until the effect data is present, and Update retries each frame.
        /// </summary>
        private bool Begin()
        {
            if (!effect || effect.effectData == null)
            {
                return false;
            }
            EffectData data = effect.effectData;
            GameObject reference = data.ResolveHurtBoxReference();
            target = reference ? reference.transform : null;
            // Without a resolvable hurtbox the arrow flies to the fixed origin point.
            end = target ? target.position : data.origin;
            start = data.start;
            Vector3 delta = end - start;
            float distance = delta.magnitude;
            // A positive genericFloat sets the flight time outright. Otherwise it is distance over
            // speed, capped: 40 units at 200/s takes 0.2 s, but 100 units would take 0.5 s and is
            // capped to 0.25 s.
            flightTime = data.genericFloat > 0f ? data.genericFloat : Mathf.Min(distance / Mathf.Max(speed, 1f), maxFlightTime);
            if (arcHeights != null && arcHeights.Length > 0)
            {
                arcHeight = Mathf.Max(distance, minArcDistance) * arcHeights[Mathf.Min((int)data.genericUInt, arcHeights.Length - 1)];
            }
            // The arc's slope at the start is 4h per unit of progress, so adding 4h upward to the
            // straight delta aims the arrow along the true initial tangent.
            Vector3 dir = delta + Vector3.up * (4f * arcHeight);
            if (dir.sqrMagnitude > 0.000001f)
            {
                transform.rotation = Quaternion.LookRotation(dir);
            }
            transform.position = start;
            previous = start;
            foreach (TrailRenderer trail in trails)
            {
                trail.Clear();
                trail.emitting = true;
            }
            if (arrow)
            {
                arrow.gameObject.SetActive(true);
            }
            started = true;
            return true;
        }
    }
}
