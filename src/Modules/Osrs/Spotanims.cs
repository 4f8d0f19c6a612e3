/*
 * Reads morph animations from a binary file and samples them in time. Each record keeps shared
 * triangle indices and per-corner colors. Each of its frames carries a full copy of every vertex
 * position and one opacity byte per face. Frames run back to back, so each start is the sum of
 * earlier durations, and the total is kept as seconds.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace OldSchoolRain.Modules.Osrs;

// animacao de morph do OSRS (spotanims). Cada frame guarda as posicoes dos
// vertices, a opacidade por face e a duracao
public class OsrsSpotanimFrame
{
    public float start;
    public float seconds;
    public Vector3[] vertices;
    public byte[] opacity;
}

public class OsrsSpotanim
{
    public string name;
    public int id;
    public int[] faceA;
    public int[] faceB;
    public int[] faceC;
    public Color32[] colors; // por canto de face
    public OsrsSpotanimFrame[] frames;
    public float seconds;
    public Bounds bounds;
    public int FaceCount => faceA.Length;

    /// <summary>
    /// Finds the frame i that holds time, the next frame j and the blend fraction t. Example: two
    /// frames at 0 and 0.1 s, each lasting 0.1 s, time 0.15 with loop gives i=1, j=0 (wrapping) and
    /// t=0.5. Without loop, j=i and t=0, so the last frame holds.
    /// </summary>
    public void Sample(float time, bool loop, out int i, out int j, out float t)
    {
        int n = frames.Length;
        if (loop && seconds > 0f) time = Mathf.Repeat(time, seconds);
        i = 0;
        while (i < n - 1 && time >= frames[i + 1].start) i++;
        j = i + 1 < n ? i + 1 : loop ? 0 : i;
        OsrsSpotanimFrame f = frames[i];
        t = j != i && f.seconds > 0f ? Mathf.Clamp01((time - f.start) / f.seconds) : 0f;
    }
}

public static class OsrsSpotanimData
{
    public static System.Collections.Generic.Dictionary<string, OsrsSpotanim> Read(string path)
    {
        var result = new System.Collections.Generic.Dictionary<string, OsrsSpotanim>();
        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "OSSP")
                throw new InvalidDataException("arquivo de spotanims invalido: " + path);
            int version = reader.ReadByte();
            if (version != 1)
                throw new InvalidDataException("versao de spotanims nao suportada: " + version);
            // The count is a single byte, so a file holds at most 255 records.
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                var spotanim = ReadSpotanim(reader);
                // A repeated name overwrites the earlier record.
                result[spotanim.name] = spotanim;
            }
        }
        return result;
    }

    private static OsrsSpotanim ReadSpotanim(BinaryReader reader)
    {
        var s = new OsrsSpotanim();
        int nameLength = reader.ReadByte();
        s.name = Encoding.ASCII.GetString(reader.ReadBytes(nameLength));
        s.id = reader.ReadUInt16();
        int vertexCount = reader.ReadUInt16();
        int faceCount = reader.ReadUInt16();
        int frameCount = reader.ReadUInt16();

        s.faceA = new int[faceCount];
        s.faceB = new int[faceCount];
        s.faceC = new int[faceCount];
        // Three colors per face, one per corner, at index face*3 + corner.
        s.colors = new Color32[faceCount * 3];
        for (int i = 0; i < faceCount; i++)
        {
            s.faceA[i] = reader.ReadUInt16();
            s.faceB[i] = reader.ReadUInt16();
            s.faceC[i] = reader.ReadUInt16();
            for (int c = 0; c < 3; c++)
                s.colors[i * 3 + c] = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 0xff);
        }

        s.frames = new OsrsSpotanimFrame[frameCount];
        float start = 0f;
        bool hasBounds = false;
        for (int f = 0; f < frameCount; f++)
        {
            // Each stored duration unit is 0.02 s, so 5 units last 0.1 s. The running start makes
            // frames play back to back.
            var frame = new OsrsSpotanimFrame { start = start, seconds = reader.ReadUInt16() * 0.02f };
            start += frame.seconds;
            frame.vertices = new Vector3[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                var value = new Vector3(reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16());
                frame.vertices[i] = value;
                // The bounds enclose every vertex of every frame. They are seeded from the first
                // vertex so the origin isn't pulled in.
                if (!hasBounds)
                {
                    s.bounds = new Bounds(value, Vector3.zero);
                    hasBounds = true;
                }
                else s.bounds.Encapsulate(value);
            }
            // One opacity byte per face, read after the frame's vertices.
            frame.opacity = reader.ReadBytes(faceCount);
            s.frames[f] = frame;
        }
        s.seconds = start;
        return s;
    }
}
