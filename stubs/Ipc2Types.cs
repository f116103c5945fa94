// Stand-in for the maker's Ixvera.Proglibs.Ipc2 library (no registry serves it):
// the message buffer, the proxy and stub contracts and the marshallers of the built-in types.

using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    public class ByteStream
    {
        private readonly MemoryStream mStream;

        internal ByteStream(MemoryStream stream)
        {
            mStream = stream;
            Writer = new BinaryWriter(stream);
            Reader = new BinaryReader(stream);
        }

        public BinaryWriter Writer { get; }
        public BinaryReader Reader { get; }

        internal byte[] ToArray()
        {
            return mStream.ToArray();
        }
    }

    public interface IProxy
    {
        int StubId { get; }
        void IncreaseReferenceCount();
        void ReleaseReferences();
    }

    public interface IStub
    {
        int Id { get; }
        object Key { get; }
        ByteStream Receive(ByteStream data, ConnectionHandler ch);
        void IncreaseReferenceCount();
        int DecreaseReferenceCount(int amount);
    }

    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return sizeof(int);
        }

        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    public static class ByteMarshaller
    {
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return sizeof(bool);
        }

        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    // A string travels as its UTF-8 byte count and bytes; null as the count -1.
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return sizeof(int) + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            if (value == null)
            {
                toSend.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }
}
