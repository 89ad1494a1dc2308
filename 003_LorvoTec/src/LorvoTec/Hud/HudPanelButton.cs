/*
 * HUD panel that acts as a button with a second, "activated" texture region. The activated flag is
 * either set from outside or, with AutoActivate, polled in every Update from a gamepad button and
 * optionally a thumbstick. UV corners are stored as fractions of the activated texture's size, and
 * a pixel source rectangle is recomputed whenever the texture or the corners change. Reset looks
 * up the texture by name, and Save and Load round-trip the settings through PropertyNode children.
 * In stick mode, Draw shows the base panel with the activated texture on top, shifted by the stick
 * reading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;


namespace LorvoTec.Hud
{
    public class HudPanelButton : HudPanel
    {
        public string TextureActivated
        {
            get { return m_TextureNameActivated; }
            set { m_TextureNameActivated = value; }
        }

        /// <summary>
        /// The getter and setter work in pixels, while storage is normalised. With a 256x128
        /// texture, setting (64,32) stores (0.25,0.25). Before any texture is assigned the size is
        /// (1,1), so the value is stored unchanged.
        /// </summary>
        public Vector2 UVTopLeftActivated
        {
            get { return m_TextureSizeActivated * m_UVTLActivated; }
            set
            {
                m_UVTLActivated = value / m_TextureSizeActivated;
                CalcRectActivated();
            }
        }

        public Vector2 UVBottomRightActivated
        {
            get { return m_TextureSizeActivated * m_UVBRActivated; }
            set
            {
                m_UVBRActivated = value / m_TextureSizeActivated;
                CalcRectActivated();
            }
        }

        public bool Activated
        {
            get { return m_Activated; }
            set { m_Activated = value; }
        }

        public bool AutoActivate
        {
            get { return m_AutoActivate; }
            set { m_AutoActivate = value; }
        }

        public Buttons AutoButton
        {
            get { return m_AutoButton; }
            set { m_AutoButton = value; }
        }

        public HudPanelButtonStickEnum AutoStick
        {
            get { return m_AutoStick; }
            set { m_AutoStick = value; }
        }


        String m_TextureNameActivated;

        Vector2 m_UVTLActivated;
        Vector2 m_UVBRActivated;

        Texture2D m_TextureActivated;
        Vector2 m_TextureSizeActivated;
        Rectangle m_SrcRectActivated;

        bool m_Activated;
        bool m_AutoActivate;
        Buttons m_AutoButton;
        HudPanelButtonStickEnum m_AutoStick;
        /// <summary>
        /// This holds the last stick reading from Update, and Draw uses it to offset the activated
        /// image.
        /// </summary>
        Vector2 m_AutoStickDir;


        public HudPanelButton() : base()
        {
            m_TextureNameActivated = "";
            m_TextureSizeActivated = new Vector2(1f, 1f);
            m_UVTLActivated = new Vector2(0, 0);
            m_UVBRActivated = new Vector2(1f, 1f);

            m_AutoActivate = false;
            m_AutoButton = Buttons.Back;
            m_AutoStick = HudPanelButtonStickEnum.None;
            m_AutoStickDir = new Vector2(0, 0);

            // -1 means input is read from the combined or master pads rather than from one pad
            // index.
            m_InputIndex = -1;
        }

        int m_InputIndex;
        public override void SetInputIndex(int i)
        {
            m_InputIndex = i;

            base.SetInputIndex(i);
        }

        /// <summary>
        /// Source must be a HudPanelButton, or the cast throws. The texture name, normalised
        /// corners and auto-activation settings are copied, but the texture object, the source
        /// rectangle and the Activated flag are not; Reset loads the texture later.
        /// </summary>
        public override void CopyDataFrom(HudItem Source)
        {
            base.CopyDataFrom(Source);

            HudPanelButton From = (HudPanelButton)Source;

            m_TextureNameActivated = From.TextureActivated;

            m_UVTLActivated = From.m_UVTLActivated;
            m_UVBRActivated = From.m_UVBRActivated;

            m_AutoActivate = From.m_AutoActivate;
            m_AutoButton = From.m_AutoButton;
            m_AutoStick = From.m_AutoStick;
        }

        /// <summary>
        /// Converts the normalised corners to a pixel position and size, truncated to integers.
        /// With a 256x128 texture, TL (0.25,0.25) and BR (0.75,1) give tl (64,32) and br (192,128),
        /// so the rectangle is (64,32,128,96).
        /// </summary>
        void CalcRectActivated()
        {
            Vector2 tlpos = m_UVTLActivated * m_TextureSizeActivated;
            Vector2 brpos = m_UVBRActivated * m_TextureSizeActivated;
            brpos -= tlpos;

            m_SrcRectActivated = new Rectangle((int)tlpos.X, (int)tlpos.Y, (int)brpos.X, (int)brpos.Y);
        }

        /// <summary>
        /// tex must be non-null because its Width and Height are read immediately.
        /// </summary>
        public void SetTextureActivated(Texture2D tex)
        {
            m_TextureActivated = tex;
            m_TextureSizeActivated = new Vector2((float)m_TextureActivated.Width, (float)m_TextureActivated.Height);
            CalcRectActivated();
        }

        /// <summary>
        /// A null or empty name, or a failed lookup, leaves the previous texture, size and
        /// rectangle in place.
        /// </summary>
        public override void Reset(HudPage Page)
        {
            base.Reset(Page);

            if (m_TextureNameActivated != null)
            {
                if (m_TextureNameActivated != "")
                {
                    m_TextureActivated = TextureManager.GetInstance().Texture(m_TextureNameActivated);

                    if (m_TextureActivated != null)
                    {
                        m_TextureSizeActivated = new Vector2((float)m_TextureActivated.Width, (float)m_TextureActivated.Height);
                        CalcRectActivated();
                    }
                }
            }
        }

        /// <summary>
        /// The corners are written in normalised form, and the enums are written as their names so
        /// that Load can parse them back.
        /// </summary>
        public override void Save(PropertyNode Parent)
        {
            base.Save(Parent);

            Parent.AddStringChild("TextureNameActivated", m_TextureNameActivated);

            PropertyNode Child = new PropertyNode();
            Child.SetName("UVTLActivated");
            Child.SetVector2(m_UVTLActivated);
            Parent.AddChild(Child);

            Child = new PropertyNode();
            Child.SetName("UVBRActivated");
            Child.SetVector2(m_UVBRActivated);
            Parent.AddChild(Child);

            Parent.AddBoolChild("Activated", m_Activated);
            Parent.AddBoolChild("AutoActivate", m_AutoActivate);
            Parent.AddStringChild("AutoButton", m_AutoButton.ToString());

            Parent.AddStringChild("AutoStick", m_AutoStick.ToString());
        }

        /// <summary>
        /// Missing children keep their current values. The source rectangle is not recomputed here;
        /// Reset recomputes it once the texture is found.
        /// </summary>
        public override void Load(PropertyNode Parent)
        {
            base.Load(Parent);

            PropertyNode Search = Parent.FindChildByName("TextureNameActivated");

            if (Search != null)
            {
                m_TextureNameActivated = Search.GetString();
            }

            Search = Parent.FindChildByName("UVTLActivated");

            if (Search != null)
            {
                m_UVTLActivated = Search.GetVector2();
            }

            Search = Parent.FindChildByName("UVBRActivated");

            if (Search != null)
            {
                m_UVBRActivated = Search.GetVector2();
            }

            Search = Parent.FindChildByName("Activated");

            if (Search != null)
            {
                m_Activated = Search.GetBool();
            }

            Search = Parent.FindChildByName("AutoActivate");

            if (Search != null)
            {
                m_AutoActivate = Search.GetBool();
            }

            Search = Parent.FindChildByName("AutoButton");

            if (Search != null)
            {
                // Parsing is case-sensitive, and a name that is not a member of the enum throws.
                m_AutoButton = (Buttons)Enum.Parse(typeof(Buttons), Search.GetString(), false);
            }

            Search = Parent.FindChildByName("AutoStick");

            if (Search != null)
            {
                m_AutoStick = (HudPanelButtonStickEnum)Enum.Parse(typeof(HudPanelButtonStickEnum), Search.GetString(), false);
            }
        }

        /// <summary>
        /// Without AutoActivate, Activated keeps whatever was set from outside. With it, the button
        /// state is taken first, and a stick deflection above 0.2 can only force it true. A reading
        /// of (0.1,0.15) has length about 0.18 and does not activate.
        /// </summary>
        public override void Update(float fDeltaTime)
        {
            if (m_AutoActivate)
            {
                if (m_InputIndex == -1)
                {
                    m_Activated = InputManager.GetInstance().TotalIsButtonDown(m_AutoButton);
                }
                else
                {
                    m_Activated = InputManager.GetInstance().DirectPadState(m_InputIndex).CurState.IsButtonDown(m_AutoButton);
                }

                if (m_AutoStick != HudPanelButtonStickEnum.None)
                {
                    m_AutoStickDir = StickReading();

                    if (m_AutoStickDir.Length() > 0.2)
                    {
                        m_Activated = true;
                    }
                }
            }
        }

        /// <summary>
        /// With index -1, the left stick uses the combined reading while the right stick reads the
        /// master pad. With a pad index, both sticks come from that pad. Any value other than Left
        /// reads the right stick.
        /// </summary>
        private Vector2 StickReading()
        {
            if (m_InputIndex == -1)
            {
                if (m_AutoStick == HudPanelButtonStickEnum.Left)
                {
                    return InputManager.GetInstance().TotalStickLeft();
                }
                else
                {
                    GamePadState State = InputManager.GetInstance().DirectPadStateMaster().CurState;
                    return State.ThumbSticks.Right;
                }
            }
            else
            {
                InputPlayer ip = InputManager.GetInstance().DirectPadState(m_InputIndex);

                if (m_AutoStick == HudPanelButtonStickEnum.Left)
                {
                    return ip.CurState.ThumbSticks.Left;
                }
                else
                {
                    return ip.CurState.ThumbSticks.Right;
                }
            }
        }

        /// <summary>
        /// Without a stick, the activated image replaces the base panel, and nothing is drawn if
        /// that texture is missing. With a stick, the base is always drawn, and the activated image
        /// is drawn over it.
        /// </summary>
        public override void Draw(SpriteBatch Batch, float Alpha)
        {
            if (m_AutoStick == HudPanelButtonStickEnum.None)
            {
                if (m_Activated)
                {
                    if (m_TextureActivated != null)
                    {
                        Vector4 col = m_Colour;
                        col.W *= Alpha;
                        Batch.Draw(m_TextureActivated, Rect, m_SrcRectActivated, new Color(col));
                    }
                }
                else
                {
                    base.Draw(Batch, Alpha);
                }
            }
            else
            {
                base.Draw(Batch, Alpha);

                if (m_TextureActivated != null)
                {
                    Vector4 col = m_Colour;
                    col.W *= Alpha;
                    // One unit of deflection moves the image an eighth of the panel width on both
                    // axes. Y is negated because stick up is positive while screen Y grows
                    // downward. Example: Size.X 64 and stick (1,0.5) give an offset of (8,-4).
                    Vector2 diff = m_AutoStickDir * Size.X * 0.125f;

                    Rectangle r = Rect;
                    r.Offset((int)diff.X, -(int)diff.Y);
                    Batch.Draw(m_TextureActivated, r, m_SrcRectActivated, new Color(col));
                }
            }
        }
    }
}
