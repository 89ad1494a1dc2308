using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Reuse;

namespace blindgirl
{
    namespace Game
    {
        class EntityDrawCustomTextureDBEntry
        {
            public string TextureName;
            public string ShaderName;
            public int BucketID;
            public int Count;
        }

        class EntityDrawCustomTextureDB
        {
            int m_NextBucketID;
            Vector4 m_WaveSpace;
            List<EntityDrawCustomTextureDBEntry> m_Entires;
            List<EntityDraw> m_TargetSinks;

            public EntityDrawCustomTextureDB(Vector4 space)
            {
                m_WaveSpace = space;
                m_NextBucketID = 43;
                m_Entires = new List<EntityDrawCustomTextureDBEntry>();
                m_TargetSinks = new List<EntityDraw>();
            }

            public void AddSink(EntityDraw sink) { m_TargetSinks.Add(sink); }

            public int FindID(string Texture, string Shader, LorvoTec.Reuse.BucketBlend blend)
            {
                foreach (EntityDrawCustomTextureDBEntry e in m_Entires)
                {
                    if (
                        (e.TextureName == Texture) &&
                        (e.ShaderName == Shader)
                    )
                    {
                        e.Count++;
                        return e.BucketID;
                    }
                }

                Texture2D t = TextureManager.GetInstance().Texture(Texture);
                Microsoft.Xna.Framework.Graphics.Effect s = ShaderManager.GetInstance().Shader(Shader);
                bool isWaveTex = Shader == "Shaders\\TexturedWave";

                EntityDrawCustomTextureDBEntry newEntry = new EntityDrawCustomTextureDBEntry();
                newEntry.TextureName = Texture;
                newEntry.ShaderName = Shader;
                newEntry.BucketID = m_NextBucketID++;
                newEntry.Count = 1;
                foreach(EntityDraw d in m_TargetSinks)
                {
                    LorvoTec.Reuse.EntityDraw2DBucket newBucket;
                    newBucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, newEntry.BucketID);
                    newBucket.SetupShader(s, t);
                    newBucket.Blend = BucketBlend.Normal;
                    d.AddBucket(newBucket);

                    if (isWaveTex)
                    {
                        newBucket.Blend = BucketBlend.Additive;
                        newBucket.Shader.Parameters["SpriteMap"].SetValue(t);
                        newBucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                        d.AddWaveTextureBucket(newBucket);
                    }
                }


                m_Entires.Add(newEntry);
                return newEntry.BucketID;
            }
        }
        
        class EntityDraw : LorvoTec.Reuse.EntityDraw2DBase
        {
			// Rendering Bloom  
			public bool Bloom;
            private EffectParameter m_PieDirection;
            private LorvoTec.Reuse.EntityDraw2DBucket m_WaveSimBucket;
            private LorvoTec.Reuse.EntityDraw2DBucket m_EchoSimBucket;
            private List<LorvoTec.Reuse.EntityDraw2DBucket> m_WaveTextureBuckets;
            Vector4 m_WaveSpace;

            public EntityDraw(Vector4 space)
            {
                m_WaveSpace = space;
            }

            public void SetPieDirection(Vector2 dir) { m_PieDirection.SetValue(dir); }

            public void SetTextures(Texture2D WaveSim, Texture2D EchoSim)
            {
                foreach (LorvoTec.Reuse.EntityDraw2DBucket b in m_WaveTextureBuckets)
                {
                    b.SetTexture(WaveSim);
                }

                m_EchoSimBucket.SetTexture(EchoSim);
            }

            public void AddWaveTextureBucket(LorvoTec.Reuse.EntityDraw2DBucket bucket)
            {
                m_WaveTextureBuckets.Add(bucket);
            }

            public virtual void InitBuckets(GraphicsDevice device)
            {
                m_WaveTextureBuckets = new List<EntityDraw2DBucket>();

                LorvoTec.Reuse.EntityDraw2DBucket col;
                Microsoft.Xna.Framework.Graphics.Texture2D white = LorvoTec.TextureManager.GetInstance().Texture("Textures/white");

                Effect wave3D = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay3D");
                Effect wave = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, 0);
                col.SetupShader(wave3D.Clone(), white);
                col.ShaderTint.SetValue(new Vector4(0.4f, 1, 1, 1));
                col.Shader.Parameters["Power"].SetValue(0.5555556f);
                m_WaveTextureBuckets.Add(col);
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, 1);
                col.SetupShader(wave3D.Clone(), white);
                col.Shader.Parameters["Power"].SetValue(0.8333333f);
                col.Blend = BucketBlend.Additive;
                m_EchoSimBucket = col;
                AddBucket(col);

                LorvoTec.SpriteSheet sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/door_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 2);
                col.SetupShader(wave.Clone(), white);
                col.Blend = BucketBlend.Additive;
                col.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
                col.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                m_WaveTextureBuckets.Add(col);
                AddBucket(col);
            }

            public void InitBuckets2(GraphicsDevice device)
            {
                LorvoTec.Reuse.EntityDraw2DBucket col;
                Effect wave = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");
                Effect pie = ShaderManager.GetInstance().Shader("Shaders/Pie3D");

                LorvoTec.SpriteSheet sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/door_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 3);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, 4);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_empty"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, 5);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_full"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, 15);
                col.SetupShader(pie.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/time_to_scream"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
                m_PieDirection = col.Shader.Parameters["LimitDir"];


                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_body_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 34);
                col.SetupShader(wave.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/white"));
                col.Blend = BucketBlend.Additive;
                col.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
                col.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                m_WaveTextureBuckets.Add(col);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 35);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend=BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 37);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 39);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 41);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);



                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 36);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 38);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 40);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, 42);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);



                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 7);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_right");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 8);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");
                StartEntityBuckets();
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 6);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 9);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_fringe");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 10);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                AddNotes(device);
            }

            private void AddNotes(GraphicsDevice device)
            {
                Effect wave = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");
                Effect gray = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/GrayTextured");

                LorvoTec.Reuse.EntityDraw2DBucket col;
                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 16);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 17);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_green"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 18);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_blue"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 12);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/z"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 13);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/q"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, 14);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/controller/xbox_button_y"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
                
                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 19);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 20);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_green"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, 21);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_blue"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 28);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 29);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 30);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 31);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 22);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 23);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 24);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, 25);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
            }
        }
    }
}
