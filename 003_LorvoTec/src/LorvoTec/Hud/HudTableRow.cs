/*
 * Describes one HUD table row as an ordered list of items, each carrying a type, text, an integer
 * and a float value, and an optional per-item drawing hook. Rows and items can take a custom draw
 * object whose virtual Draw subclasses override; the base versions draw nothing and return true.
 */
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
            /// <summary>
            /// Colour values stored for custom drawers to use; nothing shown here reads them.
            /// </summary>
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

            /// <summary>
            /// Index must be in 0..Count-1, or the List indexer throws ArgumentOutOfRangeException.
            /// </summary>
            public HudTableRowItem GetItem(int Index)
            {
                return m_Items[Index];
            }
        }
    }
}
