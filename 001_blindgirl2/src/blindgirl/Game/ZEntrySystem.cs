/*
 * Runs a small pooled sprite effect whose entries drift at a set velocity, wobble sideways by
 * noise, shrink and fade over three time units. AddZEntry takes entries from a static pool shared
 * by every system. Update moves and expires them, Draw emits one quad per entry into an EntityDraw
 * bucket, and Shutdown returns all live entries to the pool.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace blindgirl
{
    namespace Game
    {
        class ZEntry
        {
            public Vector2 Pos;
            public float Life;
            public float LifeMax;
            public float fSeed;

            /// <summary>
            /// Fades in over the first 0.2 of life and out linearly after that. With LifeMax 3,
            /// Life 2.9 gives 0.5 × 2.9/3 ≈ 0.48, and Life 1.5 gives 1 × 0.5 = 0.5.
            /// </summary>
            public float Alpha
            {
                get
                {
                    float blend = Math.Min((LifeMax - Life) / 0.2f, 1f);
                    blend *= Life / LifeMax;
                    return blend;
                }
            }
        }

        class ZEntrySystem
        {
            static LorvoTec.PoolAllocator<ZEntry> ZEntryAllocator = new LorvoTec.PoolAllocator<ZEntry>(64, 32);

            List<ZEntry> m_ZList;
            List<ZEntry> m_ZListRemove;
            static LorvoTec.Noise ZNoise = new LorvoTec.Noise();
            int m_DrawType;
            Vector2 m_StaticVel;
            float m_Scale;
            float m_XNoiseScale;

            public ZEntrySystem()
            {
                m_ZList = new List<ZEntry>();
                m_ZListRemove = new List<ZEntry>();
                m_Scale = 1.0f;
                m_XNoiseScale = 0.3f;
                m_StaticVel = new Vector2(0, 1.0f);

                m_DrawType = (int)EntityDrawType.Z;
            }

            public void SetStaticVel(Vector2 vel) { m_StaticVel = vel; }
            public void SetXNoiseScale(float ns) { m_XNoiseScale = ns; }
            public void SetDrawType(int t) { m_DrawType = t; }

            public void Update(float fTime)
            {
                // Expired entries are gathered into a second list, because removing from m_ZList
                // inside this loop would break the enumeration.
                foreach (ZEntry e in m_ZList)
                {
                    e.Pos += m_StaticVel * fTime;

                    e.Life -= fTime;
                    if (e.Life < 0)
                    {
                        m_ZListRemove.Add(e);
                    }
                }

                foreach (ZEntry r in m_ZListRemove)
                {
                    m_ZList.Remove(r);
                    ZEntryAllocator.Release(r);
                }
                m_ZListRemove.Clear();
            }

            public void Shutdown()
            {
                foreach (ZEntry r in m_ZList)
                {
                    ZEntryAllocator.Release(r);
                }
                m_ZList.Clear();
            }

            public void AddZEntry(Vector2 Position)
            {
                ZEntry e = ZEntryAllocator.Allocate();
                e.Pos = Position;
                e.Life = 3;
                e.LifeMax = 3;

                // Per-entry phase taken from the spawn position, so entries spawned at different
                // positions wobble out of step.
                e.fSeed = Math.Abs(ZNoise.Sample(1000 + Position.X * 3.14f + Position.Y) * 6.28f);   

                m_ZList.Add(e);
            }
            
            public void Draw(EntityDraw Sink, Vector4 col)
            {
                foreach (ZEntry e in m_ZList)
                {
                    // col is a struct copy, so overwriting its alpha for each entry leaves the
                    // caller's value unchanged.
                    col.W = e.Alpha;
                    // The sideways offset samples noise along the remaining life. The size runs
                    // from 0.4 at spawn down to 0.1 at expiry.
                    Sink.AddBucketQuad(
                        e.Pos + new Vector2(ZNoise.Sample((e.Life * 2) + e.fSeed) * m_XNoiseScale, 0),
                        new Vector2(0, 1),
                        0.1f + 0.1f * e.Life,
                        m_DrawType,
                        new Color(col)
                    );
                }
            }
        }
    }
}
