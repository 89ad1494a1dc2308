/*
 * Describes one table column's width, alignments and optional header text, and copies them to and
 * from a property tree by child name. Alignments are stored as enum names. Load is a mutating
 * struct method, so calling it on a copy leaves the original unchanged.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace LorvoTec.Hud
{
    public struct HudTableColumn
    {
        public float Width;
        public HudText.HAlign Alignment;
        public string Header;
        public HudText.HAlign HeaderAlignment;

        public void Save(PropertyNode Parent)
        {
            Parent.AddFloatChild("Width", Width);
            Parent.AddStringChild("Alignment", Alignment.ToString());
            // A null header writes no child, so a later Load keeps whatever Header the struct
            // already held.
            if (Header != null)
            {
                Parent.AddStringChild("Header", Header);
            }
            Parent.AddStringChild("HeaderAlignment", HeaderAlignment.ToString());
        }

        public void Load(PropertyNode Parent)
        {
            PropertyNode Prop;
            Prop = Parent.FindChildByName("Width");
            if (Prop != null)
            {
                Width = Prop.GetFloat();
            }
            Prop = Parent.FindChildByName("Alignment");
            if (Prop != null)
            {
                // Enum.Parse throws if the stored text is not a member name.
                Alignment = (HudText.HAlign)Enum.Parse(typeof(HudText.HAlign), Prop.GetString());
            }
            Prop = Parent.FindChildByName("Header");
            if (Prop != null)
            {
                Header = Prop.GetString();
            }
            Prop = Parent.FindChildByName("HeaderAlignment");
            if (Prop != null)
            {
                HeaderAlignment = (HudText.HAlign)Enum.Parse(typeof(HudText.HAlign), Prop.GetString());
            }
        }
    }
}
