/*
 * Plain data record pairing a child name with a material and two boolean flags.
 */
using UnityEngine;

namespace OldSchoolRain.Modules
{
    public class CustomRendererInfo
    {
        public string childName;

        public Material material;

        public bool dontHotpoo;
        public bool ignoreOverlays;
    }
}
