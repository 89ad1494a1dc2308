/*
 * Draws a single line of text inside the item's Size box, with horizontal and vertical alignment,
 * an optional offset drop shadow and an optional sine pulse of its alpha. The font is stored by
 * name and only turned into a SpriteFont by Reset, so Draw shows nothing until Reset has run with
 * a non-empty name. Text comes from m_Text unless a pooled StringFormat has been taken through
 * GetFormat. In that case the formatter's string is drawn instead until Shutdown returns it to the
 * pool. All appearance settings round-trip through Save and Load as named PropertyNode children.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LorvoTec.Hud
{
    public class HudText : HudItem
    {
        public enum HAlign
        {
            Left,
            Centre,
            Right
        };

        public enum VAlign
        {
            Top,
            Centre,
            Bottom
        };
        
        public HudText()
        {
            m_FontName = "";
            m_Text = "Text";

            m_ShadowOffset = new Vector2(2,2);
            m_DropShadow = false;
            m_ShadowColour = new Vector4(0,0,0,1);

            m_Pulse = false;
            m_PulseAmplitude = 0.5f;
            m_PulseFrequency = 1.0f;
            m_TimeAcc = 0;
        }

        public SpriteFont GetFont()
        {
            return m_Font;
        }

        /// <summary>
        /// Takes a formatter from the shared pool on first use and keeps it. From then on Draw
        /// renders its contents instead of Text, and Shutdown gives it back.
        /// </summary>
        public StringFormat GetFormat()
        {
            if (m_StringFormat == null)
            {
                m_StringFormat = StringFormat.Pool.Allocate();
            }
            return m_StringFormat;
        }


        public string Font
        {
            get { return m_FontName; }
            set { m_FontName = value; }
        }

        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public HAlign Horizontal
        {
            get { return m_HAlign; }
            set { m_HAlign = value; }
        }

        public VAlign Vertical
        {
            get { return m_VAlign; }
            set { m_VAlign = value; }
        }

        public bool DropShadow
        {
            get { return m_DropShadow; }
            set { m_DropShadow = value; }
        }

        public Vector2 ShadowOffset
        {
            get { return m_ShadowOffset; }
            set { m_ShadowOffset = value; }
        }

        /// <summary>
        /// Stored as a 0..1 float vector: the setter divides each byte channel by 255, so a Color
        /// with A 128 gives an alpha of about 0.502.
        /// </summary>
        public Color ShadowColour
        {
            get { return new Color(m_ShadowColour); }
            set
            {
                Color col = value;
                m_ShadowColour = new Vector4((float)col.R / 255.0f, (float)col.G / 255.0f, (float)col.B / 255.0f, (float)col.A / 255.0f);
            }
        }

        public bool Pulse
        {
            get { return m_Pulse; }
            set { m_Pulse = value; }
        }

        public float PulseAmplitude
        {
            get { return m_PulseAmplitude; }
            set { m_PulseAmplitude = value; }
        }

        public float PulseFrequency
        {
            get { return m_PulseFrequency; }
            set { m_PulseFrequency = value; }
        }

        /// <summary>
        /// Copies every setting except the resolved font, the formatter and the pulse timer; call
        /// Reset afterwards to load the font.
        /// </summary>
        public override void CopyDataFrom(HudItem Source)
        {
            base.CopyDataFrom(Source);

            m_Text = ((HudText)Source).Text;
            m_FontName = ((HudText)Source).Font;
            m_DropShadow = ((HudText)Source).DropShadow;
            m_ShadowOffset = ((HudText)Source).ShadowOffset;
            m_ShadowColour = ((HudText)Source).m_ShadowColour;
            m_HAlign = ((HudText)Source).m_HAlign;
            m_VAlign = ((HudText)Source).m_VAlign;
            m_Pulse = ((HudText)Source).m_Pulse;
            m_PulseAmplitude = ((HudText)Source).m_PulseAmplitude;
            m_PulseFrequency = ((HudText)Source).m_PulseFrequency;
        }

        /// <summary>
        /// Looks up the font by name; an empty name leaves any earlier font in place.
        /// </summary>
        public override void Reset(HudPage Page)
        {
            if (m_FontName != "")
            {
                m_Font = FontManager.GetInstance().Font(m_FontName);
            }
        }

        public override void Save(PropertyNode Parent)
        {
            base.Save(Parent);

            Parent.AddStringChild("FontName", m_FontName);
            Parent.AddStringChild("Text", m_Text);
            Parent.AddStringChild("HAlign", m_HAlign.ToString());
            Parent.AddStringChild("VAlign", m_VAlign.ToString());
            Parent.AddBoolChild("DropShadow", m_DropShadow);

            PropertyNode ShadowOffset = new PropertyNode();
            ShadowOffset.SetName("ShadowOffset");
            ShadowOffset.SetVector2(m_ShadowOffset);
            Parent.AddChild(ShadowOffset);

            PropertyNode ShadowCol = new PropertyNode();
            ShadowCol.SetName("ShadowColour");
            // Saved through the ShadowColour property, so the float vector is converted back to a
            // byte Color.
            ShadowCol.SetColor(ShadowColour);
            Parent.AddChild(ShadowCol);

            Parent.AddBoolChild("Pulse", m_Pulse);
            Parent.AddFloatChild("PulseAmplitude", m_PulseAmplitude);
            Parent.AddFloatChild("PulseFrequency", m_PulseFrequency);
        }

        public override void Load(PropertyNode Parent)
        {
            base.Load(Parent);

            PropertyNode Prop = Parent.FindChildByName("FontName");
            if (Prop != null)
            {
                m_FontName = Prop.GetString();
            }
            Prop = Parent.FindChildByName("Text");
            if (Prop != null)
            {
                m_Text = Prop.GetString();
            }
            Prop = Parent.FindChildByName("HAlign");
            if (Prop != null)
            {
                // Enum.Parse throws on a name that is not an HAlign member, so a bad value stops
                // the load.
                m_HAlign = (HAlign)Enum.Parse(typeof(HAlign), Prop.GetString());
            }
            Prop = Parent.FindChildByName("VAlign");
            if (Prop != null)
            {
                m_VAlign = (VAlign)Enum.Parse(typeof(VAlign), Prop.GetString());
            }
            Prop = Parent.FindChildByName("DropShadow");
            if (Prop != null)
            {
                m_DropShadow = Prop.GetBool();
            }
            Prop = Parent.FindChildByName("ShadowOffset");
            if (Prop != null)
            {
                m_ShadowOffset = Prop.GetVector2();
            }
            Prop = Parent.FindChildByName("ShadowColour");
            if (Prop != null)
            {
                ShadowColour = Prop.GetColor();
            }
            Prop = Parent.FindChildByName("Pulse");
            if (Prop != null)
            {
                m_Pulse = Prop.GetBool();
            }
            Prop = Parent.FindChildByName("PulseAmplitude");
            if (Prop != null)
            {
                m_PulseAmplitude = Prop.GetFloat();
            }
            Prop = Parent.FindChildByName("PulseFrequency");
            if (Prop != null)
            {
                m_PulseFrequency = Prop.GetFloat();
            }
        }

        /// <summary>
        /// The timer only advances while pulsing, so turning Pulse off freezes the phase where it
        /// was.
        /// </summary>
        public override void Update(float fDeltaTime)
        {
            if (m_Pulse)
            {
                m_TimeAcc += fDeltaTime;
            }
            base.Update(fDeltaTime);
        }

        public override void Draw(SpriteBatch Batch, float Alpha)
        {
            if (m_Font != null)
            {
                Vector2 TextSize = new Vector2(0,0);
                float fAlphaMod = 0.0f;

                if (m_Pulse)
                {
                    // The sine argument grows by PulseFrequency * 3.14 per second, so one cycle
                    // takes about 2 / PulseFrequency seconds. With frequency 1 and amplitude 0.5,
                    // fAlphaMod swings between -0.5 and 0.5.
                    float fSinVal = m_TimeAcc * m_PulseFrequency * 3.14f;
                    fAlphaMod = ((float)Math.Sin(fSinVal) * m_PulseAmplitude);
                }

                // The string measured here is the same one drawn below, so the alignment matches
                // the text actually shown.
                if (m_StringFormat == null)
                {
                    TextSize = m_Font.MeasureString(m_Text);
                }
                else
                {
                    TextSize = m_Font.MeasureString(m_StringFormat.c_str());
                }
                Vector2 DrawPos = Position;
                switch (m_HAlign)
                {
                    case HAlign.Right:
                        {
                            DrawPos.X += Size.X - TextSize.X;
                            break;
                        }
                    case HAlign.Centre:
                        {
                            DrawPos.X += (Size.X * 0.5f) - (TextSize.X * 0.5f);
                            break;
                        }
                }
                switch (m_VAlign)
                {
                    case VAlign.Bottom:
                        {
                            DrawPos.Y += Size.Y - TextSize.Y;
                            break;
                        }
                    case VAlign.Centre:
                        {
                            DrawPos.Y += (Size.Y * 0.5f) - (TextSize.Y * 0.5f);
                            break;
                        }
                }

                Vector4 ShadowColour;
                if (m_DropShadow)
                {
                    ShadowColour = m_ShadowColour;
                    // The shadow pulses the same way, then is scaled by the fade and by the text
                    // colour's unpulsed alpha.
                    ShadowColour.W = MathHelper.Clamp(ShadowColour.W * (1.0f + fAlphaMod), 0, 1);
                    ShadowColour.W *= Alpha * m_Colour.W;
                        
                    if (m_StringFormat == null)
                    {
                        Batch.DrawString(m_Font, m_Text, DrawPos+m_ShadowOffset, new Color(ShadowColour));
                    }
                    else
                    {
                        Batch.DrawString(m_Font, m_StringFormat.c_str(), DrawPos+m_ShadowOffset, new Color(ShadowColour));
                    }
                }
                Vector4 Colour = m_Colour;
                // At a base alpha of 1, the positive half of the pulse is clamped away. The text
                // sits at full opacity for half the cycle and dips to 0.5 at amplitude 0.5. The
                // fade Alpha is applied after the clamp.
                Colour.W = MathHelper.Clamp(Colour.W * (1.0f + fAlphaMod), 0, 1);
                Colour.W *= Alpha;
                if (m_StringFormat == null)
                {
                    Batch.DrawString(m_Font, m_Text, DrawPos, new Color(Colour));
                }
                else
                {
                    Batch.DrawString(m_Font, m_StringFormat.c_str(), DrawPos, new Color(Colour));
                }
            }
        }

        /// <summary>
        /// Releases the pooled formatter if one was taken and clears the reference, so a second
        /// call does nothing and Draw returns to m_Text.
        /// </summary>
        public override void Shutdown()
        {
            if (m_StringFormat != null)
            {
                StringFormat.Pool.Release(m_StringFormat);
            }
            m_StringFormat = null;
        }

        string m_FontName;
        protected SpriteFont m_Font;
        protected string m_Text;
        protected StringFormat m_StringFormat;

        bool m_Pulse;
        float m_PulseAmplitude;
        float m_PulseFrequency;
        float m_TimeAcc;

        /// <summary>
        /// Left and Top by default, as the zero values of their enums.
        /// </summary>
        HAlign m_HAlign;
        VAlign m_VAlign;

        protected bool m_DropShadow;
        protected Vector2 m_ShadowOffset;
        protected Vector4 m_ShadowColour;
    }
}
