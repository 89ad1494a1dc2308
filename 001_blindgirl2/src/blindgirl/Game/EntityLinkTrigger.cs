/*
 * Defines a draw-part record and a door prop that fades in once the target has moved away, and
 * that cycles through a sprite-sheet row. Each Update advances the frame counter and measures the
 * target's squared distance. It can restart the fade timer, then sets the alpha multiplier from
 * the timer's progress before the base update. Draw turns alpha into a white colour and emits one
 * quad per added part.
 */
using System;
using Microsoft.Xna.Framework;
using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
    /// <summary>
    /// Pairs a draw type, stored as an int, with a quad size.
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


    class EntityLinkTrigger : EntityProp
    {
        bool m_Active;
        Timer m_ActiveTimer;
        float m_FrameFrac;
        float m_FrameCount;

        public EntityLinkTrigger(Vector2 pos,bool Active) 
        {
            m_Active = Active;
            m_ActiveTimer = new Timer(1.0f);
        
            m_Position = pos;
            m_AlphaMode = PropAlphaMode.Sustain;
            m_FrameFrac = 0.0f;

            m_Sensitivity = new Vector4(10, 2, 4, 0);


            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/door_map");
            // The frame count is the sheet's horizontal cell count, and m_FrameFrac wraps within
            // it.
            m_FrameCount = sheet.WidthCount;

            AddPart(new EntityPropDrawPart((int)EntityDrawType.RoomDoorNormal, 1.5f));
            AddPart(new EntityPropDrawPart((int)EntityDrawType.RoomDoor, 1.5f));
        }

        public override void Update(float fTime)
        {
            m_ActiveTimer.Update(fTime);
            // Advances 4 frames per second; with 8 frames, a value of 9.5 wraps to 1.5.
            m_FrameFrac += fTime*4; 
            while (m_FrameFrac > m_FrameCount) m_FrameFrac -= m_FrameCount;


            Vector2 dir;
            float sqDist = m_World.TargetHistory.SqDistanceToTarget(m_Position,out dir);
            // Comparing squared distance with 2*2 avoids a square root, so the target counts as
            // near within 2 units.
            if (sqDist < 2.0f * 2.0f)
            {
                // While the trigger is inactive and the target is near, the 2-second timer
                // restarts every frame, holding the fade at its start. Once the target leaves,
                // m_Active stays true and the timer runs out.
                if (!m_Active)
                {
                    m_ActiveTimer = new Timer(2.0f);
                }
            }
            else
            {
                m_Active = true;
            }

            m_AlphaMult = m_ActiveTimer.Progress();
            base.Update(fTime);
        }

        public override void Draw(EntityDraw sink)
        {
            float atest = MathHelper.Clamp(m_Alpha, 0, 1);
            // The bloom pass draws only the part of alpha above 0.7, so 0.9 gives 0.2; Always mode
            // ignores alpha.
            if (sink.Bloom) atest = MathHelper.Clamp(m_Alpha - 0.7f, 0, 1);
            else if (m_AlphaMode == PropAlphaMode.Always) atest = 1.0f;

            atest *= m_AlphaMult;
            Color c = Color.White;
            c.A = (byte)(255 * atest);

            foreach (EntityPropDrawPart part in m_DrawParts)
            {
                // The cast truncates the frame fraction to a whole sprite cell index.
                sink.AddBucketQuad(m_Position, m_Direction, part.DrawSize, part.DrawType, c,(int)m_FrameFrac);
            }
        }
    }
}
