/*
 * Loads a binary .osrs file and turns it into loadouts (points, faces, labels), skeletons,
 * animation sequences and optional textures. Load reads the sections in a fixed order: header,
 * loadouts, skeletons, sequences, then textures only if bytes remain. BuildPalette runs after the
 * textures are attached, because it sets each texture's blockX and each face's flat-colour UV in a
 * single shared atlas. TextureScroll is a stateless helper that gives a texture's scroll offset at
 * a given time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace OldSchoolRain.Modules.Osrs {
public class OsrsTexture {
    public int id;
    public int width;
    public int height;
    /** 0 anchored; 1 and 3 scroll v, 2 and 4 scroll u */
    public int direction;
    /** 0 never scrolls */
    public int speed;
    /// <summary>
    /// Row-major, width times height entries, built from RGB triples with alpha forced to 255.
    /// </summary>
    public Color32[] pixels;
    /** This texture's first column in the atlas, once the palette is built */
    public int blockX;
}

public class OsrsLoadout {
    public string name;
    /// <summary>
    /// Parallel arrays indexed by point number; faces refer to points by these indices.
    /// </summary>
    public int[] x, y, z;
    public int[] labels;
    public OsrsFace[] faces;
    /** points grouped by label */
    public int[][] groups;
}

public class OsrsSkeleton {
    public byte[] types;
    public int[][] labels;
}

public class OsrsFrame {
    /// <summary>
    /// The sum of the seconds of every earlier frame in the sequence, so frames of 0.5 s and 0.3 s
    /// start at 0 and 0.5.
    /// </summary>
    public float start;
    public float seconds;
    public int skeleton;
    public int[] slots;
    public int[] dx, dy, dz;
}

public class OsrsSequence {
    public string name;
    public int id;
    /** Slots the file lists for this sequence; null in files that list none. */
    public bool[] leave;
    public OsrsFrame[] frames;
    public float seconds;
}

public class OsrsModelData {
    public OsrsLoadout[] loadouts;
    public OsrsSkeleton[] skeletons;
    public OsrsSequence[] sequences;
    /** The atlas: point filtered, clamped */
    public Texture2D palette;
    /** The atlas size; UV space comes from it */
    public int atlasWidth;
    public int atlasHeight;
    public OsrsTexture[] textures = new OsrsTexture[0];
    /** True when the first loadout's signed volume is negative: its faces are wound the other way. */
    public bool flipWinding;

    /// <summary>
    /// Filled during Load; a later entry with the same name replaces an earlier one.
    /// </summary>
    private readonly Dictionary<string, OsrsSequence> sequenceByName = new Dictionary<string, OsrsSequence>();
    private readonly Dictionary<string, OsrsLoadout> loadoutByName = new Dictionary<string, OsrsLoadout>();

    public OsrsSequence Sequence(string name) {
        return sequenceByName.TryGetValue(name, out var s) ? s : null;
    }

    public OsrsLoadout Loadout(string name) {
        return loadoutByName.TryGetValue(name, out var l) ? l : null;
    }

    /** Reads a .osrs file; throws if it belongs to another version */
    public static OsrsModelData Load(string path) {
        using var r = new BinaryReader(File.OpenRead(path));
        // A stream shorter than four bytes yields a shorter string, so it fails this check instead
        // of reading past the end.
        if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "OSRS") throw new InvalidDataException("arquivo nao e .osrs: " + path);
        int version = r.ReadInt32();
        if (version != 1) throw new InvalidDataException("versao .osrs nao suportada: " + version);
        var data = new OsrsModelData();
        // Section counts are signed 32-bit, and a negative one throws when the array is allocated.
        data.loadouts = new OsrsLoadout[r.ReadInt32()];
        for (int i = 0; i < data.loadouts.Length; i++) {
            data.loadouts[i] = ReadLoadout(r);
            data.loadoutByName[data.loadouts[i].name] = data.loadouts[i];
        }
        data.skeletons = new OsrsSkeleton[r.ReadInt32()];
        for (int i = 0; i < data.skeletons.Length; i++) {
            var s = new OsrsSkeleton();
            int n = r.ReadInt32();
            s.types = new byte[n];
            s.labels = new int[n][];
            for (int j = 0; j < n; j++) {
                s.types[j] = r.ReadByte();
                // The label count and each label are unsigned 16-bit, so at most 65535 labels per
                // slot.
                var labels = new int[r.ReadUInt16()];
                for (int k = 0; k < labels.Length; k++) labels[k] = r.ReadUInt16();
                s.labels[j] = labels;
            }
            data.skeletons[i] = s;
        }
        data.sequences = new OsrsSequence[r.ReadInt32()];
        for (int i = 0; i < data.sequences.Length; i++) {
            data.sequences[i] = ReadSequence(r, data.skeletons);
            data.sequenceByName[data.sequences[i].name] = data.sequences[i];
        }
        /** The texture section is optional */
        if (r.BaseStream.Position < r.BaseStream.Length) ReadTextures(r, data);
        data.BuildPalette();
        // Only the first loadout decides the winding for all of them, so Load throws if the file
        // has no loadouts.
        data.flipWinding = SignedVolume(data.loadouts[0]) < 0;
        return data;
    }

    static string ReadString(BinaryReader r) {
        // A one-byte length prefix, so names are at most 255 ASCII bytes.
        byte n = r.ReadByte();
        return Encoding.ASCII.GetString(r.ReadBytes(n));
    }

    static OsrsLoadout ReadLoadout(BinaryReader r) {
        var lo = new OsrsLoadout();
        lo.name = ReadString(r);
        int pointCount = r.ReadInt32();
        lo.x = new int[pointCount]; lo.y = new int[pointCount]; lo.z = new int[pointCount];
        lo.labels = new int[pointCount];
        int maxLabel = 0;
        for (int i = 0; i < pointCount; i++) {
            // Coordinates are signed 16-bit and labels unsigned 16-bit, widened to int.
            lo.x[i] = r.ReadInt16(); lo.y[i] = r.ReadInt16(); lo.z[i] = r.ReadInt16();
            lo.labels[i] = r.ReadUInt16();
            maxLabel = Math.Max(maxLabel, lo.labels[i]);
        }
        lo.faces = new OsrsFace[r.ReadInt32()];
        for (int i = 0; i < lo.faces.Length; i++) {
            var f = new OsrsFace();
            f.a = r.ReadUInt16(); f.b = r.ReadUInt16(); f.c = r.ReadUInt16();
            f.color = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), 255);
            f.render = r.ReadByte();
            f.alpha = r.ReadByte();
            // The low seven bits are the priority and the top bit marks a decal, so 0x85 gives
            // priority 5 with decal set.
            byte outline = r.ReadByte();
            f.priority = (byte)(outline & 0x7f);
            f.decal = (outline & 0x80) != 0;
            f.part = r.ReadByte();
            // Stays -1 unless the texture section assigns this face a texture.
            f.texture = -1;
            lo.faces[i] = f;
        }
        // One list for every label from 0 to the highest, with empty ones for unused labels.
        // Labels {0, 3, 3} give groups [[0], [], [], [1, 2]].
        var groups = new List<int>[maxLabel + 1];
        for (int i = 0; i < groups.Length; i++) groups[i] = new List<int>();
        for (int i = 0; i < pointCount; i++) groups[lo.labels[i]].Add(i);
        lo.groups = new int[groups.Length][];
        for (int i = 0; i < groups.Length; i++) lo.groups[i] = groups[i].ToArray();
        return lo;
    }

    static OsrsSequence ReadSequence(BinaryReader r, OsrsSkeleton[] skeletons) {
        var s = new OsrsSequence();
        s.name = ReadString(r);
        s.id = r.ReadInt32();
        // These slot numbers come before the frames but are turned into flags only after the
        // frames are read.
        var leaveSlots = new int[r.ReadInt32()];
        for (int i = 0; i < leaveSlots.Length; i++) leaveSlots[i] = r.ReadInt32();
        s.frames = new OsrsFrame[r.ReadInt32()];
        float t = 0;
        for (int i = 0; i < s.frames.Length; i++) {
            var f = new OsrsFrame();
            // Durations are stored in 20 ms units, so a stored 25 becomes 0.5 s.
            f.seconds = r.ReadUInt16() * 0.02f;
            f.start = t;
            f.skeleton = r.ReadUInt16();
            int n = r.ReadUInt16();
            f.slots = new int[n]; f.dx = new int[n]; f.dy = new int[n]; f.dz = new int[n];
            for (int j = 0; j < n; j++) {
                f.slots[j] = r.ReadUInt16();
                f.dx[j] = r.ReadInt16(); f.dy[j] = r.ReadInt16(); f.dz[j] = r.ReadInt16();
            }
            s.frames[i] = f;
            t += f.seconds;
        }
        s.seconds = t;
        if (leaveSlots.Length > 0) {
            // The flag array is sized by the skeleton of the first frame, so a listed slot needs
            // at least one frame and a slot number below that skeleton's slot count.
            s.leave = new bool[skeletons[s.frames[0].skeleton].types.Length];
            foreach (var slot in leaveSlots) s.leave[slot] = true;
        }
        return s;
    }

    static void ReadTextures(BinaryReader r, OsrsModelData data) {
        data.textures = new OsrsTexture[r.ReadInt32()];
        for (int i = 0; i < data.textures.Length; i++) {
            var t = new OsrsTexture();
            t.id = r.ReadUInt16();
            t.width = r.ReadUInt16();
            t.height = r.ReadUInt16();
            t.direction = r.ReadByte();
            t.speed = r.ReadByte();
            // Three bytes per pixel, with no padding between rows.
            var raw = r.ReadBytes(t.width * t.height * 3);
            t.pixels = new Color32[t.width * t.height];
            for (int j = 0; j < t.pixels.Length; j++) t.pixels[j] = new Color32(raw[j * 3], raw[j * 3 + 1], raw[j * 3 + 2], 255);
            data.textures[i] = t;
        }
        int loadoutCount = r.ReadInt32();
        // The assignment part holds one block per loadout, in the same order as the loadout
        // section.
        if (loadoutCount != data.loadouts.Length) throw new InvalidDataException("secao de texturas com " + loadoutCount + " loadouts (esperado " + data.loadouts.Length + ")");
        foreach (var lo in data.loadouts) {
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++) {
                int face = r.ReadInt32();
                int texture = r.ReadByte();
                // The texture index is read as a byte, so it is never negative and only its upper
                // bound needs checking.
                if (face < 0 || face >= lo.faces.Length || texture >= data.textures.Length)
                    throw new InvalidDataException(lo.name + ": face com textura fora do lugar (" + face + ", " + texture + ")");
                // The six coordinates are stored as the three u values, then the three v values.
                float ax = r.ReadSingle(), bx = r.ReadSingle(), cx = r.ReadSingle();
                float ay = r.ReadSingle(), by = r.ReadSingle(), cy = r.ReadSingle();
                /** Same winding as the points; read back the way they were written */
                lo.faces[face].texture = (short)texture;
                lo.faces[face].texA = new Vector2(ax, ay);
                lo.faces[face].texB = new Vector2(bx, by);
                lo.faces[face].texC = new Vector2(cx, cy);
            }
        }
    }

    /** One atlas for everything: each texture at its own column (three by three copies of itself,
     * so a scrolled texture never shows a seam), then the flat colours under them. */
    void BuildPalette() {
        // Maps the packed RGB key to a palette position, so faces with the same colour share one
        // texel; colour (1, 2, 3) has key 0x010203.
        var index = new Dictionary<int, int>();
        var palette = new List<Color32>();
        foreach (var lo in loadouts)
            foreach (var face in lo.faces) {
                var c = face.color;
                int key = c.r << 16 | c.g << 8 | c.b;
                if (index.ContainsKey(key)) continue;
                index[key] = palette.Count;
                palette.Add(c);
            }
        int textureWidth = 0, textureHeight = 0;
        foreach (var t in textures) {
            // Textures sit side by side, each three widths wide: widths 64 and 32 give blockX 0
            // and 192, and a strip 288 wide.
            t.blockX = textureWidth;
            textureWidth += t.width * 3;
            textureHeight = Mathf.Max(textureHeight, t.height * 3);
        }
        // The width is at least 1, at least the texture strip, and otherwise holds up to 1024
        // colours per row. A 288 strip with 1500 colours gives width 1024 and two palette rows.
        int width = Mathf.Max(1, Mathf.Max(textureWidth, Mathf.Min(palette.Count, 1024)));
        int rows = Mathf.Max(1, (palette.Count + width - 1) / width);
        int height = textureHeight + rows;
        atlasWidth = width;
        atlasHeight = height;
        var pixels = new Color32[width * height];
        // Each texture is copied into a three by three grid of itself, starting at its blockX and
        // at the top of the atlas.
        foreach (var t in textures)
            for (int rowOfBlock = 0; rowOfBlock < 3; rowOfBlock++)
                for (int colOfBlock = 0; colOfBlock < 3; colOfBlock++)
                    for (int row = 0; row < t.height; row++)
                        Array.Copy(t.pixels, row * t.width, pixels,
                            (rowOfBlock * t.height + row) * width + t.blockX + colOfBlock * t.width, t.width);
        // Palette entries fill the rows under the tallest texture block, left to right.
        for (int i = 0; i < palette.Count; i++) pixels[(textureHeight + i / width) * width + i % width] = palette[i];
        this.palette = new Texture2D(width, height, TextureFormat.RGBA32, false);
        this.palette.name = "texOsrsPalette";
        this.palette.filterMode = FilterMode.Point;
        this.palette.wrapMode = TextureWrapMode.Clamp;
        this.palette.SetPixels32(pixels);
        // Uploads without mipmaps and drops the CPU copy of the pixels, so SetPixels32 cannot be
        // used on this texture afterwards.
        this.palette.Apply(false, true);
        /** Each face reads the center of its colour's texel. */
        foreach (var lo in loadouts)
            for (int i = 0; i < lo.faces.Length; i++) {
                var c = lo.faces[i].color;
                int p = index[c.r << 16 | c.g << 8 | c.b];
                // With width 1024, textureHeight 192 and height 194, colour 1030 sits at column 6
                // of row 1, so u = 6.5 / 1024 and v = 193.5 / 194.
                lo.faces[i].uv = new Vector2((p % width + 0.5f) / width, (textureHeight + p / width + 0.5f) / height);
            }
    }

    /**
     * How far a texture has scrolled at this time, as a fraction of its size. One period is
     * the texture's size times 20 ms divided by its speed.
     */
    public static Vector2 TextureScroll(OsrsTexture t, float seconds) {
        if (t.speed == 0 || t.direction < 1 || t.direction > 4) return Vector2.zero;
        /** directions 1 and 3 scroll v, 2 and 4 scroll u */
        bool vertical = t.direction == 1 || t.direction == 3;
        // A height of 64 at speed 2 gives a span of 0.64 s; at 0.16 s d is 0.25, and direction 1
        // turns that into 0.75.
        float span = (vertical ? t.height : t.width) * 0.02f / t.speed;
        float d = Mathf.Repeat(seconds, span) / span;      /** 0..1 */
        if (t.direction == 1 || t.direction == 2) d = Mathf.Repeat(-d, 1f);  /** these two run backwards */
        return vertical ? new Vector2(0, d) : new Vector2(d, 0);
    }

    /// <summary>
    /// Sums a·(b×c) over the faces, which is six times the enclosed volume for a closed
    /// outward-wound surface. The points are negated on every axis, as the pose code does, and that
    /// negation flips the sign of each term.
    /// </summary>
    static float SignedVolume(OsrsLoadout lo) {
        double volume = 0;
        foreach (var f in lo.faces) {
            if (f.part != 0) continue;   /** only part 0 counts */
            var a = new Vector3(-lo.x[f.a], -lo.y[f.a], -lo.z[f.a]);
            var b = new Vector3(-lo.x[f.b], -lo.y[f.b], -lo.z[f.b]);
            var c = new Vector3(-lo.x[f.c], -lo.y[f.c], -lo.z[f.c]);
            volume += Vector3.Dot(a, Vector3.Cross(b, c));
        }
        return (float)volume;
    }
}
}
