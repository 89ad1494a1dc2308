/*
 * Makes a one-tile wall that breaks once enough sound of its colour has reached it. Init takes the
 * breakable-wall definition, so SetDef must come first. Reset places the entity, registers one
 * sampler at its position and adds a square sound-blocking collision shape, and Shutdown removes
 * both. Update adds the sampled intensity to an accumulator that drains in silence. Past 0.9 the
 * wall plays a break effect, swaps its map tile for ground and drops the blocker. Draw shows an
 * indicator whose alpha and shake grow with the accumulator, then fades the broken-state quad over
 * one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace blindgirl.Game
{
    class EntityBreakableWall : Entity
    {
        List<WaveSampler> m_Samplers;
        LorvoTec.Collision.CollisionDynamic2D m_CollisionShape;
        waveroom.WaveEntityBreakableWallDef m_Definition;
        private float m_Accumulator;
        public EntityBreakableWall()
        {
            m_Samplers = new List<WaveSampler>();
            m_HoldTimer = new LorvoTec.Timer(0.1f);
            m_Destroyed = false;
        }

        /// <summary>
        /// Also resets the shake time, so each Reset starts the noise afresh.
        /// </summary>
        void CreateSamplers()
        {
            Vector2 tpos = m_World.Space.WorldToTile(this.Position);
            m_NoiseTime = 0.0f;
            WaveSampler samp = new WaveSampler();
            samp.SamplePos = this.Position;
            m_Samplers.Add(samp);
        }

        /// <summary>
        /// Builds a closed square of four segments, one tile wide, centred on the wall's tile and
        /// converted to world space; e.g. tile (3,4) gives corners (2.5,3.5) to (3.5,4.5) in tile
        /// units.
        /// </summary>
        void CreateDynamic()
        {
            Vector2 tp = m_World.Space.WorldToTile(Position);

            Vector2 tl = (new Vector2(-1.0f, -1.0f)) * 0.5f;
            Vector2 tr = (new Vector2(1.0f, -1.0f)) * 0.5f;
            Vector2 br = (new Vector2(1.0f, 1.0f)) * 0.5f;
            Vector2 bl = (new Vector2(-1.0f, 1.0f)) * 0.5f;

            Vector2 pl = m_World.Space.TileToWorld(tp + tl);
            Vector2 pr = m_World.Space.TileToWorld(tp + tr);
            Vector2 ppr = m_World.Space.TileToWorld(tp + br);
            Vector2 ppl = m_World.Space.TileToWorld(tp + bl);

            m_CollisionShape = new LorvoTec.Collision.CollisionDynamic2D(LorvoTec.Collision.CollisionDynamic2DType.SoundBlocker);
            m_CollisionShape.SegList.Add(new LorvoTec.Collision.LineSegment2D(pl, pr));
            m_CollisionShape.SegList.Add(new LorvoTec.Collision.LineSegment2D(pr, ppr));
            m_CollisionShape.SegList.Add(new LorvoTec.Collision.LineSegment2D(ppr, ppl));
            m_CollisionShape.SegList.Add(new LorvoTec.Collision.LineSegment2D(ppl, pl));
            m_CollisionShape.FinaliseSegments();
        }


        /// <summary>
        /// Sampler and shape are built from m_World here, so Init must already have run.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CreateSamplers();
            CreateDynamic();

            foreach (WaveSampler sampler in m_Samplers)
            {
                m_World.RegisterSampler(sampler);
            }

            m_World.CollisionWorld.AddDynamic(m_CollisionShape);
        }

        public override void Init(GameWorld World)
        {
            // The definition must be a WaveEntityBreakableWallDef.
            m_Definition = (waveroom.WaveEntityBreakableWallDef)m_Def;
            base.Init(World);
        }

        public override void Shutdown(GameWorld World)
        {
            foreach (WaveSampler sampler in m_Samplers)
            {
                World.UnregisterSampler(sampler);
            }

            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
            m_World = null;
        }

        /// <summary>
        /// Truncates the tile coordinates, writes the definition's ground tile there and removes
        /// the blocker, so sound passes through afterwards.
        /// </summary>
        void DestroyWall()
        {
            Vector2 tp = m_World.Space.WorldToTile(Position);
            m_World.Map.SetTile((int)tp.X, (int)tp.Y, m_Definition.GroundTile);
            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
        }

        LorvoTec.Timer m_HoldTimer;
        float m_NoiseTime;
        LorvoTec.Timer m_TimerFade;
        private static LorvoTec.Noise ms_Noise = new LorvoTec.Noise();
        bool m_Destroyed;

        public override void Update(float fTime)
        {
            m_TimerFade.Update(fTime);
            if (m_Destroyed)
            {
                return;
            }

            // Only sound matching the wall colour counts, because each sample is dotted with
            // WaveColour and its magnitude summed.
            float fIntensity = 0.0f;
            //sum the values coming from every sampler
            foreach (WaveSampler samp in m_Samplers)
            {
                //sample out the various elements
                fIntensity += Math.Abs(Vector4.Dot(samp.SampleResult, m_Definition.WaveColour));
            }

            // Any audible sample restarts a 0.01-second hold. Once silence outlasts it, intensity
            // becomes -0.4, so the accumulator drains at 0.4 per second.
            if (fIntensity > 0.001f)
            {
                //keep pushing the wall when it's being sampled
                m_HoldTimer = new LorvoTec.Timer(0.01f);
            }
            else
            {
                //release accumulator when not in use
                m_HoldTimer.Update(fTime);
                if (m_HoldTimer.IsFinished())
                {
                    fIntensity = -0.4f;
                }
            }

            // e.g. a steady intensity of 2 passes 0.9 after 0.45 seconds, and a full accumulator
            // drains to zero in 2.5 seconds.
            m_Accumulator += (fIntensity * fTime);
            if (m_Accumulator > 0.9f && !m_Destroyed)
            {
                LorvoTec.AudioManager.GetInstance().PlayFX("Break");
                DestroyWall();
                m_Destroyed = true;
                m_TimerFade = new LorvoTec.Timer(1.0f);
            }
            // The clamp comes after the break test, so draining stops at 0 and the charge never
            // exceeds 1.
            m_Accumulator = MathHelper.Clamp(m_Accumulator, 0, 1);

            // Shake speed rises from 1× at no charge to 15× at full charge.
            if (m_Accumulator > 0.0f)
            {
                m_NoiseTime += fTime * (1.0f + (m_Accumulator * 14.0f));
            }
        }

        public override void Draw(EntityDraw sink)
        {
            // Debug mode 2 draws a vertical bar 100 × accumulator long at a position scaled from
            // the wall's.
            if (LorvoTec.Debug.GetInstance().ExternalDebugMode == 2)
            {
                Vector2 p = new Vector2(640.0f, 360.0f) + (m_Position * 10.0f);
                LorvoTec.Debug.GetInstance().AddLine2D(p, p + new Vector2(0.0f, m_Accumulator * 100.0f), Color.White);
            }

            int drawType = (int)EntityDrawType.WallBreakIndicator;
            // The indicator reaches full alpha at half charge; e.g. an accumulator of 0.25 gives
            // 0.5.
            float fAlpha = m_Accumulator * 2.0f;
            fAlpha = MathHelper.Clamp(fAlpha, 0.0f, 1.0f);

            Vector2 noise = new Vector2(0.0f, 0.0f);

            // After the break, the lit indicator fades over the one-second timer and stops
            // shaking.
            if (m_Destroyed)
            {
                drawType = (int)EntityDrawType.WallBreakIndicatorOn;
                fAlpha = 1.0f - m_TimerFade.Progress();
            }
            else
            {
                // Each axis samples noise at a different offset so the axes differ, and the offset
                // is scaled by up to 0.4 at full charge.
                noise = new Vector2(ms_Noise.Sample(m_Position.X + 64.0f + m_NoiseTime * 2.0f), ms_Noise.Sample(m_NoiseTime + m_Position.Y + 64.0f));
                noise *= m_Accumulator * 0.4f;
            }

            // Tints with the wall colour, with its alpha replaced by the computed fade.
            Vector4 col = m_Definition.WaveColour;
            col.W = fAlpha;

            sink.AddBucketQuad(m_Position + noise,
                new Vector2(0.0f, 1.0f),
                1.0f,
                drawType,
                new Color(col));
            base.Draw(sink);
        }
    }


}
