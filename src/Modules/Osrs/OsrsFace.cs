/*
 * A plain mutable struct with no methods, holding three integers a, b and c plus per-face color,
 * byte settings, a decal flag, a texture id and UV vectors.
 */
using UnityEngine;

namespace OldSchoolRain.Modules.Osrs
{
    public struct OsrsFace
    {
        public int a;
        public int b;
        public int c;
        public Color32 color;
        public byte render;
        public byte alpha;
        public byte priority;
        public bool decal;
        public byte part;
        public Vector2 uv;
        public short texture;
        public Vector2 texA;
        public Vector2 texB;
        public Vector2 texC;
    }
}
