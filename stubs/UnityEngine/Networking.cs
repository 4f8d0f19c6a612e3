// Stand-in for UNet (UnityEngine.Networking): a single process that is both server and client,
// and a writer/reader pair that really serializes. GameObjects travel as instance IDs.
using System.IO;
using System.Linq;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// Starts true, so callers see a running server unless internal code clears it; in UNet it
        /// is false until a server is started.
        /// </summary>
        public static bool active { get; internal set; } = true;
    }

    public class NetworkMessage
    {
        public NetworkReader reader;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public byte[] ToArray() => stream.ToArray();
        public void Write(byte v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        public void Write(bool v) => w.Write(v);
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        public void Write(GameObject v) => w.Write(v ? v.GetInstanceID() : 0);
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data)); }
        public byte ReadByte() => r.ReadByte();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        public GameObject ReadGameObject()
        {
            int id = r.ReadInt32();
            return id == 0 ? null : Engine.objects.FirstOrDefault(g => g.GetInstanceID() == id);
        }
    }
}
