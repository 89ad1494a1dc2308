/*
 * A wave-sensitive prop whose visibility follows a wave sampler that Init registers with the
 * world. Update points the sampler at the prop and turns the absolute X of its result into an
 * alpha according to the alpha mode. Draw emits one quad per draw part with that alpha, treating
 * the bloom pass separately. Subclasses set the sensitivity, mode, direction, threshold and parts.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using LorvoTec;

namespace blindgirl.Game
{
    class EntityProp : Entity
    {
        public EntityProp()
        {
            m_RenderInBloom = true;
            m_Sensitivity = new Vector4(1f, 1f, 1f, 0f);
            m_Sampler = new WaveSampler();
            m_DrawParts = new List<EntityPropDrawPart>();

            // The sustain timer is run to its end immediately, so a new prop starts out fading
            // rather than holding.
            m_SustainTimer = new LorvoTec.Timer(1f);
            m_SustainTimer.Update(1f);
            m_Direction = new Vector2(0f, 1f);
            m_AlphaMult = 1f;
            m_SensorThreshold = 0.01f;
        }

        protected void AddPart(EntityPropDrawPart part)
        {
            m_DrawParts.Add(part);
        }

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
            m_Sampler.SampleMask = m_Sensitivity;
            float newAlpha = m_Sampler.SampleResult.X;
            newAlpha = newAlpha < 0 ? -newAlpha : newAlpha;

            switch(m_AlphaMode)
            {
                // In Normal mode, alpha jumps up to the current sample (capped at 1.2) and then
                // falls by 0.5 per second, so a peak of 1.0 is gone after 2 s.
                case PropAlphaMode.Normal:
                    if (m_Alpha < newAlpha)
                    {
                        m_Alpha = MathHelper.Clamp(newAlpha, 0, 1.2f);
                    }
                    if (m_Alpha > 0)
                    {
                        m_Alpha -= fTime * 0.5f;
                    }
                    else
                    {
                        m_Alpha = 0.0f;
                    }
                    m_Alpha = MathHelper.Clamp(m_Alpha, 0, 1.2f);
                    break;

                // In Sustain mode, any sample above the threshold restarts a 1 s timer. While it
                // runs, alpha climbs by 50 × sample per second, so a sample of 0.02 adds 1 per
                // second. Alpha falls by 0.5 per second only after 1 s without a signal.
                case PropAlphaMode.Sustain:

                    if (newAlpha > m_SensorThreshold)
                    {
                        m_SustainTimer = new LorvoTec.Timer(1f);
                    }

                    m_SustainTimer.Update(fTime);

                    if (!m_SustainTimer.IsFinished())
                    {
                        m_Alpha += fTime * 50f * newAlpha;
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
                            m_Alpha = 0.0f;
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

        public override void Draw(EntityDraw sink)
        {
            // Update lets alpha reach 1.2, but drawing clamps it to 1. In bloom, props with
            // m_RenderInBloom false are skipped and others show only the alpha above 0.5. Always
            // mode draws fully opaque in the normal pass, and m_AlphaMult scales the final value.
            float aFinal = MathHelper.Clamp(m_Alpha, 0f, 1f);
            if (sink.Bloom)
            {
                if (!m_RenderInBloom)
                {
                    return;
                }
                else
                {
                    aFinal = MathHelper.Clamp(m_Alpha - 0.5f, 0f, 1f);
                }
            }
            else
            {
                if (m_AlphaMode == PropAlphaMode.Always)
                {
                    aFinal = 1.0f;
                }
            }

            aFinal *= m_AlphaMult;

            Microsoft.Xna.Framework.Color alphaColor = Microsoft.Xna.Framework.Color.White;
            alphaColor.A = (byte)(255f * aFinal);

            foreach (EntityPropDrawPart part in m_DrawParts)
            {
                sink.AddBucketQuad(m_Position, m_Direction, part.DrawSize, part.DrawType, alphaColor);
            }

            base.Draw(sink);
        }

        WaveSampler m_Sampler;
        protected bool m_RenderInBloom;
        protected float m_SensorThreshold;
        protected float m_Alpha;
        protected Vector4 m_Sensitivity;
        protected PropAlphaMode m_AlphaMode;
        LorvoTec.Timer m_SustainTimer;
        protected Vector2 m_Direction;
        protected float m_AlphaMult;

        protected List<EntityPropDrawPart> m_DrawParts;
    }
}
