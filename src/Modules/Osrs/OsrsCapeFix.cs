using UnityEngine;

namespace OldSchoolRain.Modules.Osrs
{
    // The cape is a thin sheet hanging behind the body and legs. When the legs swing
    // the cape can pass through the figure. Pushing the cape tail out along its
    // outward side keeps it clear.
    //
    // The push is found by rasterizing the figure and the cape into the same
    // grid, then taking the smallest slope of offset per unit of depth below the
    // cape's top that keeps the cape behind the figure in every covered cell.
    //
    // It owns no transform and works on whatever vertex arrays it is given. An
    // optional OsrsCapeSwing adds a roll and a pitch on top of the push.
    public class OsrsCapeFix
    {
        public const int capePart = 2;
        const int bodyPart = 0;

        // faces with a lower alpha count as solid
        const int solidAlpha = 128;

        // the grid the figure and the cape are rasterized into
        const float cell = 4f;
        const float minX = -96f, minY = -256f;
        /// <summary>
        /// The grid spans x -96 to 96 and y -256 to 32, so 192 / 4 = 48 columns and 288 / 4 = 72
        /// rows.
        /// </summary>
        const int cols = (int)(192f / cell), rows = (int)(288f / cell);

        // a hair of daylight, so a shared edge never counts as an intersection
        const float margin = 1.5f;
        /// <summary>
        /// These limit the offset at the tail itself, not the slope; airborne allows more.
        /// </summary>
        const float maxPush = 45f, maxPushAir = 110f;

        // rows this close below the top of the cape are not tested
        const float topSkip = 20f;

        // push is the outward offset per vertex; pushX is the sideways offset from the swing's roll
        public readonly float[] push, pushX;

        // rasterizer scratch, one per instance
        readonly float[] depth = new float[cols * rows];
        readonly float[] capeDepth = new float[cols * rows];

        // the push eases towards its target, faster on the way up than on the way down
        const float rise = 0.05f, fall = 0.3f;

        // slope is the smoothed push per unit of depth; cap limits the push at the tail,
        // jumping up at once and easing back down
        public float slope, cap = maxPush;

        // the smoothed target used as the lower limit for the swing's pitch
        public float floorSlope;

        readonly int[] back;
        readonly float[] capeX;

        /// <summary>
        /// Arrays later passed to Compute must hold these vertices in this order, since every index
        /// comes from this loadout.
        /// </summary>
        public OsrsCapeFix(OsrsLoadout lo)
        {
            int n = lo.x.Length;
            push = new float[n]; pushX = new float[n]; capeX = new float[n];

            // which part owns each vertex; one shared by two parts is marked 99
            int[] kind = new int[n];
            for (int i = 0; i < n; i++) kind[i] = -1;
            int bodyCount = 0;
            foreach (var f in lo.faces)
            {
                Mark(kind, f.a, f.part); Mark(kind, f.b, f.part); Mark(kind, f.c, f.part);
                if (IsBody(f)) bodyCount++;
            }

            // the back of the cape is every cape vertex behind the body's average depth
            // around the waist
            float sum = 0f;
            int centred = 0;
            for (int i = 0; i < n; i++)
                if (kind[i] == bodyPart && lo.y[i] < -90 && lo.y[i] > -160) { sum += lo.z[i]; centred++; }
            float core = centred > 0 ? sum / centred : 0f;
            int m = 0;
            for (int i = 0; i < n; i++)
                if (kind[i] == capePart && lo.z[i] > core) m++;
            back = new int[m];
            m = 0;
            for (int i = 0; i < n; i++)
                if (kind[i] == capePart && lo.z[i] > core) back[m++] = i;

            bodyFaces = new int[bodyCount * 3];
            m = 0;
            foreach (var f in lo.faces)
                if (IsBody(f)) { bodyFaces[m++] = f.a; bodyFaces[m++] = f.b; bodyFaces[m++] = f.c; }


            // A face straddling the dividing depth has a corner outside back and is left out of
            // capeFaces.
            bool[] isBack = new bool[n];
            foreach (int i in back) isBack[i] = true;
            int capeCount = 0;
            foreach (var f in lo.faces)
                if (IsBackCape(f, isBack)) capeCount++;
            capeFaces = new int[capeCount * 3];
            m = 0;
            foreach (var f in lo.faces)
                if (IsBackCape(f, isBack)) { capeFaces[m++] = f.a; capeFaces[m++] = f.b; capeFaces[m++] = f.c; }
        }

        // the solid cape faces whose corners all lie on the back of the cape
        static bool IsBackCape(OsrsFace f, bool[] isBack) =>
            f.part == capePart && f.render != 2 && f.alpha < solidAlpha
            && isBack[f.a] && isBack[f.b] && isBack[f.c];

        static void Mark(int[] kind, int v, int part) => kind[v] = kind[v] == -1 || kind[v] == part ? part : 99;

        static bool IsBody(OsrsFace f) =>
            f.part == bodyPart && f.render != 2 && f.alpha < solidAlpha;
        readonly int[] bodyFaces, capeFaces;

        // works out the push for each back cape vertex; when not active the target is zero
        public float[] Compute(float[] X, float[] Y, float[] Z, float dt, bool active, bool airborne = false, OsrsCapeSwing swing = null)
        {
            // With no back vertices the push stays at zero and the swing is neither stepped nor
            // reset.
            if (back.Length == 0) return push;

            bool used = swing != null && swing.enabled;
            if (swing != null)
            {
                // dt < 0 means no frame time was supplied, so the swing is reset rather than stepped
                if (dt < 0) swing.Reset();
                else swing.Step(dt, active);
            }

            // the swing's sideways roll
            float roll = used ? swing.roll : 0f;

            // the top and bottom of the back of the cape
            float top = float.PositiveInfinity, bottom = float.NegativeInfinity;
            foreach (int i in back)
            {
                if (Y[i] < top) top = Y[i];
                if (Y[i] > bottom) bottom = Y[i];
            }

            // Target is negative infinity when no cell holds both figure and cape; want then comes
            // out as 0.
            float target = active ? Target(X, Y, Z, top, roll) : 0f;
            float want = Mathf.Max(0f, target);

            // ease towards the target
            float eased = want;
            if (dt >= 0)
                eased = slope + (want - slope) * (1f - Mathf.Exp(-dt / (want > slope ? rise : fall)));

            // the cap jumps up at once and eases back down
            float reach = airborne ? maxPushAir : maxPush;
            cap = dt < 0 || reach > cap ? reach : cap + (reach - cap) * (1f - Mathf.Exp(-dt / fall));
            // The cap bounds the tail's offset, so the slope is bounded by cap over the cape's
            // height; 45 over a cape 100 tall gives 0.45.
            if (bottom > top) eased = Mathf.Min(eased, cap / (bottom - top));
            slope = eased;

            // without a swing the sheet is pushed by the slope alone; with one the swing's pitch is added
            float lift = slope;
            if (used)
            {
                // the unclamped target, allowed to go forward only as far as the swing may
                float floorWant = Mathf.Max(target, -OsrsCapeSwing.maxForward);
                // A target of negative infinity lands here as -maxForward, so with nothing to
                // clear the cape may come forward as far as the swing allows.
                float floor = floorWant;
                if (dt >= 0)
                    floor = floorSlope + (floorWant - floorSlope) * (1f - Mathf.Exp(-dt / (floorWant > floorSlope ? rise : fall)));
                floorSlope = Mathf.Min(floor, slope);

                // the pitch may not bring the cape forward past what keeps it clear of the figure,
                // nor the total lean back past the swing's own limit
                swing.Limit(floorSlope - slope, Mathf.Max(0f, OsrsCapeSwing.maxBack - slope));

                // The pitch limits keep lift between floorSlope and the larger of slope and
                // maxBack.
                lift = slope + swing.pitch;
            }
            else floorSlope = slope;

            foreach (int i in back)
            {
                float below = Mathf.Max(0f, Y[i] - top);
                push[i] = lift * below;
                pushX[i] = roll * below;
            }
            return push;
        }

        // the push per unit of depth below the top at which the back cape stops
        // overlapping the figure
        float Target(float[] X, float[] Y, float[] Z, float top, float roll)
        {
            // with no roll the shifted arrays would be a copy of the raw ones, so the raw arrays go in
            float[] shiftedX = X;
            if (roll != 0f)
            {
                foreach (int i in back) capeX[i] = X[i] + roll * Mathf.Max(0f, Y[i] - top);
                // Only back entries of capeX are filled, and capeFaces uses only back vertices, so
                // the rest is never read.
                shiftedX = capeX;
            }

            for (int i = 0; i < depth.Length; i++)
            {
                depth[i] = float.NegativeInfinity;
                capeDepth[i] = float.PositiveInfinity;
            }

            // The figure keeps its largest depth per cell and the cape its smallest, without the
            // roll for the figure.
            for (int f = 0; f < bodyFaces.Length; f += 3)
                Raster(X, Y, Z, bodyFaces[f], bodyFaces[f + 1], bodyFaces[f + 2], depth, +1f);
            for (int f = 0; f < capeFaces.Length; f += 3)
                Raster(shiftedX, Y, Z, capeFaces[f], capeFaces[f + 1], capeFaces[f + 2], capeDepth, -1f);

            float target = float.NegativeInfinity;

            for (int gy = 0; gy < rows; gy++)
            {
                float wy = minY + gy * cell - top;
                // Besides skipping the top, this keeps wy above 0 so the division below never
                // flips sign or divides by zero.
                if (wy <= topSkip) continue;

                for (int gx = 0; gx < cols; gx++)
                {
                    int c = gy * cols + gx;
                    float bodyZ = depth[c], capeZ = capeDepth[c];
                    if (float.IsNegativeInfinity(bodyZ) || float.IsPositiveInfinity(capeZ)) continue;

                    // a shift s puts the cape at capeZ - s * wy against the figure's bodyZ.
                    // Needing bodyZ + margin <= capeZ gives the largest s that stays clear
                    float s = (bodyZ + margin - capeZ) / wy;
                    // Figure at 10, cape at 5 and 40 below the top give (10 + 1.5 - 5) / 40 =
                    // 0.1625; the largest over all cells is returned.
                    if (s > target) target = s;
                }
            }
            return target;
        }

        // sign 1 keeps the largest depth in each cell, -1 the smallest
        static void Raster(float[] X, float[] Y, float[] Z, int fa, int fb, int fc, float[] map, float sign)
        {
            float xa = (X[fa] - minX) / cell, ya = (Y[fa] - minY) / cell, za = Z[fa];
            float xb = (X[fb] - minX) / cell, yb = (Y[fb] - minY) / cell, zb = Z[fb];
            float xc = (X[fc] - minX) / cell, yc = (Y[fc] - minY) / cell, zc = Z[fc];

            // the corners are marked too, so a face that has shrunk to nothing still leaves a mark
            Mark(map, sign, Mathf.FloorToInt(xa), Mathf.FloorToInt(ya), za);
            Mark(map, sign, Mathf.FloorToInt(xb), Mathf.FloorToInt(yb), zb);
            Mark(map, sign, Mathf.FloorToInt(xc), Mathf.FloorToInt(yc), zc);

            // Twice the signed area in grid units; faces this thin leave only their corner marks.
            float area = (xb - xa) * (yc - ya) - (xc - xa) * (yb - ya);
            if (Mathf.Abs(area) < 1e-4f) return;

            int x0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(xa, Mathf.Min(xb, xc))));
            int x1 = Mathf.Min(cols - 1, Mathf.FloorToInt(Mathf.Max(xa, Mathf.Max(xb, xc))));
            int y0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(ya, Mathf.Min(yb, yc))));
            int y1 = Mathf.Min(rows - 1, Mathf.FloorToInt(Mathf.Max(ya, Mathf.Max(yb, yc))));

            for (int gy = y0; gy <= y1; gy++)
            {
                for (int gx = x0; gx <= x1; gx++)
                {
                    float px = gx + 0.5f, py = gy + 0.5f;
                    // Dividing by the signed area makes the weights positive inside for either
                    // winding.
                    float w0 = ((xb - px) * (yc - py) - (xc - px) * (yb - py)) / area;
                    float w1 = ((xc - px) * (ya - py) - (xa - px) * (yc - py)) / area;
                    float w2 = 1f - w0 - w1;
                    if (w0 < 0 || w1 < 0 || w2 < 0) continue;

                    Mark(map, sign, gx, gy, w0 * za + w1 * zb + w2 * zc);
                }
            }
        }

        static void Mark(float[] map, float sign, int cx, int cy, float z)
        {
            if (cx < 0 || cy < 0 || cx >= cols || cy >= rows) return;
            int c = cy * cols + cx;
            // With sign -1 this tests z < map[c]; the infinities set in Target make the first mark
            // in a cell always win.
            if (z * sign > map[c] * sign) map[c] = z;
        }
    }
}
