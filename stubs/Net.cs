// Stand-in for XNA Net's packet reader and writer, over BinaryReader/BinaryWriter.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Unlike XNA's, this writer has no Vector, Matrix or Color overloads.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public PacketReader(Stream stream) : base(stream)
        {
        }
    }
}
