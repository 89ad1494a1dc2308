/*
 * Draws a HUD table: an optional header line in its own font, then one line per row, with each
 * row's items placed into columns by position. It uses the text colour, drop shadow and pooled
 * string formatter inherited from HudText. Column layout, header font name and cell spacing are
 * saved to and loaded from PropertyNode trees. Rows are set in code through Rows and are neither
 * saved nor copied. Reset must run before drawing, since it resolves both the body font (through
 * the base class) and the header font; with neither font set, Draw shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LorvoTec.Hud
{
    public class HudTable : HudText
    {
        /// <summary>
        /// Font name from layout data, resolved into m_HeaderFont by Reset. If no header font is
        /// ever resolved, the header line is skipped.
        /// </summary>
        string m_HeaderFontName;
        SpriteFont m_HeaderFont;
        List<HudTableColumn> m_Columns;
        List<HudTableRow> m_Rows;
        /// <summary>
        /// Gap added after each column horizontally and after each row vertically; it defaults to 4
        /// by 4.
        /// </summary>
        Vector2 m_CellSpacing;

        public HudTable()
        {
            m_HeaderFontName = "";
            m_Columns = new List<HudTableColumn>();
            m_Rows = new List<HudTableRow>();
            m_CellSpacing = new Vector2(4,4);

            // SeedData is a static switch: while it is true, every new table starts with ten
            // sample rows.
            if (SeedData)
            {
                SeedTest();
            }
        }

        public string HeaderFont
        {
            get { return m_HeaderFontName; }
            set { m_HeaderFontName = value; }
        }

        public List<HudTableColumn> Columns
        {
            get { return m_Columns; }
            set { m_Columns = value; }
        }

        public Vector2 CellSpacing
        {
            get { return m_CellSpacing; }
            set { m_CellSpacing = value; }
        }

        public List<HudTableRow> Rows
        {
            get { return m_Rows; }
            set { m_Rows = value; }
        }

        /// <summary>
        /// Builds one sample row of five items (its 1-based row number, a name, an int, a float and
        /// a time) and appends it.
        /// </summary>
        void AddRow()
        {
            HudTableRow Row = new HudTableRow();
            HudTableRowItem RowItem = new HudTableRowItem();
            RowItem.Type = HudTableRowItemType.Int;
            RowItem.iValue = m_Rows.Count + 1;
            Row.AddItem(RowItem);
            RowItem = new HudTableRowItem();
            RowItem.Type = HudTableRowItemType.Text;
            RowItem.Text = "Some Name";
            Row.AddItem(RowItem);
            RowItem = new HudTableRowItem();
            RowItem.Type = HudTableRowItemType.Int;
            RowItem.iValue = 10000;
            Row.AddItem(RowItem);
            RowItem = new HudTableRowItem();
            RowItem.Type = HudTableRowItemType.Float;
            RowItem.fValue = 100.0f;
            Row.AddItem(RowItem);
            RowItem = new HudTableRowItem();
            RowItem.Type = HudTableRowItemType.Time;
            RowItem.fValue = 100.0f;
            Row.AddItem(RowItem);
            m_Rows.Add(Row);
        }

        public void SeedTest()
        {
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
            AddRow();
        }

        public override void CopyDataFrom(HudItem Source)
        {
            base.CopyDataFrom(Source);

            // Columns from the source are appended to any columns this table already holds rather
            // than replacing them; rows are not copied.
            m_CellSpacing = ((HudTable)Source).m_CellSpacing;
            m_HeaderFontName = ((HudTable)Source).HeaderFont;
            m_Columns.AddRange(((HudTable)Source).Columns);
        }

        public override void Reset(HudPage Page)
        {
            base.Reset(Page);

            // An empty name keeps whatever header font was resolved before.
            if (m_HeaderFontName != "")
            {
                m_HeaderFont = FontManager.GetInstance().Font(m_HeaderFontName);
            }
        }

        public override void Save(PropertyNode Parent)
        {
            base.Save(Parent);

            // Spacing is always written as the two-axis CellSpacingV node; Load also accepts a
            // single float named CellSpacing.
            Parent.AddStringChild("HeaderFontName", m_HeaderFontName);
            PropertyNode CellSpacing = new PropertyNode();
            CellSpacing.SetName("CellSpacingV");
            CellSpacing.SetVector2(m_CellSpacing);
            Parent.AddChild(CellSpacing);

            PropertyNode Columns = new PropertyNode();
            Columns.SetName("Columns");
            foreach (HudTableColumn Column in m_Columns)
            {
                PropertyNode ColNode = new PropertyNode();
                ColNode.SetName("Column");

                Column.Save(ColNode);

                Columns.AddChild(ColNode);
            }
            Parent.AddChild(Columns);
        }

        public override void Load(PropertyNode Parent)
        {
            base.Load(Parent);

            PropertyNode Prop = Parent.FindChildByName("HeaderFontName");
            if (Prop != null)
            {
                m_HeaderFontName = Prop.GetString();
            }
            // A single CellSpacing float sets both axes. CellSpacingV is read after it, so when
            // both are present the vector wins.
            Prop = Parent.FindChildByName("CellSpacing");
            if (Prop != null)
            {
                float spacing = Prop.GetFloat();
                m_CellSpacing = new Vector2(spacing, spacing);
            }
            Prop = Parent.FindChildByName("CellSpacingV");
            if (Prop != null)
            {
                m_CellSpacing = Prop.GetVector2();
            }
            Prop = Parent.FindChildByName("Columns");
            if (Prop != null)
            {
                // Each child becomes a new column appended to m_Columns, so loading into a table
                // that already has columns adds to them.
                foreach (PropertyNode Column in Prop.Children())
                {
                    HudTableColumn Col = new HudTableColumn();
                    Col.Load(Column);
                    m_Columns.Add(Col);
                }
            }
        }

        public override void Draw(SpriteBatch Batch, float Alpha)
        {
            // The body colour's alpha is scaled by the fade Alpha. The shadow's alpha is scaled by
            // both Alpha and the body colour's own alpha, so half-transparent text casts a shadow
            // faded by the same half.
            Vector4 Colour = m_Colour;
            Colour.W *= Alpha;
            Vector4 ShadowColour = m_ShadowColour;
            ShadowColour.W *= Alpha * m_Colour.W;
            
            Vector2 Pos = Position;
            
            bool bDrewHeader;
            float Width = 0;
            // The header pass runs only when a header font is loaded. It also yields Width, the
            // total table width handed to row custom drawers, which otherwise stays 0.
            if (m_HeaderFont != null)
            {
                bDrewHeader = false;

                Vector2 HeaderPos = Pos;
                Vector2 Size = new Vector2(0, 0);
                foreach (HudTableColumn Column in m_Columns)
                {
                    Vector2 ColPos = HeaderPos;
                    // A column without header text still advances HeaderPos, keeping later headers
                    // aligned with their columns.
                    if (Column.Header != null)
                    {
                        bDrewHeader = true;

                        Size = m_HeaderFont.MeasureString(Column.Header);
                        // Left alignment needs no offset, so it has no case here.
                        switch (Column.HeaderAlignment)
                        {
                            case HudText.HAlign.Right:
                                {
                                    ColPos.X += Column.Width - Size.X;
                                    break;
                                }
                            case HudText.HAlign.Centre:
                                {
                                    ColPos.X += (Column.Width * 0.5f) - (Size.X * 0.5f);
                                    break;
                                }
                        }
                        if (DropShadow)
                        {
                            Batch.DrawString(m_HeaderFont, Column.Header, ColPos + m_ShadowOffset, new Color(ShadowColour));
                        }
                        Batch.DrawString(m_HeaderFont, Column.Header, ColPos, new Color(Colour));
                    }
                    
                    HeaderPos.X += Column.Width + m_CellSpacing.X;
                }

                {
                    // The body moves down by one header line height only when at least one header
                    // was drawn; no CellSpacing.Y is added below it.
                    if (bDrewHeader)
                    {
                        Pos.Y += m_HeaderFont.MeasureString("H").Y;
                    }
                }

                // Width sums the column widths and the gaps between them. For columns 100 and 50
                // with spacing 4, HeaderPos ends at Pos.X + 158, and dropping the trailing gap
                // gives 154.
                Width = HeaderPos.X - m_CellSpacing.X - Pos.X;
            }

            if (m_Font != null)
            {
                // Every row is one line high, measured from the letter H, whatever its content.
                float FontHeight = m_Font.MeasureString("H").Y;

                Vector2 Size = new Vector2(0, 0);

                // One pooled StringFormat from HudText is reset and refilled for each cell.
                StringFormat Format = GetFormat();
                foreach (HudTableRow Row in m_Rows)
                {
                    Vector4 CurrCol = Colour;
                    Vector4 CurrShadCol = ShadowColour;
                    // A row custom drawer gets the current colours and the row's area. Returning
                    // false means it has replaced the row: the row is skipped but still takes its
                    // line. Returning true lets the row draw normally, using any colours the
                    // drawer left in Col and sCol.
                    if (Row.CustomDraw != null)
                    {
                        Row.CustomDraw.Col = CurrCol;
                        Row.CustomDraw.sCol = CurrShadCol;
                        if (!Row.CustomDraw.Draw(Row, Pos, new Vector2(Width, FontHeight), Batch, Alpha))
                        {
                            Pos.Y += FontHeight + m_CellSpacing.Y;
                            continue;
                        }
                        CurrCol = Row.CustomDraw.Col;
                        CurrShadCol = Row.CustomDraw.sCol;
                    }
                    Vector2 RowPos = Pos;
                    int RowItemIndex = 0;
                    // Items are matched to columns by index. A row with fewer items stops early,
                    // and items past the last column are never drawn.
                    foreach (HudTableColumn Column in m_Columns)
                    {
                        if (RowItemIndex >= Row.Count)
                        {
                            break;
                        }
                        HudTableRowItem Item = Row.GetItem(RowItemIndex);
                        RowItemIndex++;
                        // Items of type None are skipped unless a cell custom drawer returns true,
                        // because the drawer's return value replaces this default.
                        bool bDrawNormal = Item.Type != HudTableRowItemType.None;
                        if (Item.CustomDraw != null)
                        {
                            bDrawNormal = Item.CustomDraw.Draw(Item, RowPos, new Vector2(Column.Width, FontHeight), Batch, CurrCol);
                        }

                        if (bDrawNormal)
                        {
                            Format.Reset();
                            switch (Item.Type)
                            {
                                case HudTableRowItemType.Text:
                                    {
                                        Format.AddFormatString(Item.Text);
                                        break;
                                    }
                                case HudTableRowItemType.Int:
                                    {
                                        Format.AddFormatInt(Item.iValue,-1);
                                        break;
                                    }
                                case HudTableRowItemType.Float:
                                    {
                                        Format.AddFormatFloat(Item.fValue, 2);
                                        break;
                                    }
                                case HudTableRowItemType.Time:
                                    {
                                        Format.AddFormatTime(Item.fValue, false);
                                        break;
                                    }
                            }
                            Size = m_Font.MeasureString(Format.c_str());

                            Vector2 ColPos = RowPos;
                            switch (Column.Alignment)
                            {
                                case HudText.HAlign.Right:
                                    {
                                        ColPos.X += Column.Width - Size.X;
                                        break;
                                    }
                                case HudText.HAlign.Centre:
                                    {
                                        ColPos.X += (Column.Width * 0.5f) - (Size.X * 0.5f);
                                        break;
                                    }
                            }

                            if (m_DropShadow)
                            {
                                Batch.DrawString(m_Font, Format.c_str(), ColPos + m_ShadowOffset, new Color(CurrShadCol));
                            }
                            Batch.DrawString(m_Font, Format.c_str(), ColPos, new Color(CurrCol));
                        }

                        // Skipped or empty cells still advance to the next column.
                        RowPos.X += Column.Width + m_CellSpacing.X;
                    }

                    Pos.Y += FontHeight + m_CellSpacing.Y;
                }
            }
        }

        public static bool SeedData;
    }
}
