/*
 * A wall tile that breaks after it is exposed to waves for long enough. Reset builds one wave
 * sampler at the wall and a square collision outline around its tile, registers both with the
 * world, and picks indicator draw types from the wave colour. Update adds the sampler's absolute
 * signal into an accumulator kept in 0..1, which decays once the signal has been absent for the
 * hold time. Crossing 0.9 plays a sound, swaps the map tile for the ground tile and removes the
 * collision shape. Init must precede Reset because it captures the typed definition that Reset
 * reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Collision;

namespace blindgirl.Game
{
    class EntityBreakableWall : Entity
    {
        public EntityBreakableWall()
        {
            m_Samplers = new List<WaveSampler>();
            // While this timer runs after the signal stops, the accumulator neither grows nor
            // shrinks. Update restarts it with 0.01 s whenever a signal is present.
            m_HoldTimer = new LorvoTec.Timer(0.1f);
            m_Destroyed = false;
        }

        private void CreateSamplers()
        {
            Vector2 tilePos = m_World.Space.WorldToTile(this.Position);
            m_NoiseTime = 0f;

            WaveSampler samp = new WaveSampler();
            samp.SamplePos = this.Position;
            samp.SampleMask = m_Definition.WaveColour;
            m_Samplers.Add(samp);
        }

        private void CreateDynamic()
        {
            Vector2 tilePos = m_World.Space.WorldToTile(this.Position);
            
            // The corners sit half a tile out from the tile position along each diagonal. For
            // example, tile (3,4) gives (2.5,3.5), (3.5,3.5), (3.5,4.5) and (2.5,4.5) in tile
            // space, and the four segments below join them into a closed loop.
            Vector2 n0 = m_World.Space.TileToWorld(tilePos + new Vector2(-1,-1) * 0.5f);
            Vector2 n1 = m_World.Space.TileToWorld(tilePos + new Vector2(1,-1) * 0.5f);
            Vector2 n2 = m_World.Space.TileToWorld(tilePos + new Vector2(1,1) * 0.5f);
            Vector2 n3 = m_World.Space.TileToWorld(tilePos + new Vector2(-1,1) * 0.5f);

            m_CollisionShape = new CollisionDynamic2D(CollisionDynamic2DType.SegList);

            m_CollisionShape.SegList.Add(new LineSegment2D(n0, n1));
            m_CollisionShape.SegList.Add(new LineSegment2D(n1, n2));
            m_CollisionShape.SegList.Add(new LineSegment2D(n2, n3));
            m_CollisionShape.SegList.Add(new LineSegment2D(n3, n0));

            m_CollisionShape.FinaliseSegments();
        }

        public override void Reset()
        {
            base.Reset();

            CreateSamplers();
            CreateDynamic();

            foreach (WaveSampler samp in m_Samplers)
            {
                m_World.RegisterSampler(samp);
            }
            m_World.CollisionWorld.AddDynamic(m_CollisionShape);

            // The base indicator is the default. A green component above 0.9 switches to the green
            // set, and a blue component above 0.9 overrides that, so a colour strong in both green
            // and blue uses the blue set.
            m_DrawTypeOff = (int)EntityDrawType.WallBreakIndicator;
            m_DrawTypeOn = (int)EntityDrawType.WallBreakIndicatorOn;

            if (m_Definition.WaveColour.Y > 0.9f)
            {
                m_DrawTypeOff = (int)EntityDrawType.WallBreakIndicatorGreen;
                m_DrawTypeOn = (int)EntityDrawType.WallBreakIndicatorOnGreen;
            }

            if (m_Definition.WaveColour.Z > 0.9f)
            {
                m_DrawTypeOff = (int)EntityDrawType.WallBreakIndicatorBlue;
                m_DrawTypeOn = (int)EntityDrawType.WallBreakIndicatorOnBlue;
            }
        }

        public override void Init(GameWorld World)
        {
            // The typed definition is captured here so that Reset and Draw can read wall-specific
            // fields. The cast expects SetDef to have supplied a breakable-wall definition.
            m_Definition = (waveroom.WaveEntityBreakableWallDef)m_Def;
            base.Init(World);
        }

        /// <summary>
        /// Every sampler is unregistered and the collision shape removed before the world reference
        /// is cleared, because the removal still goes through m_World. The base Shutdown is not
        /// called.
        /// </summary>
        public override void Shutdown(GameWorld World)
        {
            foreach (WaveSampler samp in m_Samplers)
            {
                World.UnregisterSampler(samp);
            }

            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
            m_World = null;
        }

        /// <summary>
        /// Replaces the map tile under the wall with the definition's ground tile and takes the
        /// collision outline out of the collision world.
        /// </summary>
        void DestroyWall()
        {
            Vector2 tilePos = m_World.Space.WorldToTile(this.Position);
            m_World.Map.SetTile((int)tilePos.X, (int)tilePos.Y, m_Definition.GroundTile);
            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
        }

        public override void Update(float fTime)
        {
            m_TimerFade.Update(fTime);
            if (m_Destroyed)
            {
                return;
            }

            // Each sampler's X is summed as an absolute value, so negative wave phases also count
            // as exposure.
            float usedSample = 0f;
            foreach(WaveSampler samp in m_Samplers)
            {
                usedSample += Math.Abs(samp.SampleResult.X);
            }

            // Any signal restarts the short hold timer. Once the signal is gone and the hold runs
            // out, the rate becomes -0.4 per second, so a full accumulator drains in 2.5 s. A
            // steady summed sample of 2 reaches 0.9 in 0.45 s.
            if (usedSample > 0.001f)
            {
                m_HoldTimer = new LorvoTec.Timer(0.01f);
            }
            else
            {
                m_HoldTimer.Update(fTime);

                if (m_HoldTimer.IsFinished())
                {
                    usedSample = -0.4f;
                }
            }

            m_Accumulator += usedSample * fTime;

            // The sound, the tile swap and the fade timer happen only once, because m_Destroyed
            // makes every later Update return early.
            if (m_Accumulator > 0.9f && !m_Destroyed)
            {
                AudioManager.GetInstance().PlayFX("Break");

                DestroyWall();
                m_Destroyed = true;
                m_TimerFade = new Timer(1f);
            }

            // The clamp runs after the break test. It keeps the value in 0..1 for Draw's alpha and
            // stops the decay from going below zero.
            m_Accumulator = MathHelper.Clamp(m_Accumulator, 0f, 1f);
            if (m_Accumulator > 0f)
            {
                // Noise time speeds up as the wall weakens. At accumulator 0.5 it advances at 1 +
                // 0.5 × 14 = 8 times real time.
                m_NoiseTime += fTime * (1f + m_Accumulator * 14.0f);
            }
        }

        public override void Draw(EntityDraw sink)
        {
            if (LorvoTec.Debug.GetInstance().ExternalDebugMode == 2)
            {
                // In debug mode 2, draws a vertical line whose length is 100 times the
                // accumulator, at the position scaled by 10 around (640,360).
                Vector2 dPos = new Vector2(640f, 360f) + m_Position * 10.0f;
                LorvoTec.Debug.GetInstance().AddLine2D(dPos, dPos + new Vector2(0f, m_Accumulator*100.0f), Color.White);
            }


            int drawType = m_DrawTypeOff;
            // Doubling the accumulator makes the indicator fully opaque from accumulator 0.5
            // upward. After the break it switches to the "on" draw type and fades out as the
            // one-second fade timer progresses.
            float alpha =  m_Accumulator * 2.0f;
            alpha = MathHelper.Clamp(alpha, 0f, 1f);

            Vector2 noiseDeform = new Vector2(0f, 0f);
            if (m_Destroyed)
            {
                drawType = m_DrawTypeOn;
                alpha = 1f - m_TimerFade.Progress();
            }
            else
            {
                // The jitter comes from two noise samples, offset by position and advanced by
                // noise time. It is scaled by up to 0.4 at a full accumulator.
                noiseDeform = new Vector2(ms_Noise.Sample(m_Position.X + 64f + m_NoiseTime * 2f), ms_Noise.Sample(m_NoiseTime + m_Position.Y + 64f));
                noiseDeform *= m_Accumulator * 0.4f;
            }
            Vector4 destColour = m_Definition.WaveColour;
            destColour.W = alpha;
            
            sink.AddBucketQuad(m_Position + noiseDeform, new Vector2(0f, 1f), 1f, drawType, new Color(destColour));
            base.Draw(sink);
        }

        private static Noise ms_Noise = new Noise();
        CollisionDynamic2D m_CollisionShape;
        List<WaveSampler> m_Samplers;
        waveroom.WaveEntityBreakableWallDef m_Definition;
        float m_Accumulator;
        LorvoTec.Timer m_HoldTimer;
        
        float m_NoiseTime;

        int m_DrawTypeOff;
        int m_DrawTypeOn;

        private LorvoTec.Timer m_TimerFade;
        bool m_Destroyed;
    }
}
