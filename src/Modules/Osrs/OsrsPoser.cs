using System;
using UnityEngine;

namespace OldSchoolRain.Modules.Osrs;

// o motor de animacao: posa o personagem a partir das sequencias.
// transform_type 0=origem (pivot), 1=translacao, 2=rotacao, 3=escala.
// o esqueleto ativo e escolhido pela frame
public class OsrsPoser
{
    // 256 unidades de angulo por volta: 2*pi/256 radianos por unidade
    private const float angleToRadians = 0.024543693f;

    public readonly OsrsModelData data;   // esqueletos
    public readonly OsrsLoadout loadout;  // vertices e grupos
    // posicoes correntes dos vertices, no frame do esqueleto (coords do OSRS)
    public readonly float[] X;
    public readonly float[] Y;
    public readonly float[] Z;

    private float originX;
    private float originY;
    private float originZ;

    /// <summary>
    /// the y and z arrays of the loadout must be at least as long as x, since Reset indexes all
    /// three up to X.Length.
    /// </summary>
    public OsrsPoser(OsrsModelData data, OsrsLoadout loadout)
    {
        this.data = data;
        this.loadout = loadout;
        X = new float[loadout.x.Length];
        Y = new float[loadout.y.Length];
        Z = new float[loadout.z.Length];
        Reset();
    }

    // volta todos os vertices para a bind pose (pose de repouso)
    public void Reset()
    {
        int[] bx = loadout.x;
        int[] by = loadout.y;
        int[] bz = loadout.z;
        for (int i = 0; i < X.Length; i++)
        {
            X[i] = bx[i];
            Y[i] = by[i];
            Z[i] = bz[i];
        }
    }

    // frame atual de uma sequencia e a fracao (t) ate a proxima
    public static void FrameAt(OsrsSequence seq, float time, bool loop, out int cur, out int next, out float t)
    {
        // seq.frames must hold at least one frame, or seq.frames[cur] throws.
        int n = seq.frames.Length;
        if (loop && seq.seconds > 0f)
        {
            // C# % keeps the sign of the dividend, so time -0.5 with seconds 2 gives -0.5 here and
            // 1.5 after the next line.
            time %= seq.seconds;
            if (time < 0f) time += seq.seconds;
        }
        cur = 0;
        while (cur < n - 1 && time >= seq.frames[cur].start + seq.frames[cur].seconds) cur++;
        next = cur + 1;
        // the last frame blends toward frame 0 when looping, otherwise it holds itself.
        if (next >= n) next = loop ? 0 : cur;
        OsrsFrame f = seq.frames[cur];
        // a zero-length frame gives t 0, so it shows frame A alone.
        t = f.seconds > 0f ? (time - f.start) / f.seconds : 0f;
        if (t < 0f) t = 0f;
        if (t > 1f) t = 1f;
    }

    // posa o personagem em um instante da sequencia (segundos). filter e leave
    // escolhem quais grupos sao posados: NotLeave pula os marcados em leave,
    // OnlyLeave posa so esses. skipRootTranslation ignora a translacao do slot 1
    public void Apply(OsrsSequence seq, float time, bool loop, OsrsFilter filter = OsrsFilter.All,
        bool[] leave = null, bool skipRootTranslation = false)
    {
        FrameAt(seq, time, loop, out int cur, out int next, out float t);
        ApplyFrames(seq.frames[cur], seq.frames[next], t, filter, leave, skipRootTranslation);
    }

    // mistura duas frames com peso t: frames no mesmo esqueleto interpolam os
    // deltas slot a slot; slot ausente numa frame usa o valor de identidade
    private void ApplyFrames(OsrsFrame A, OsrsFrame B, float t, OsrsFilter filter, bool[] leave,
        bool skipRootTranslation)
    {
        OsrsSkeleton sk = data.skeletons[A.skeleton];
        // B counts only if it is another frame on the same skeleton; a skeleton change snaps to A
        // instead of blending.
        bool mix = t > 0f && !ReferenceEquals(B, A) && B.skeleton == A.skeleton;
        // cleared per call so a pivot from an earlier call never leaks; slots before the first
        // pivot rotate and scale around zero.
        originX = originY = originZ = 0f;
        int i = 0;
        int j = 0;
        int na = A.slots.Length;
        int nb = mix ? B.slots.Length : 0;
        // merges the two slot lists, which must be ascending; int.MaxValue marks a list as used
        // up.
        while (i < na || j < nb)
        {
            int sa = i < na ? A.slots[i] : int.MaxValue;
            int sb = j < nb ? B.slots[j] : int.MaxValue;
            int slot = Math.Min(sa, sb);
            int type = sk.types[slot];
            // scale is in 128ths, so 128 leaves size unchanged.
            int identity = type == 3 ? 128 : 0; // escala de identidade e 128
            int ax = identity, ay = identity, az = identity;
            int bx = identity, by = identity, bz = identity;
            if (sa == slot)
            {
                ax = A.dx[i];
                ay = A.dy[i];
                az = A.dz[i];
                i++;
            }
            if (sb == slot)
            {
                bx = B.dx[j];
                by = B.dy[j];
                bz = B.dz[j];
                j++;
            }
            // pivots are never filtered, so a later slot still gets the right origin when an
            // earlier group is skipped.
            if (type != 0 && leave != null && filter != OsrsFilter.All)
            {
                bool lv = slot < leave.Length && leave[slot];
                // i and j were already advanced above, so skipping here keeps the merge in step.
                if ((filter == OsrsFilter.NotLeave && lv) || (filter == OsrsFilter.OnlyLeave && !lv)) continue;
            }
            if (skipRootTranslation && slot == 1 && type == 1) continue;
            // with B set to A the lerp returns A's values exactly.
            if (!mix)
            {
                bx = ax;
                by = ay;
                bz = az;
            }
            if (type == 2)
            {
                // menor caminho: o mesmo giro Euler tem a forma equivalente
                // (128-x, y+128, z+128); usa a mais proxima da frame A
                if (mix && EulerCost(ax, ay, az, 128 - bx, by + 128, bz + 128) <
                    EulerCost(ax, ay, az, bx, by, bz))
                {
                    bx = 128 - bx;
                    by += 128;
                    bz += 128;
                }
                Transform(type, sk.labels[slot], LerpAngle(ax, bx, t), LerpAngle(ay, by, t), LerpAngle(az, bz, t));
            }
            else
            {
                Transform(type, sk.labels[slot], ax + (bx - ax) * t, ay + (by - ay) * t, az + (bz - az) * t);
            }
        }
    }

    /// <summary>
    /// masks both angles to 0..255 and steps the short way round, e.g. a 250, b 10: d is 16, and t
    /// 0.5 gives 258 units. The result can pass 256 units, which is one full turn.
    /// </summary>
    private static float LerpAngle(int a, int b, float t)
    {
        a &= 255;
        b &= 255;
        int d = b - a;
        if (d > 128) d -= 256; else if (d < -128) d += 256;
        return (a + d * t) * angleToRadians;
    }

    /// <summary>
    /// the result lies in -128..128 units.
    /// </summary>
    private static int AngleDelta(int a, int b)
    {
        int d = (b & 255) - (a & 255);
        if (d > 128) d -= 256; else if (d < -128) d += 256;
        return d;
    }

    private static int EulerCost(int ax, int ay, int az, int bx, int by, int bz) =>
        Math.Abs(AngleDelta(ax, bx)) + Math.Abs(AngleDelta(ay, by)) + Math.Abs(AngleDelta(az, bz));

    // aplica uma transformacao a um grupo de vertices
    private void Transform(int type, int[] labels, float dx, float dy, float dz)
    {
        int[][] groups = loadout.groups;
        // the centroid uses the current, already posed positions, so slot order matters; labels
        // with no group are skipped, and with no vertices the offset alone is the origin.
        if (type == 0) // pivot: origem no centro dos grupos mais o deslocamento
        {
            int count = 0;
            float sx = 0f, sy = 0f, sz = 0f;
            foreach (int label in labels)
            {
                if (label >= groups.Length) continue;
                foreach (int v in groups[label])
                {
                    sx += X[v];
                    sy += Y[v];
                    sz += Z[v];
                    count++;
                }
            }
            if (count > 0)
            {
                originX = dx + sx / count;
                originY = dy + sy / count;
                originZ = dz + sz / count;
            }
            else
            {
                originX = dx;
                originY = dy;
                originZ = dz;
            }
            return;
        }
        // other transform types do nothing.
        if (type != 1 && type != 2 && type != 3) return;
        // rotacao: Euler em ordem fixa z (roll), x (pitch), y (yaw)
        float sinPitch = 0f, cosPitch = 1f;
        float sinYaw = 0f, cosYaw = 1f;
        float sinRoll = 0f, cosRoll = 1f;
        // sines and cosines are computed once per slot, not per vertex.
        if (type == 2)
        {
            sinPitch = Mathf.Sin(dx);
            cosPitch = Mathf.Cos(dx);
            sinYaw = Mathf.Sin(dy);
            cosYaw = Mathf.Cos(dy);
            sinRoll = Mathf.Sin(dz);
            cosRoll = Mathf.Cos(dz);
        }
        foreach (int label in labels)
        {
            if (label >= groups.Length) continue;
            // a vertex in more than one listed group is moved once for each group.
            foreach (int v in groups[label])
            {
                if (type == 1) // translacao
                {
                    X[v] += dx;
                    Y[v] += dy;
                    Z[v] += dz;
                }
                else if (type == 2) // rotacao em torno do pivot
                {
                    float vx = X[v] - originX;
                    float vy = Y[v] - originY;
                    float vz = Z[v] - originZ;
                    // order is roll, then pitch, then yaw, and swapping them changes the pose; a
                    // zero angle skips its step.
                    if (dz != 0f) // roll
                    {
                        float tmp = sinRoll * vy + cosRoll * vx;
                        vy = cosRoll * vy - sinRoll * vx;
                        vx = tmp;
                    }
                    if (dx != 0f) // pitch
                    {
                        float tmp = cosPitch * vy - sinPitch * vz;
                        vz = sinPitch * vy + cosPitch * vz;
                        vy = tmp;
                    }
                    if (dy != 0f) // yaw
                    {
                        float tmp = sinYaw * vz + cosYaw * vx;
                        vz = cosYaw * vz - sinYaw * vx;
                        vx = tmp;
                    }
                    X[v] = vx + originX;
                    Y[v] = vy + originY;
                    Z[v] = vz + originZ;
                }
                else // escala em 128 avos em torno do pivot
                {
                    // e.g. dx 256 doubles the distance from the pivot, and 64 halves it.
                    X[v] = originX + dx * (X[v] - originX) / 128f;
                    Y[v] = originY + dy * (Y[v] - originY) / 128f;
                    Z[v] = originZ + dz * (Z[v] - originZ) / 128f;
                }
            }
        }
    }
}
