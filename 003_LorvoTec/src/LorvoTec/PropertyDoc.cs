/*
 * Holds a tree of PropertyNode values and moves it between XML files and a compact range-coded
 * byte form. Load and DoLoad make the first element found the root, and Save and DoSave write that
 * root back as indented XML. SaveBinary and LoadBinary hand the root to PropertyNode's binary
 * coder. PropertyDocReader rebuilds a document from content data that holds a byte count followed
 * by those bytes.
 */
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework.Content;

namespace LorvoTec
{
	public class PropertyDoc
	{
		private PropertyNode	m_Root;

		public PropertyNode GetRoot()
		{
			return (m_Root);
		}
		public void SetRoot(PropertyNode root)
		{
			m_Root = root;
		}

		public void Load(string Name)	// Load from a file
		{
			XmlTextReader reader = new XmlTextReader(Name);
			if (reader == null)
				return;

			// With no resolver, the reader does not fetch external resources such as DTDs named in
			// the file.
			reader.XmlResolver = null;

			DoLoad(reader);
			reader.Close();
		}

		public void DoLoad(XmlTextReader reader)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					m_Root = PropertyNode.LoadNode(reader);
					break;
				}
			}
		}

		public void Save(string Name)	// Save to filesystem
		{
			XmlTextWriter writer = new XmlTextWriter(Name, null);
			if (writer == null)
				return;

			DoSave(writer);

			writer.Flush();
			writer.Close();
		}

		public void DoSave(XmlTextWriter writer)
		{
			writer.Formatting = Formatting.Indented;

			m_Root.Save(writer);
		}
		public byte[] SaveBinary()
		{
			RangeCoder	Coder	= new RangeCoder(512);
			m_Root.SaveBinary(Coder);
			Coder.Flush();
			return (Coder.FinalBuffer());
		}
		public void LoadBinary(byte[] Data)
		{
			int Size = Data.GetLength(0);

			RangeDecoder	Coder	= new RangeDecoder(Data, (uint)Size);

			m_Root = new PropertyNode();
			m_Root.LoadBinary(Coder);
		}
	}

	internal class PropertyDocReader : ContentTypeReader<PropertyDoc>
	{
		protected override PropertyDoc Read(ContentReader input, PropertyDoc existingInstance)
		{
			int Length = input.ReadInt32();
			byte[] Data = input.ReadBytes(Length);

			PropertyDoc	NewDoc	= new PropertyDoc();
			NewDoc.LoadBinary(Data);

			return (NewDoc);
		}
	}
}
