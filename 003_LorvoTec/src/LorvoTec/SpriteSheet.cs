using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    // A texture atlas: one row per source animation strip, WidthCount columns by
    // HeightCount rows of equal cells. Loaded as content (TextureManager.Sheet).
    //
    // The .xnb holds a PropertyDoc in the same binary form as PropertyDocReader reads:
    //
    //   <SpriteSheet>
    //     <Texture>Textures/blindgirl/girl_map_tex</Texture>   content name of the atlas texture
    //     <WidthCount>8</WidthCount>                           columns (optional: longest row)
    //     <HeightCount>7</HeightCount>                         rows (optional: number of Row nodes)
    //     <Row>
    //       <Name>Textures\blindgirl\blindgirl_default_.tga</Name>
    //       <Count>4</Count>                                   frames used in this row
    //     </Row>
    //     ...
    //   </SpriteSheet>
    public class SpriteSheet
    {
        private Texture2D m_Texture;
        private int m_WidthCount;
        private int m_HeightCount;
        private List<string> m_RowNames;
        private List<int> m_RowCounts;

        public SpriteSheet()
        {
            m_WidthCount = 1;
            m_HeightCount = 1;
            m_RowNames = new List<string>();
            m_RowCounts = new List<int>();
        }

        public Texture2D Texture
        {
            get { return m_Texture; }
        }

        public int WidthCount
        {
            get { return m_WidthCount; }
        }

        public int HeightCount
        {
            get { return m_HeightCount; }
        }

        // Row of a source strip by its name; '/' and '\' match, case is ignored.
        // An unknown name gives row 0.
        public int GetIndex(string srcName)
        {
            string Name = srcName.Replace('/', '\\');
            for (int i = 0; i < m_RowNames.Count; i++)
            {
                if (string.Compare(m_RowNames[i], Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return 0;
        }

        public int RowItemCount(int row)
        {
            if (row < 0 || row >= m_RowCounts.Count)
            {
                return m_WidthCount;
            }
            return m_RowCounts[row];
        }

        internal void Load(PropertyNode Root, ContentManager Content)
        {
            int MaxCount = 0;
            foreach (PropertyNode Child in Root.Children())
            {
                if (Child.GetName() == "Row")
                {
                    string Name = "";
                    int Count = 1;

                    PropertyNode Prop = Child.FindChildByName("Name");
                    if (Prop != null && Prop.GetString() != null)
                    {
                        Name = Prop.GetString().Replace('/', '\\');
                    }

                    Prop = Child.FindChildByName("Count");
                    if (Prop != null)
                    {
                        Count = Prop.GetInt();
                    }

                    m_RowNames.Add(Name);
                    m_RowCounts.Add(Count);
                    MaxCount = Math.Max(MaxCount, Count);
                }
            }

            m_WidthCount = Math.Max(MaxCount, 1);
            m_HeightCount = Math.Max(m_RowNames.Count, 1);

            PropertyNode Node = Root.FindChildByName("WidthCount");
            if (Node != null)
            {
                m_WidthCount = Node.GetInt();
            }

            Node = Root.FindChildByName("HeightCount");
            if (Node != null)
            {
                m_HeightCount = Node.GetInt();
            }

            Node = Root.FindChildByName("Texture");
            if (Node != null)
            {
                m_Texture = Content.Load<Texture2D>(Node.GetString());
            }
        }
    }

    // Found by MonoGame from the reader name in the .xnb: "LorvoTec.SpriteSheetReader, LorvoTec".
    // Data: Int32 length, then that many bytes of PropertyDoc.SaveBinary.
    internal class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            int Length = input.ReadInt32();
            byte[] Data = input.ReadBytes(Length);

            PropertyDoc Doc = new PropertyDoc();
            Doc.LoadBinary(Data);

            SpriteSheet NewSheet = new SpriteSheet();
            NewSheet.Load(Doc.GetRoot(), input.ContentManager);

            return (NewSheet);
        }
    }
}
