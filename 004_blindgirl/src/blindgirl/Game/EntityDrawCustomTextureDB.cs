/*
 * Hands out draw bucket IDs for texture and shader pairs, so every request for the same pair
 * shares one ID and adds to that pair's use count. A new pair creates one bucket in each sink
 * registered at that moment. Sinks must therefore be added with AddSink before FindID is called,
 * because a sink added later never gets the buckets created earlier. Pairs that use the wave
 * shader are also set to additive blend, get the wave space vector and are registered as wave
 * texture buckets.
 */
using System;
using System.Collections.Generic;
using LorvoTec;
using LorvoTec.Reuse;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace blindgirl.Game
{
    /// <summary>
    /// One texture and shader pair with the bucket ID it was given.
    /// </summary>
    class EntityDrawCustomTextureDBEntry
    {
        public String TextureName;
        public String ShaderName;
        public int BucketID;
        public int Count;
    }
    class EntityDrawCustomTextureDB
    {
        /// <summary>
        /// IDs start at EntityDrawType.Max, so custom buckets follow the built-in draw types: the
        /// first new pair gets Max, the next gets Max + 1.
        /// </summary>
        private int m_NextBucketID;
        List<EntityDrawCustomTextureDBEntry> m_Entires;
        List<EntityDraw> m_TargetSinks;
        private Vector4 m_WaveSpace;
        public EntityDrawCustomTextureDB(Vector4 space)
        {
            m_WaveSpace = space;
            m_NextBucketID = (int)EntityDrawType.Max;
            m_Entires = new List<EntityDrawCustomTextureDBEntry>();
            m_TargetSinks = new List<EntityDraw>();
        }

        public void AddSink(EntityDraw sink)
        {
            m_TargetSinks.Add(sink);
        }
        /// <summary>
        /// Matching uses exact, case-sensitive equality on both names.
        /// </summary>
        public int FindID(String Texture, String Shader, BucketBlend blend)
        {
            // Search for a matching entry.
            foreach(EntityDrawCustomTextureDBEntry entry in m_Entires)
            {
                if ((entry.TextureName == Texture) && (entry.ShaderName == Shader))
                {
                    entry.Count++;
                    return entry.BucketID;
                }
            }

            // The texture and shader are looked up once per new pair and shared by the buckets of
            // all sinks.
            Texture2D TargetTexture = TextureManager.GetInstance().Texture(Texture);
            Effect TargetShader = ShaderManager.GetInstance().Shader(Shader);

            bool IsWave = (Shader == "Shaders\\TexturedWave");

            // Not found, create one.
            EntityDrawCustomTextureDBEntry newEntry = new EntityDrawCustomTextureDBEntry();
            newEntry.TextureName = Texture;
            newEntry.ShaderName = Shader;
            newEntry.BucketID = m_NextBucketID++;
            newEntry.Count = 1;

            // Add to the entity draws.
            foreach(EntityDraw sink in m_TargetSinks)
            {
                // Each sink gets its own bucket object with the same ID, so one ID reaches the
                // matching bucket in every sink.
                EntityDraw2DBucket newBucket = new EntityDraw2DBucket(256, newEntry.BucketID);
                newBucket.SetupShader(TargetShader, TargetTexture);
                newBucket.Blend = BucketBlend.Alpha;
                sink.AddBucket(newBucket);
                if (IsWave)
                {
                    newBucket.Blend = BucketBlend.Additive;
                    newBucket.Shader.Parameters["SpriteMap"].SetValue(TargetTexture);
                    newBucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                    sink.AddWaveTextureBucket(newBucket);
                }
            }

            m_Entires.Add(newEntry);

            return newEntry.BucketID;
        }
    }
}
