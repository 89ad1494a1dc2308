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
                m_NextBucketID = (int)EntityDrawType.Max;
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

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.WaveSim);
                col.SetupShader(wave3D.Clone(), white);
                col.ShaderTint.SetValue(new Vector4(0.4f, 1, 1, 1));
                col.Shader.Parameters["Power"].SetValue(0.5555556f);
                m_WaveTextureBuckets.Add(col);
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.EchoSim);
                col.SetupShader(wave3D.Clone(), white);
                col.Shader.Parameters["Power"].SetValue(0.8333333f);
                col.Blend = BucketBlend.Additive;
                m_EchoSimBucket = col;
                AddBucket(col);

                LorvoTec.SpriteSheet sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/door_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.RoomDoor);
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
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.RoomDoorNormal);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.NoteNormal);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_empty"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.NoteFull);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_full"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.TimeToScream);
                col.SetupShader(pie.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/time_to_scream"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
                m_PieDirection = col.Shader.Parameters["LimitDir"];


                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_body_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBody);
                col.SetupShader(wave.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/white"));
                col.Blend = BucketBlend.Additive;
                col.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
                col.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                m_WaveTextureBuckets.Add(col);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastEye);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend=BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastGreenEye);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBlueEye);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_eye_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastWhiteEye);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);



                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastEyeCentre);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastGreenEyeCentre);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBlueEyeCentre);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_pupil_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastWhiteEyeCentre);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);



                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlTailL);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_right");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlTailR);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");
                StartEntityBuckets();
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlAnim);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_map");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.BoyAnim);
                col.SetupShader(clip.Clone(), sheet.Texture);
                col.Blend = BucketBlend.Normal;
                col.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(col);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_fringe");
                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.BoyFringe);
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
                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicator);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorGreen);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_green"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorBlue);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_blue"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.Z);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/z"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.Q);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/q"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.TheY);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/controller/xbox_button_y"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
                
                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOn);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOnGreen);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_green"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOnBlue);
                col.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_blue"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteSharpEmpty);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteDotEmpty);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneEightEmpty);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneQuarterEmpty);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_notcollected"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteSharp);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteDot);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneEight);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);

                col = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneQuarter);
                col.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_normal"));
                col.Blend = BucketBlend.Normal;
                AddBucket(col);
            }
        }
    }
}
