/*
 * A plain struct pairing a time with a sound, a spotanim name and height, and an optional
 * (nullable) tip anchor.
 */
using UnityEngine;

namespace OldSchoolRain.Survivors.Adventurer
{
    public struct AdventurerActionCue
    {
        public float time;
        public string sound;
        public string spotanim;
        public float spotanimHeight;
        public Vector3? spotanimTipAnchor;
    }
}
