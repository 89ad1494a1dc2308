// Data files: stands in for the game's XNA content pipeline extension (the writer side of LorvoTec.PropertyDocReader).
// A PropertyDoc XML file becomes an .xnb holding the range-coded bytes of PropertyDoc.SaveBinary();
// a file whose root element is <SpriteSheet> is read back as a LorvoTec.SpriteSheet instead.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using LorvoTec;

[assembly: InternalsVisibleTo("tests")]

namespace ContentTool
{
    static class DataWriter
    {
        public static void Build(string xmlFile, string xnbFile)
        {
            PropertyDoc doc = new PropertyDoc();
            using (XmlTextReader reader = new XmlTextReader(xmlFile))
            {
                reader.XmlResolver = null;
                doc.DoLoad(reader);
            }
            if (doc.GetRoot() == null)
                throw new InvalidDataException("no root element");
            CheckText(doc.GetRoot());

            string typeReader = doc.GetRoot().GetName() == "SpriteSheet"
                ? "LorvoTec.SpriteSheetReader, LorvoTec"
                : "LorvoTec.PropertyDocReader, LorvoTec";
            byte[] data = doc.SaveBinary();

            MemoryStream body = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8, true))
            {
                writer.Write7BitEncodedInt(1);      // type readers
                writer.Write(typeReader);
                writer.Write(0);                    // reader version
                writer.Write7BitEncodedInt(0);      // shared resources
                writer.Write7BitEncodedInt(1);      // the object: reader index + 1
                writer.Write(data.Length);
                writer.Write(data);
            }

            using (BinaryWriter writer = new BinaryWriter(File.Create(xnbFile)))
            {
                writer.Write(Encoding.ASCII.GetBytes("XNB"));
                writer.Write((byte)'d');            // DesktopGL
                writer.Write((byte)5);              // XNA 4.0 format
                writer.Write((byte)0);              // Reach, not compressed
                writer.Write((int)(10 + body.Length));
                body.WriteTo(writer.BaseStream);
            }
        }

        // The binary form holds only ASCII 32..126 (PropertyNode.CodeString); anything else would decode as garbage.
        static void CheckText(PropertyNode node)
        {
            foreach (string s in new string[] { node.GetName(), node.GetString() })
            {
                if (s == null)
                    continue;
                foreach (char c in s)
                {
                    if (c < 32 || c > 126)
                        throw new InvalidDataException("<" + node.GetName() + ">: character " + (int)c + " is outside ASCII 32..126");
                }
            }
            foreach (PropertyNode child in node.Children())
                CheckText(child);
        }
    }
}
