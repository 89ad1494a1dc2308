/*
 * Defines a base world entity and props that fade in when the wave simulation reaches them. Entity
 * keeps a position, the GameWorld given to Init and an optional definition whose tile position
 * Reset converts to world space, so SetDef and Init must both run before Reset. EntityProp
 * registers a WaveSampler in Init and unregisters it in Shutdown. Each Update moves the sampler to
 * the prop, weighs its result by a sensitivity vector and turns that into alpha, which Draw emits
 * as one quad per draw part. EntityLinkTrigger adds an animated door gated by the player's
 * distance, and EntityPropDecal builds its part from a decal definition.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

using waveroom;

namespace blindgirl.Game
{
    /// <summary>
    /// Pairs an EntityDrawType value, stored as int, with the quad size handed to the draw sink.
    /// </summary>
    struct EntityPropDrawPart
    {
        public int DrawType;
        public float DrawSize;

        public EntityPropDrawPart(int Type, float Size)
        {
            DrawType = Type;
            DrawSize = Size;
        }
    }

    class Entity
    {
        protected Vector2 m_Position;
        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        protected GameWorld m_World;
        protected WaveEntityDef m_Def;

        public void SetDef(WaveEntityDef def)
        {
            m_Def = def;
        }

        /// <summary>
        /// Without a definition the position is left as it was set.
        /// </summary>
        public virtual void Reset()
        {
            if (m_Def != null)
            {
                m_Position = m_World.Space.TileToWorld(m_Def.TilePosition);
            }
        }

        public virtual void ReadData(SaveData Data) { }

        public virtual void Init(GameWorld World)
        {
            m_World = World;
        }

        public virtual void Shutdown(GameWorld World) { }
        public virtual void Update(float fTime) { }
        public virtual void UpdateSample(Texture2D tex) { }
        public virtual void Draw(EntityDraw sink) { }
        public virtual void Debug_Draw(SpriteBatch batch) { }
    }

    class EntityProp : Entity
    {
        private WaveSampler m_Sampler;
        protected float m_SensorThreshold;
        protected float m_Alpha;
        protected Vector4 m_Sensitivity;
        protected PropAlphaMode m_AlphaMode;
        private Timer m_SustainTimer;
        protected Vector2 m_Direction;
        protected float m_AlphaMult;

        protected List<EntityPropDrawPart> m_DrawParts;

        /// <summary>
        /// Defaults: sensitivity ignores the fourth sample channel, and the sensor threshold is
        /// 0.01.
        /// </summary>
        public EntityProp()
        {
            m_Sensitivity = new Vector4(1, 1, 1, 0);
            m_Sampler = new WaveSampler();
            m_DrawParts = new List<EntityPropDrawPart>();
            // Runs the sustain timer to its end at once, so Sustain mode does not start in its
            // hold phase.
            m_SustainTimer = new Timer(1);
            m_SustainTimer.Update(1);
            m_Direction = new Vector2(0, 1);
            m_AlphaMult = 1;
            m_SensorThreshold = 0.01f;
        }

        protected void AddPart(EntityPropDrawPart part)
        {
            m_DrawParts.Add(part);
        }

        /// <summary>
        /// Registering lets the world fill the sampler's SampleResult, and Shutdown must undo it.
        /// </summary>
        public override void Init(GameWorld World)
        {
            World.RegisterSampler(m_Sampler);
            base.Init(World);
        }

        public override void Shutdown(GameWorld World)
        {
            World.UnregisterSampler(m_Sampler);
            m_World = null;
        }

        public override void Update(float fTime)
        {
            m_Sampler.SamplePos = m_Position;

            // Volume is the magnitude of the weighted channel sum; e.g. result (0.2, -0.5, 0, 0)
            // with sensitivity (1,1,1,0) gives |-0.3| = 0.3.
            float Volume = Vector4.Dot(m_Sampler.SampleResult, m_Sensitivity);
            Volume = Volume < 0 ? -Volume : Volume;

            // Always has no case here, so its alpha stays as set, and Draw shows it opaque outside
            // the bloom pass.
            switch (m_AlphaMode)
            {
                // Alpha jumps up to any louder volume, capped at 1.2, then decays by 0.5 per
                // second; e.g. a 0.6 peak fades out in 1.2 seconds.
                case PropAlphaMode.Normal:
                    if (m_Alpha < Volume)
                    {
                        m_Alpha = MathHelper.Clamp(Volume, 0, 1.2f);
                    }


                    if (m_Alpha > 0)
                    {
                        m_Alpha -= fTime * 0.5f;
                    }
                    else
                    {
                        m_Alpha = 0;
                    }

                    m_Alpha = MathHelper.Clamp(m_Alpha, 0, 1.2f);
                    break;
                // Any volume above the threshold restarts a one-second hold. During the hold alpha
                // climbs by 50 × volume per second, and after it alpha decays at 0.5 per second.
                case PropAlphaMode.Sustain:
                    if (Volume > m_SensorThreshold)
                    {
                        m_SustainTimer = new Timer(1.0f);
                    }

                    m_SustainTimer.Update(fTime);

                    if (!m_SustainTimer.IsFinished())
                    {
                        m_Alpha += fTime * 50 * Volume;
                        m_Alpha = MathHelper.Clamp(m_Alpha, 0, 1.2f);
                    }
                    else
                    {
                        if (m_Alpha > 0)
                        {
                            m_Alpha -= fTime * 0.5f;
                        }
                        else
                        {
                            m_Alpha = 0;
                        }
                    }

                    break;
            }

            base.Update(fTime);
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }

        /// <summary>
        /// Alpha above 1, up to the 1.2 cap, only shows in the bloom pass, which uses alpha minus
        /// 0.7; e.g. alpha 1.2 gives 0.5 in bloom, while the normal pass clamps it to 1.
        /// </summary>
        public override void Draw(EntityDraw sink)
        {
            // alpha
            float alpha = MathHelper.Clamp(m_Alpha, 0, 1);

            if (sink.Bloom)
            {
                alpha = MathHelper.Clamp(m_Alpha - 0.7f, 0, 1);
            }
            else if (m_AlphaMode == PropAlphaMode.Always)
            {
                alpha = 1;
            }

            alpha *= m_AlphaMult;

            // construct final color
            Color c = Color.White;
            // Only the alpha byte changes and the colour stays white; e.g. alpha 0.5 gives A =
            // 127.
            c.A = (byte)(255.0f * alpha);

            foreach (EntityPropDrawPart part in m_DrawParts)
            {
                sink.AddBucketQuad(m_Position, m_Direction, part.DrawSize, part.DrawType, c);
            }

            base.Draw(sink);
        }
    }

    /// <summary>
    /// Door prop in Sustain mode whose visibility is also scaled by m_AlphaMult from an activation
    /// timer that depends on the player's AI target distance.
    /// </summary>
    class EntityLinkTrigger : EntityProp
    {
        bool m_Active;
        Timer m_ActiveTimer;

        // animation stuff
        private float m_FrameFrac;
        private float m_FrameCount;

        public EntityLinkTrigger( Vector2 pos, bool Active)
        {
            m_Active = Active;
            m_ActiveTimer = new Timer(1);
            m_Position = pos;

            m_AlphaMode = PropAlphaMode.Sustain;

            // anims
            m_FrameFrac = 0;
            m_Sensitivity = new Vector4(10, 2, 1, 0);

            // get tex
            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/door_map");
            // The door sheet's column count sets where the animation frame wraps.
            m_FrameCount = sheet.WidthCount;

            AddPart(new EntityPropDrawPart((int)EntityDrawType.RoomDoorNormal, 1.5f));
            AddPart(new EntityPropDrawPart((int)EntityDrawType.RoomDoor, 1.5f));
        }

        public override void Update(float fTime)
        {
            m_ActiveTimer.Update(fTime);

            // anim!
            m_FrameFrac += fTime * 4.0f;
            while (m_FrameFrac > m_FrameCount)
            {
                m_FrameFrac -= m_FrameCount;
            }

            Vector2 diff = GameMain.Inst.PlayerContext.AITarget - m_Position;
            float len = diff.LengthSquared();
            diff.Normalize();

            // len is the squared distance, so this tests for the target being within 2 world
            // units.
            if (len < 4.0f)
            {
                // While the target stays near a trigger that is not yet active, the two-second
                // timer restarts every frame and keeps the multiplier near zero. Once the target
                // has been away, the trigger stays active and the fade can run.
                if (!m_Active)
                {
                    m_ActiveTimer = new Timer(2);
                }
            }
            else
            {
                m_Active = true;
            }

            m_AlphaMult = m_ActiveTimer.Progress();

            base.Update(fTime);
        }

        /// <summary>
        /// Matches EntityProp.Draw but passes the animation frame and skips the base call, so the
        /// parts are not emitted a second time.
        /// </summary>
        public override void Draw(EntityDraw sink)
        {
            // alpha
            float alpha = MathHelper.Clamp(m_Alpha, 0, 1);

            if (sink.Bloom)
            {
                alpha = MathHelper.Clamp(m_Alpha - 0.7f, 0, 1);
            }
            else if (m_AlphaMode == PropAlphaMode.Always)
            {
                alpha = 1;
            }

            alpha *= m_AlphaMult;

            // construct final color
            Color c = Color.White;
            c.A = (byte)(255.0f * alpha);

            foreach (EntityPropDrawPart part in m_DrawParts)
            {
                sink.AddBucketQuad(m_Position, m_Direction, part.DrawSize, part.DrawType, c, (int)m_FrameFrac);
            }
        }

    }

    /// <summary>
    /// Decal whose alpha mode and draw kind are fixed at construction, while its orientation and
    /// size come from its definition at Reset.
    /// </summary>
    class EntityPropDecal : EntityProp
    {
        private int m_DrawID;

        public EntityPropDecal(PropAlphaMode mode, int DrawID)
        {
            m_AlphaMode = mode;
            m_DrawID = DrawID;
        }

        /// <summary>
        /// m_Def must be a WaveEntityDecalDef. Rotation in degrees becomes the direction (sin,
        /// cos), so 0° gives (0,1) and 90° gives (1,0). The part size is half the definition size
        /// converted to world units.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            WaveEntityDecalDef def = (WaveEntityDecalDef)m_Def;

            float dir = def.Rotation;
            dir = dir * 3.14159f / 180;
            m_Direction = new Vector2((float)Math.Sin(dir), (float)Math.Cos(dir));
            Vector2 v = m_World.Space.TileToWorldSize(new Vector2(def.Size, def.Size));

            AddPart(new EntityPropDrawPart(m_DrawID, v.X * 0.5f));
        }
    } 
}
