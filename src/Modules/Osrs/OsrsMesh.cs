using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace OldSchoolRain.Modules.Osrs {
/**
 * Every vertex of a smooth face (render 0) gets the average of the normals of the faces
 * around it, while any other face keeps its own normal on its own copy of the points.
 */
public class OsrsMesh {
    /// <summary>
    /// Holds only the opaque faces; its vertex, normal and UV arrays are the first opaqueCount * 3
    /// entries of the shared buffers.
    /// </summary>
    public readonly Mesh mesh;

    /**
     * Translucent triangles carry their tint as vertex alpha, so they are drawn separately
     * here, sorted far to near. The pair share one vertex buffer and one texture layout;
     * UVs are written for all of it.
     */
    public readonly Mesh translucentMesh;

    /** Faces with alpha >= 254 are never drawn. */
    public const int hiddenAlpha = 254;

    /** How far a decal face is lifted along its own normal. */
    public const float decalLift = 0.5f;

    public const int shieldLabel = 28;

    /// <summary>
    /// Only faces that are opaque or translucent; render 2 faces and faces with alpha 254 or more
    /// are dropped when the loadout is built.
    /// </summary>
    private OsrsFace[] faces;

    /**
     * Opaque faces come first. The mesh draws nothing past this many triangles; the
     * translucent ones go to the translucent mesh.
     */
    private int opaqueCount;

    private Vector3[] vertices;
    private Vector3[] normals;
    private Vector3[] points;
    /// <summary>
    /// Per point, the faces with render 0 that touch it, each listed once even if it names the
    /// point twice.
    /// </summary>
    private int[][] smoothFaces;
    private Vector3[] faceNormals;
    private Vector2[] uvs;

    /**
     * Indices of the faces that pick an atlas texture (-1 means none). Only these faces are
     * rewritten when the textures scroll.
     */
    private int[] texturedFaces;

    /** Scratch: the per-texture offsets of one frame, so each face is a handful of adds. */
    private Vector2[] scroll;
    private OsrsModelData data;
    private bool flip;
    private OsrsCapeFix capeFix;
    private readonly Dictionary<OsrsLoadout, OsrsCapeFix> capeFixes = new Dictionary<OsrsLoadout, OsrsCapeFix>();

    /** The first pose snaps the cape instead of swinging it. */
    private bool snapCape = true;
    public readonly OsrsCapeSwing capeSwing = new OsrsCapeSwing();

    public OsrsLoadout loadout { get; private set; }

    /** Collapses the held faces (part 1) to a point. */
    public bool hideWeapon;
    /// <summary>
    /// One flag per kept face, in the same order as faces.
    /// </summary>
    private bool[] heldFaces;

    private Color[] translucentColors;
    private Vector3[] lightNormals;
    private Color[] ambient;
    private int[] translucentTriangles;
    private float[] depths;
    /// <summary>
    /// Indices into the translucent faces (0-based from opaqueCount), sorted together with depths.
    /// </summary>
    private int[] order;

    public int TranslucentCount {
        get { return faces == null ? 0 : faces.Length - opaqueCount; }
    }

    public OsrsMesh(string name) {
        mesh = new Mesh();
        mesh.name = name;
        mesh.MarkDynamic();
        translucentMesh = new Mesh();
        translucentMesh.name = name + "Translucent";
        translucentMesh.MarkDynamic();
    }

    /** Builds both meshes for a loadout. */
    public void SetLoadout(OsrsLoadout loadout, OsrsModelData data) {
        this.loadout = loadout;
        this.data = data;
        flip = data.flipWinding;
        /** The cape's motion state is per loadout. */
        var previous = capeFix;
        // Loadouts are dictionary keys by reference, so each loadout object keeps its own cape
        // state across switches.
        if (!capeFixes.TryGetValue(loadout, out capeFix)) {
            capeFix = new OsrsCapeFix(loadout);
            capeFixes[loadout] = capeFix;
        }
        /** The slope carries over from the previous loadout. */
        if (previous != null) {
            capeFix.slope = previous.slope;
            capeFix.floorSlope = previous.floorSlope;
            capeFix.cap = previous.cap;
        }
        var opaque = 0;
        var translucent = 0;
        foreach (var face in loadout.faces) {
            if (IsOpaque(face)) opaque++;
            else if (IsTranslucent(face)) translucent++;
        }
        var count = opaque + translucent;
        faces = new OsrsFace[count];
        opaqueCount = opaque;
        // Two cursors fill one array: opaque faces from 0, translucent faces from opaque, keeping
        // file order inside each group.
        var o = 0;
        var t = opaque;
        foreach (var face in loadout.faces) {
            if (IsOpaque(face)) faces[o++] = face;
            else if (IsTranslucent(face)) faces[t++] = face;
        }
        // Every face gets three vertices of its own, so nothing is shared; a face i owns vertices
        // 3i..3i+2.
        var vertexCount = count * 3;
        var opaqueVertexCount = opaque * 3;
        var translucentVertexCount = translucent * 3;
        vertices = new Vector3[vertexCount];
        normals = new Vector3[vertexCount];
        uvs = new Vector2[vertexCount];
        var triangles = new int[opaqueVertexCount];
        var textured = new List<int>();
        heldFaces = new bool[count];
        for (var i = 0; i < count; i++) {
            heldFaces[i] = faces[i].part == 1;
            if (faces[i].texture >= 0) textured.Add(i);
            // Untextured faces keep the palette texel's centre on all three corners; SetTextureUvs
            // below overwrites textured ones.
            uvs[i * 3] = uvs[i * 3 + 1] = uvs[i * 3 + 2] = faces[i].uv;
            if (i < opaque) {
                triangles[i * 3] = i * 3;
                triangles[i * 3 + 1] = i * 3 + 1;
                triangles[i * 3 + 2] = i * 3 + 2;
            }
        }

        // Sized by point count, so a face index a, b or c must be below loadout.x.Length.
        points = new Vector3[loadout.x.Length];
        faceNormals = new Vector3[count];

        translucentColors = new Color[translucentVertexCount];
        lightNormals = new Vector3[translucentVertexCount];
        ambient = new Color[translucentVertexCount];
        // Starts all zero, so every translucent triangle is degenerate until SortTranslucent fills
        // it.
        translucentTriangles = new int[translucentVertexCount];
        depths = new float[translucent];
        order = new int[translucent];

        /** For each point, the smooth faces that use it. */
        smoothFaces = new int[loadout.x.Length][];
        var shared = new List<int>[loadout.x.Length];
        for (var f = 0; f < count; f++) {
            if (faces[f].render != 0) continue;
            foreach (var v in new[] { faces[f].a, faces[f].b, faces[f].c }) {
                if (shared[v] == null) shared[v] = new List<int>();
                if (!shared[v].Contains(f)) shared[v].Add(f);
            }
        }
        for (var v = 0; v < shared.Length; v++) smoothFaces[v] = shared[v] != null ? shared[v].ToArray() : new int[0];

        texturedFaces = textured.ToArray();
        // Needs texturedFaces and data set above; it writes UVs before they are uploaded.
        SetTextureUvs(Time.time);

        mesh.Clear();
        mesh.SetVertices(vertices, 0, opaqueVertexCount);
        mesh.SetNormals(normals, 0, opaqueVertexCount);
        mesh.SetUVs(0, uvs, 0, opaqueVertexCount);
        // The translucent mesh gets no normals here; its lighting comes in through vertex colours.
        mesh.SetTriangles(triangles, 0, false);
        mesh.bounds = bounds;

        translucentMesh.Clear();
        translucentMesh.SetVertices(vertices, opaqueVertexCount, translucentVertexCount);
        translucentMesh.SetUVs(0, uvs, opaqueVertexCount, translucentVertexCount);
        translucentMesh.SetColors(translucentColors);
        translucentMesh.SetTriangles(translucentTriangles, 0, false);
        translucentMesh.bounds = bounds;
    }

    /** The part of an opaque face, or -1 outside of them. */
    public int FacePart(int i) {
        if (faces == null || i < 0 || i >= opaqueCount) return -1;
        return faces[i].part;
    }

    static bool IsOpaque(OsrsFace face) {
        return face.render != 2 && face.alpha == 0;
    }

    static bool IsTranslucent(OsrsFace face) {
        return face.render != 2 && face.alpha > 0 && face.alpha < hiddenAlpha;
    }

    public void UpdatePose(float[] x, float[] y, float[] z, float dt, bool fixCape, bool airborne = false) {
        // A negative dt on the first pose makes the cape snap; snapCape is cleared right after so
        // later poses swing.
        var push = capeFix.Compute(x, y, z, snapCape ? -1f : dt, fixCape, airborne, capeSwing);
        var pushX = capeFix.pushX;
        snapCape = false;
        var flip = this.flip;
        /** Back to the game's space: every axis is negated, after the cape's push is added on X and Z. */
        for (int n = 0; n < points.Length; n++) {
            points[n] = new Vector3(-(x[n] + pushX[n]), -y[n], -(z[n] + push[n]));
        }
        for (int f = 0; f < faces.Length; f++) {
            var face = faces[f];
            /** the face normal, from the winding the file was written in */
            int second = flip ? face.c : face.b, third = flip ? face.b : face.c;
            faceNormals[f] = Vector3.Cross(points[second] - points[face.a], points[third] - points[face.a]).normalized;
        }
        for (int f = 0; f < faces.Length; f++) {
            var face = faces[f];
            int second = flip ? face.c : face.b, third = flip ? face.b : face.c;
            int v = f * 3;
            // Both the vertex and normal passes need every face normal first, which is why normals
            // are computed in a separate loop.
            if (hideWeapon && heldFaces[f]) {
                /** Held faces collapse to their first point */
                var q = points[face.a];
                vertices[v] = vertices[v + 1] = vertices[v + 2] = q;
                normals[v] = normals[v + 1] = normals[v + 2] = faceNormals[f];
                continue;
            }
            // The lift pushes the decal off the surface under it along its normal, 0.5 units.
            var lift = face.decal ? faceNormals[f] * decalLift : Vector3.zero;
            vertices[v] = points[face.a] + lift;
            vertices[v + 1] = points[second] + lift;
            vertices[v + 2] = points[third] + lift;
            /** Smooth faces take the averaged vertex normals; the rest keep the face normal. */
            if (face.render == 0) {
                normals[v] = SmoothNormal(face.a, f);
                normals[v + 1] = SmoothNormal(second, f);
                normals[v + 2] = SmoothNormal(third, f);
            } else normals[v] = normals[v + 1] = normals[v + 2] = faceNormals[f];
        }

        var opaqueVertexCount = opaqueCount * 3;
        mesh.SetVertices(vertices, 0, opaqueVertexCount);
        mesh.SetNormals(normals, 0, opaqueVertexCount);
        mesh.bounds = bounds;
        if (TranslucentCount > 0) {
            // Vertices are uploaded from the opaque count onward, matching how SetLoadout split
            // the buffer.
            translucentMesh.SetVertices(vertices, opaqueVertexCount, TranslucentCount * 3);
            translucentMesh.bounds = bounds;
        }
    }

    /** Rewrites the UVs of the textured faces for the scroll at this time. */
    public void UpdateTextures(float seconds) {
        if (texturedFaces == null || texturedFaces.Length == 0) return;
        SetTextureUvs(seconds);
        var opaqueVertexCount = opaqueCount * 3;
        mesh.SetUVs(0, uvs, 0, opaqueVertexCount);
        if (TranslucentCount > 0) translucentMesh.SetUVs(0, uvs, opaqueVertexCount, TranslucentCount * 3);
    }

    /**
     * Lights the translucent faces from the probe and the sun, with each face's opacity
     * taken from its alpha and scaled by opacityScale.
     */
    public void UpdateTranslucentLight(Quaternion toWorld, SphericalHarmonicsL2 probe, Vector3 toSun, Color sunColor, float opacityScale) {
        var tn = TranslucentCount;
        if (tn == 0) return;
        var first = opaqueCount * 3;
        // Normals are rotated to world space because the probe and sun direction are in world
        // space.
        for (int i = 0; i < tn * 3; i++) lightNormals[i] = toWorld * normals[first + i];
        probe.Evaluate(lightNormals, ambient);
        for (int f = 0; f < tn; f++) {
            // Alpha 0 is fully visible and 255 invisible; e.g. alpha 128 with scale 1 gives
            // (255-128)/255 ≈ 0.5.
            var alpha = (255 - faces[opaqueCount + f].alpha) / 255f * opacityScale;
            for (int v = 0; v < 3; v++) {
                int i = f * 3 + v;
                var g = ambient[i] + sunColor * Mathf.Max(0, Vector3.Dot(lightNormals[i], toSun));
                // The probe can return negative components; they are clamped so colours never go
                // below zero.
                g.r = Mathf.Max(0, g.r); g.g = Mathf.Max(0, g.g); g.b = Mathf.Max(0, g.b);
                g.a = alpha;
                translucentColors[i] = g;
            }
        }
        translucentMesh.SetColors(translucentColors);
    }

    /**
     * Back to front against the camera. Faces whose normal turns their back to the camera
     * are skipped.
     */
    public void SortTranslucent(Vector3 camera) {
        var tn = TranslucentCount;
        if (tn == 0) return;
        var n = 0;
        for (int i = 0; i < tn; i++) {
            var face = opaqueCount + i;
            if (hideWeapon && heldFaces[face]) continue;
            var v = face * 3;
            var middle = (vertices[v] + vertices[v + 1] + vertices[v + 2]) / 3f;
            var toward = camera - middle;
            // Faces whose normal faces away, or is edge-on, are left out of the draw.
            if (Vector3.Dot(faceNormals[face], toward) <= 0) continue;
            // Negated squared distance sorts ascending from farthest to nearest without a square
            // root.
            depths[n] = -toward.sqrMagnitude;
            order[n] = i;
            n++;
        }
        Array.Sort(depths, order, 0, n);
        for (int i = 0; i < n; i++) {
            var v = order[i] * 3;
            translucentTriangles[i * 3] = v;
            translucentTriangles[i * 3 + 1] = v + 1;
            translucentTriangles[i * 3 + 2] = v + 2;
        }
        /** What is not drawn degenerates */
        Array.Clear(translucentTriangles, n * 3, translucentTriangles.Length - n * 3);
        translucentMesh.SetTriangles(translucentTriangles, 0, false);
        translucentMesh.bounds = bounds;
    }

    /** Each textured face reads its texture's band of the atlas, shifted by the texture's scroll */
    private void SetTextureUvs(float seconds) {
        var textures = data.textures;
        // The scroll buffer is reused across frames and only reallocated when the texture count
        // changes.
        if (scroll == null || scroll.Length != textures.Length) scroll = new Vector2[textures.Length];
        for (int i = 0; i < textures.Length; i++) scroll[i] = OsrsModelData.TextureScroll(textures[i], seconds);
        var atlasWidth = data.atlasWidth;
        var atlasHeight = data.atlasHeight;
        foreach (var f in texturedFaces) {
            var face = faces[f];
            var texture = textures[face.texture];
            var d = scroll[face.texture];
            var a = face.texA + d;
            var b = (flip ? face.texC : face.texB) + d;
            var c = (flip ? face.texB : face.texC) + d;
            /** The UVs are not wrapping: each face is moved back by whole units so it starts inside its band. */
            var origin = new Vector2(Mathf.Floor(Mathf.Min(a.x, Mathf.Min(b.x, c.x))), Mathf.Floor(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
            var v = f * 3;
            uvs[v] = AtlasUv(a - origin, texture, atlasWidth, atlasHeight);
            uvs[v + 1] = AtlasUv(b - origin, texture, atlasWidth, atlasHeight);
            uvs[v + 2] = AtlasUv(c - origin, texture, atlasWidth, atlasHeight);
        }
    }

    static Vector2 AtlasUv(Vector2 t, OsrsTexture texture, float atlasWidth, float atlasHeight) {
        // t runs 0..3 across the 3x3 copies; u adds the texture's blockX, while v starts at row 0
        // since textures sit at the atlas top.
        return new Vector2((texture.blockX + t.x * texture.width) / atlasWidth, t.y * texture.height / atlasHeight);
    }

    private Vector3 SmoothNormal(int vertex, int face) {
        var own = faceNormals[face];
        /** Translucent faces average only with translucent ones, opaque ones only with opaque ones */
        var translucentFace = face >= opaqueCount;
        var mean = Vector3.zero;
        foreach (var f in smoothFaces[vertex]) {
            // The comparison binds before the inequality, so this skips faces from the other
            // group.
            if (f >= opaqueCount != translucentFace) continue;
            var normal = faceNormals[f];
            // Neighbours facing more than 90 degrees away are left out, so sharp creases keep
            // their edge.
            if (Vector3.Dot(normal, own) > 0) mean += normal;
        }
        // If nothing is left to average, the face's own normal is used.
        return mean.sqrMagnitude > 1e-12f ? mean.normalized : own;
    }

    /// <summary>
    /// One fixed box for both meshes, so Unity never recalculates bounds as the pose changes.
    /// </summary>
    static readonly Bounds bounds = new Bounds(new Vector3(0, 150, 0), new Vector3(800, 800, 800));
}
}
