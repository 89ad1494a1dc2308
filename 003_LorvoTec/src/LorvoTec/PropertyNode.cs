/*
 * A named tree node whose value is a single string, with typed getters and setters that format
 * ints, floats, vectors, colours and hex int arrays into that string. Load builds a node and its
 * subtree from an XmlReader positioned on an element, and Save writes it back. SaveBinary and
 * LoadBinary walk the tree depth-first with a range coder: name, value, child count, then each
 * child. Both sides must keep this order and the same ranges.
 */
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	public class PropertyNode
	{
		// Arbitrary limits
		private const int RangeStringLen = 1000000;
		private const int MinChar = 32;
		private const int MaxChar = 126;
		private const int RangeChar = 94;
		private const int MaxCharStringLen = RangeStringLen / 2;	// lengths from here on: a string holding MaxChar, its chars coded in MaxChar - MinChar + 1
		private const int MaxChildren = 10000;	

		private List<PropertyNode> 	m_ChildList;
		private string 			m_Name;
		private string 			m_Value;

		public PropertyNode()
		{
			m_ChildList = new List<PropertyNode>();
		}

		public void SetName(string Name)
		{
			m_Name = Name;
		}

		public string GetName()
		{
			return (m_Name);
		}

		public void AddChild(PropertyNode node)
		{
			m_ChildList.Add(node);
		}

		public List<PropertyNode> Children()
		{
			return (m_ChildList);
		}

		public PropertyNode FindChildByName(string ChildName)
		{
			foreach (PropertyNode p in m_ChildList)
			{
				if (ChildName == p.GetName())
					return (p);
			}

			return (null);
		}

		public static PropertyNode LoadNode(XmlReader reader)
		{
			PropertyNode node = new PropertyNode();

			node.Load(reader);

			return (node);
		}

		/// <summary>
		/// Reads the name, then consumes nodes until the end tag with the same name. Nested
		/// elements recurse through LoadNode, which leaves the reader on their own end tag. An
		/// empty element such as &lt;a/&gt; returns at once with a null value, and if several text
		/// nodes appear, the last one wins.
		/// </summary>
		private void Load(XmlReader reader)
		{
			m_Name = reader.Name;

			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					PropertyNode New = LoadNode(reader);
					m_ChildList.Add(New);
					continue;
				}

				if (reader.NodeType == XmlNodeType.Text)
				{
					m_Value = reader.Value;
				}

				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == m_Name)  //if the close tag of the element
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// A node with children writes only its children, so its own value is not written; a leaf
		/// writes a single element holding its value.
		/// </summary>
		public void Save(XmlWriter writer)
		{
			if (m_ChildList.Count > 0)
			{
				writer.WriteStartElement(m_Name);

				foreach (PropertyNode p in m_ChildList)
					p.Save(writer);

				writer.WriteEndElement();
				return;
			}

			writer.WriteElementString(m_Name, m_Value);
		}

		//-----------------------------------------------------------
		//   Binary Format
		//-----------------------------------------------------------
		private void CodeString(string Value, RangeCoder Coder)
		{
			// Writes the length, then each character as its code minus MinChar. If character 126
			// appears, the wider range of 95 is used and the length is stored shifted by
			// MaxCharStringLen, so DecodeString can tell which range follows. For example, "ab"
			// packs 2, then 65 and 66 in range 94, while "a~" packs 500002, then 65 and 94 in
			// range 95. A null value is stored as length zero.
			int Len = 0;
			if (Value != null)
				Len = Value.Length;

			Len = MathsHelp.Min(Len, RangeStringLen);

			uint Range = RangeChar;
			if (Len > 0 && Value.IndexOf((char)MaxChar, 0, Len) >= 0)
				Range = MaxChar - MinChar + 1;

			Coder.Pack((uint)(Range == RangeChar ? Len : MaxCharStringLen + Len), RangeStringLen);

			for (int i=0;i<Len;i++)
			{
				int Num = (int)Value[i];

				Num -= MinChar;
				Coder.Pack((uint)Num, Range);
			}	
		}

		private string DecodeString(RangeDecoder Coder)
		{
			// A stored length of MaxCharStringLen or more marks the wider character range, and
			// subtracting it gives the true length. A null or empty original comes back as an
			// empty string, not null.
			uint Len = Coder.Unpack(RangeStringLen);
			uint Range = RangeChar;
			if (Len >= MaxCharStringLen)
			{
				Len -= MaxCharStringLen;
				Range = MaxChar - MinChar + 1;
			}

			string ret = "";

			for (uint i=0;i<Len;i++)
			{
				int Num = (int)Coder.Unpack(Range);
				Num += MinChar;

				ret += (char)Num;
			}	
			return (ret);
		}

		public void SaveBinary(RangeCoder Coder)
		{
			CodeString(m_Name, Coder);
			CodeString(m_Value, Coder);

			Coder.Pack((uint)m_ChildList.Count, MaxChildren);
			foreach (PropertyNode p in m_ChildList)
			{
				p.SaveBinary(Coder);
			}
		}

		public void LoadBinary(RangeDecoder Coder)
		{
			m_Name = DecodeString(Coder);
			m_Value = DecodeString(Coder);

			int Count = (int)Coder.Unpack(MaxChildren);

			// Decoded children are appended to the existing list, so a node that already has
			// children keeps them and gains more.
			for (int i=0;i<Count;i++)
			{
				PropertyNode New = new PropertyNode();
				New.LoadBinary(Coder);
				m_ChildList.Add(New);
			}
		}
		//-----------------------------------------------------------
		public string GetString()
		{
			return m_Value;
		}

		public void SetString(string val)
		{
			m_Value = val;
		}

		public int GetInt()
		{
			return (int.Parse(m_Value));
		}

		public bool GetBool()
		{
			// True only when the value parses to exactly 1; AddBoolChild stores true as 1 and
			// false as 0.
			return (GetInt()==1);
		}

		public void SetInt(int val)
		{
			SetString(val.ToString());
		}

		public void SetFloat(float val)
		{
			SetString(val.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads eight hex digits per int, so "000000FFFFFFFFFF" parses back to 255 and -1.
		/// Trailing characters short of a full eight are ignored.
		/// </summary>
		public int[] GetIntArray()
		{
			int len = m_Value.Length / 8;

			int[] arr = new int[len];

			for (int i=0;i<len;i++)
			{
				string	Hex = m_Value.Substring(i*8, 8);
				arr[i] = int.Parse(Hex, NumberStyles.AllowHexSpecifier);
			}

			return (arr);
		}

		public void SetIntArray(int[] arr)
		{
			// Each int becomes eight uppercase hex digits, negatives as two's complement, so
			// GetIntArray can split the string at fixed widths.
			string	Build = "";

			foreach (int i in arr)
			{
				Build += string.Format("{0:X8}", i); 
			}

			m_Value = Build;
		}

		public void AddStringChild(string name, string value)
		{
			PropertyNode pn = new PropertyNode();
			pn.SetName(name);
			pn.SetString(value);

			AddChild(pn);
		}

		public void AddIntChild(string name, int value)
		{
			PropertyNode pn = new PropertyNode();
			pn.SetName(name);
			pn.SetInt(value);

			AddChild(pn);
		}

		public void AddFloatChild(string name, float value)
		{
			PropertyNode pn = new PropertyNode();
			pn.SetName(name);
			pn.SetFloat(value);

			AddChild(pn);
		}

		public void AddVector4Child(string name, Vector4 value)
		{
			PropertyNode pn = new PropertyNode();
			pn.SetName(name);
			pn.SetVector4(value);

			AddChild(pn);
		}


		public void AddBoolChild(string name, bool value)
		{
			int	iv = 0;
			if (value)
				iv = 1;

			PropertyNode pn = new PropertyNode();
			pn.SetName(name);
			pn.SetInt(iv);

			AddChild(pn);
		}

		public void SetColor(Color col)
		{
			SetVector4(new Vector4(col.R,col.G,col.B,col.A));
		}

		public void SetVector4(Vector4 vec)
		{
			// Invariant culture keeps the decimal point a dot, so the comma separators stay
			// unambiguous in any locale.
			m_Value = vec.X.ToString(CultureInfo.InvariantCulture) + "," + vec.Y.ToString(CultureInfo.InvariantCulture) + "," + vec.Z.ToString(CultureInfo.InvariantCulture) + "," + vec.W.ToString(CultureInfo.InvariantCulture);
		}

		public void SetVector3(Vector3 vec)
		{
			m_Value = vec.X.ToString(CultureInfo.InvariantCulture) + "," + vec.Y.ToString(CultureInfo.InvariantCulture) + "," + vec.Z.ToString(CultureInfo.InvariantCulture);
		}

		public void SetVector2(Vector2 vec)
		{
			m_Value = vec.X.ToString(CultureInfo.InvariantCulture) + "," + vec.Y.ToString(CultureInfo.InvariantCulture);
		}

		// Parse a previous set array
		private float[] ParseVector()
		{
			// Splits the value at commas into up to four floats and leaves missing parts at zero.
			// "1,2" gives {1,2,0,0}, and an empty value gives all zeros. GetVector2 and GetVector3
			// read only the first components.
			float[] Value = new float[4];

			Value[0] = Value[1] = Value[2] = Value[3] = 0.0f;

			int CurPos = 0;

			string Temp = m_Value;
			while (Temp.Length > 0)
			{
				string Num = Temp;
				int index = Temp.IndexOf(',');
				if (index != -1)
				{
					Num = Temp.Substring(0, index);
					Temp = Temp.Substring(index+1);
				}
				else
				{
					Temp = "";
				}

				Value[CurPos] = float.Parse(Num, CultureInfo.InvariantCulture);
				CurPos++;
			}

			return (Value);
		}

		public Color GetColor()
		{
			float[] Value = ParseVector();

			// Each float is cast straight to a byte, so stored colour parts are expected to be
			// whole numbers from 0 to 255, as SetColor writes them.
			return (new Color((byte)Value[0], (byte)Value[1], (byte)Value[2], (byte)Value[3]));
		}
		public Vector4 GetVector4()
		{
			float[] Value = ParseVector();

			return (new Vector4(Value[0], Value[1], Value[2], Value[3]));
		}

		public Vector3 GetVector3()
		{
			float[] Value = ParseVector();

			return (new Vector3(Value[0], Value[1], Value[2]));
		}

		public Vector2 GetVector2()
		{
			float[] Value = ParseVector();

			return (new Vector2(Value[0], Value[1]));
		}

		public float GetFloat()
		{
			return (float.Parse(m_Value, CultureInfo.InvariantCulture));
		}
	}
}
