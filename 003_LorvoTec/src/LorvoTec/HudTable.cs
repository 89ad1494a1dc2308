using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LorvoTec
{
    namespace Hud
    {
        public class HudTableRowCustomDraw
        {
            public Vector4 Col;
            public Vector4 sCol;
            public virtual bool Draw(HudTableRow Row, Vector2 Pos, Vector2 Dim, SpriteBatch Batch, float Alpha)
            {
                return true;
            }
        }

        public class HudTableRowItemCustomDraw
        {
            public virtual bool Draw(HudTableRowItem RowItem, Vector2 Pos, Vector2 Dim, SpriteBatch Batch, Vector4 Col)
            {
                return true;
            }
        }

        public struct HudTableColumn
        {
            string m_Header;
            int m_Width;
            HudText.HAlign m_HeaderAlignment;
            HudText.HAlign m_Alignment;
            
            public string Header { get { return m_Header; } set { m_Header = value; } }
            public int Width { get { return m_Width; } set { m_Width = value; } }
            public HudText.HAlign HeaderAlignment { get { return m_HeaderAlignment; } set { m_HeaderAlignment = value; } }
            public HudText.HAlign Alignment { get { return m_Alignment; } set { m_Alignment = value; } }

            public void Save(PropertyNode Parent)
            {
                Parent.AddStringChild("HeaderAlignment", m_HeaderAlignment.ToString());
                Parent.AddStringChild("Alignment", m_Alignment.ToString());
                Parent.AddStringChild("Header", m_Header);
                Parent.AddIntChild("Width", m_Width);
            }

            public void Load(PropertyNode Parent)
            {
                PropertyNode Child = Parent.FindChildByName("Header");
                if (Child != null)
                    m_Header = Child.GetString();

                Child = Parent.FindChildByName("Alignment");
                if(Child != null)
                    m_Alignment = (HudText.HAlign)Enum.Parse(typeof(HudText.HAlign), Child.GetString());

                Child = Parent.FindChildByName("HeaderAlignment");
                if (Child != null)
                    m_HeaderAlignment = (HudText.HAlign)Enum.Parse(typeof(HudText.HAlign), Child.GetString());

                Child = Parent.FindChildByName("Width");
                if (Child != null)
                    m_Width = Child.GetInt();
            }
        }

        public class HudTableRowItem
        {
            public HudTableRowItemType Type;
            public string Text;
            public int iValue;
            public float fValue; 
            public HudTableRowItemCustomDraw CustomDraw;
        }

        public class HudTableRow
        {
            List<HudTableRowItem> m_Items;
            HudTableRowCustomDraw m_CustomDraw;

            public HudTableRowCustomDraw CustomDraw { get { return m_CustomDraw; } set { m_CustomDraw = value; } }

            public HudTableRow()
            {
                m_Items = new List<HudTableRowItem>();
            }

            public int Count { get { return m_Items.Count; } }

            public void AddItem(HudTableRowItem item)
            {
                m_Items.Add(item);
            }

            public HudTableRowItem GetItem(int Index)
            {
                return m_Items[Index];
            }
        }
    }
}
