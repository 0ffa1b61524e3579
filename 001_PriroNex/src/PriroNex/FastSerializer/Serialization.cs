using System.IO;
using System.Text;

namespace FastSerializer
{
    /// <summary>
    /// Writes the binary .btn data: numbers and booleans as raw little-endian values, strings behind an
    /// ObjType tag (nullType, or stringType followed by the length-prefixed UTF-8 text).
    /// </summary>
    public class SerializationWriter : BinaryWriter
    {
        public SerializationWriter(Stream stream) : base(stream, Encoding.UTF8, true) { }

        public override void Write(string value)
        {
            if (value == null)
            {
                Write((byte)ObjType.nullType);
                return;
            }
            Write((byte)ObjType.stringType);
            base.Write(value);
        }
    }

    /// <summary>Reads what SerializationWriter wrote.</summary>
    public class SerializationReader : BinaryReader
    {
        public SerializationReader(Stream stream) : base(stream, Encoding.UTF8) { }

        public override string ReadString()
        {
            ObjType type = (ObjType)ReadByte();
            if (type == ObjType.nullType)
                return null;
            if (type != ObjType.stringType)
                throw new InvalidDataException("String expected, found " + type);
            return base.ReadString();
        }
    }
}
