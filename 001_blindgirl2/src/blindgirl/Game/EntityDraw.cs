/*
 * Builds the sprite batches ("buckets") that entities are drawn through. EntityDraw registers a
 * fixed set of buckets keyed by EntityDrawType values. EntityDrawCustomTextureDB hands out extra
 * bucket IDs for texture and shader pairs requested at run time, and creates a matching bucket in
 * every registered EntityDraw sink. Buckets drawn with the wave shaders are also kept in a
 * separate list, so SetTextures can pass them the current wave and echo simulation textures. An
 * EntityDraw must run InitBuckets before InitBuckets2, AddWaveTextureBucket or SetTextures,
 * because InitBuckets creates the wave list and the echo bucket that those rely on;
 * SetPieDirection additionally needs InitBuckets2.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Reuse;

namespace blindgirl
{
    namespace Game
    {
        /// <summary>
        /// One record per distinct texture and shader pair handed out by EntityDrawCustomTextureDB;
        /// Count tracks how many FindID calls resolved to it, including the call that created it.
        /// </summary>
        class EntityDrawCustomTextureDBEntry
        {
            public string TextureName;
            public string ShaderName;
            public int BucketID;
            public int Count;
        }

        /// <summary>
        /// Shared registry of run-time buckets: one instance gives every attached EntityDraw the
        /// same bucket ID for the same texture and shader pair, so an ID returned once can be drawn
        /// through any of those sinks.
        /// </summary>
        class EntityDrawCustomTextureDB
        {
            /// <summary>
            /// Next ID to hand out; it starts at EntityDrawType.Max, so custom IDs sit above the
            /// built-in bucket IDs, and it grows by one per new entry.
            /// </summary>
            int m_NextBucketID;
            /// <summary>
            /// Written into the WaveSpace parameter of every TexturedWave bucket this database
            /// creates.
            /// </summary>
            Vector4 m_WaveSpace;
            List<EntityDrawCustomTextureDBEntry> m_Entires;
            /// <summary>
            /// EntityDraw instances that receive a new bucket whenever FindID creates an entry.
            /// </summary>
            List<EntityDraw> m_TargetSinks;

            public EntityDrawCustomTextureDB(Vector4 space)
            {
                m_WaveSpace = space;
                m_NextBucketID = (int)EntityDrawType.Max;
                m_Entires = new List<EntityDrawCustomTextureDBEntry>();
                m_TargetSinks = new List<EntityDraw>();
            }

            /// <summary>
            /// A sink only receives buckets for entries created after it is added; entries that
            /// already exist are not replayed into it, so sinks should be attached before IDs are
            /// requested.
            /// </summary>
            public void AddSink(EntityDraw sink) { m_TargetSinks.Add(sink); }

            /// <summary>
            /// Returns the bucket ID for a texture and shader pair. A linear search over the
            /// existing entries returns the stored ID and bumps its Count; otherwise a new entry is
            /// made and a bucket for it is added to each sink. For example, the first pair
            /// requested gets ID EntityDrawType.Max with Count 1. Asking for that pair again
            /// returns the same ID with Count 2, and a different pair then gets Max plus one.
            /// </summary>
            public int FindID(string Texture, string Shader, LorvoTec.Reuse.BucketBlend blend)
            {
                foreach (EntityDrawCustomTextureDBEntry e in m_Entires)
                {
                    // Entries match on both names with ordinary case-sensitive string equality, so
                    // the same texture with a different shader gets its own ID.
                    if (
                        (e.TextureName == Texture) &&
                        (e.ShaderName == Shader)
                    )
                    {
                        e.Count++;
                        return e.BucketID;
                    }
                }

                // Texture and shader are looked up once, and the same objects are used by the
                // buckets made for every sink.
                Texture2D t = TextureManager.GetInstance().Texture(Texture);
                Microsoft.Xna.Framework.Graphics.Effect s = ShaderManager.GetInstance().Shader(Shader);
                // Exact string comparison: only this spelling of the shader path gets the wave
                // handling below.
                bool isWaveTex = Shader == "Shaders\\TexturedWave";

                EntityDrawCustomTextureDBEntry newEntry = new EntityDrawCustomTextureDBEntry();
                newEntry.TextureName = Texture;
                newEntry.ShaderName = Shader;
                // Post-increment: the entry takes the current ID and the counter moves on for the
                // next new pair.
                newEntry.BucketID = m_NextBucketID++;
                newEntry.Count = 1;
                foreach(EntityDraw d in m_TargetSinks)
                {
                    LorvoTec.Reuse.EntityDraw2DBucket newBucket;
                    // Every sink gets its own bucket object carrying the same ID, so draws keyed
                    // by that ID work in each sink.
                    newBucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, newEntry.BucketID);
                    newBucket.SetupShader(s, t);
                    newBucket.Blend = BucketBlend.Normal;
                    d.AddBucket(newBucket);

                    // Wave buckets switch to additive blending and read the sprite through
                    // SpriteMap. They also join the sink's wave list, so later SetTextures calls
                    // pass them the wave simulation texture.
                    if (isWaveTex)
                    {
                        newBucket.Blend = BucketBlend.Additive;
                        newBucket.Shader.Parameters["SpriteMap"].SetValue(t);
                        newBucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                        d.AddWaveTextureBucket(newBucket);
                    }
                }


                // The entry is recorded only after every current sink has its bucket, so a later
                // lookup of the same pair returns an ID that exists in each of those sinks.
                m_Entires.Add(newEntry);
                return newEntry.BucketID;
            }
        }
        
        /// <summary>
        /// The game's draw sink. The base class collects quads into buckets by ID. This class fills
        /// in the game's fixed bucket set and keeps the handles needed to update wave textures and
        /// the pie shader between frames.
        /// </summary>
        class EntityDraw : LorvoTec.Reuse.EntityDraw2DBase
        {
			// Rendering Bloom  
			public bool Bloom;
            /// <summary>
            /// Handle to the LimitDir parameter of the TimeToScream bucket's cloned Pie3D shader;
            /// it stays null until InitBuckets2 runs.
            /// </summary>
            private EffectParameter m_PieDirection;
            private LorvoTec.Reuse.EntityDraw2DBucket m_WaveSimBucket;
            /// <summary>
            /// The one bucket that receives the echo simulation texture in SetTextures; set by
            /// InitBuckets.
            /// </summary>
            private LorvoTec.Reuse.EntityDraw2DBucket m_EchoSimBucket;
            /// <summary>
            /// Buckets that receive the wave simulation texture in SetTextures: WaveSim, RoomDoor,
            /// BeastBody and any wave buckets added by EntityDrawCustomTextureDB.
            /// </summary>
            private List<LorvoTec.Reuse.EntityDraw2DBucket> m_WaveTextureBuckets;
            /// <summary>
            /// Written into the WaveSpace parameter of the TexturedWave buckets made here.
            /// </summary>
            Vector4 m_WaveSpace;

            public EntityDraw(Vector4 space)
            {
                // Only the wave space is stored here; no buckets exist until InitBuckets and
                // InitBuckets2 run.
                m_WaveSpace = space;
            }

            /// <summary>
            /// Writes straight into the stored shader parameter, so it must not be called before
            /// InitBuckets2 has set that handle.
            /// </summary>
            public void SetPieDirection(Vector2 dir) { m_PieDirection.SetValue(dir); }

            /// <summary>
            /// Every bucket in the wave list is given WaveSim through SetTexture, and the echo
            /// bucket is given EchoSim; the sprite sheets reach the wave-shaded buckets separately
            /// through their SpriteMap parameter.
            /// </summary>
            public void SetTextures(Texture2D WaveSim, Texture2D EchoSim)
            {
                foreach (LorvoTec.Reuse.EntityDraw2DBucket b in m_WaveTextureBuckets)
                {
                    b.SetTexture(WaveSim);
                }

                m_EchoSimBucket.SetTexture(EchoSim);
            }

            /// <summary>
            /// Called by EntityDrawCustomTextureDB.FindID; the list exists only after InitBuckets
            /// has run.
            /// </summary>
            public void AddWaveTextureBucket(LorvoTec.Reuse.EntityDraw2DBucket bucket)
            {
                m_WaveTextureBuckets.Add(bucket);
            }

            /// <summary>
            /// Creates the wave list and the three buckets fed by the simulation textures. It must
            /// run before InitBuckets2, which appends to that list.
            /// </summary>
            public virtual void InitBuckets(GraphicsDevice device)
            {
                m_WaveTextureBuckets = new List<EntityDraw2DBucket>();

                LorvoTec.Reuse.EntityDraw2DBucket bucket;
                // Plain white texture bound at setup; SetTextures later hands the simulation
                // textures to the buckets in the wave list and to the echo bucket.
                Microsoft.Xna.Framework.Graphics.Texture2D white = LorvoTec.TextureManager.GetInstance().Texture("Textures/white");

                Effect wave3D = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay3D");
                Effect wave = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");

                // Each bucket gets a Clone of its shader, so the Power, tint and sprite parameters
                // set on it stay with that bucket instead of changing the shared loaded Effect.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.WaveSim);
                bucket.SetupShader(wave3D.Clone(), white);
                // Only the WaveSim bucket is tinted; the echo bucket keeps its default tint.
                bucket.ShaderTint.SetValue(new Vector4(0.4f, 1, 1, 1));
                bucket.Shader.Parameters["Power"].SetValue(0.5555556f);
                m_WaveTextureBuckets.Add(bucket);
                AddBucket(bucket);

                // Echo bucket: same wave display shader with a different Power and additive
                // blending. It is kept out of the wave list, so SetTextures gives it only EchoSim.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.EchoSim);
                bucket.SetupShader(wave3D.Clone(), white);
                bucket.Shader.Parameters["Power"].SetValue(0.8333333f);
                bucket.Blend = BucketBlend.Additive;
                m_EchoSimBucket = bucket;
                AddBucket(bucket);

                // Door sprites drawn through the wave shader. The sheet goes into SpriteMap while
                // the bucket's own texture is the white placeholder. SetupAtlas divides the sheet
                // into WidthCount by HeightCount cells.
                LorvoTec.SpriteSheet sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/door_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.RoomDoor);
                bucket.SetupShader(wave.Clone(), white);
                bucket.Blend = BucketBlend.Additive;
                bucket.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
                bucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                m_WaveTextureBuckets.Add(bucket);
                AddBucket(bucket);
            }

            /// <summary>
            /// Adds the remaining fixed buckets for doors, notes, the scream timer, the beast, the
            /// girl and the boy, then calls AddNotes. It appends BeastBody to the wave list, so
            /// InitBuckets must have run first.
            /// </summary>
            public void InitBuckets2(GraphicsDevice device)
            {
                LorvoTec.Reuse.EntityDraw2DBucket bucket;
                Effect wave = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");
                Effect pie = ShaderManager.GetInstance().Shader("Shaders/Pie3D");

                LorvoTec.SpriteSheet sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/door_map");
                // Same door sheet as the RoomDoor wave bucket, drawn here with the clip shader and
                // normal blending.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.RoomDoorNormal);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.NoteNormal);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_empty"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.NoteFull);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_note_full"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                // Scream timer drawn with the Pie3D shader; its LimitDir parameter is kept so
                // SetPieDirection can change it after setup.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(64, (int)EntityDrawType.TimeToScream);
                bucket.SetupShader(pie.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/time_to_scream"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);
                // Taken from this bucket's own clone, so SetPieDirection affects only the
                // TimeToScream bucket.
                m_PieDirection = bucket.Shader.Parameters["LimitDir"];


                // Beast body is the only wave-shaded bucket in this method. It is set up like
                // RoomDoor, with the sheet in SpriteMap, and joins the wave list.
                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_body_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBody);
                bucket.SetupShader(wave.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/white"));
                bucket.Blend = BucketBlend.Additive;
                bucket.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
                bucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                m_WaveTextureBuckets.Add(bucket);
                AddBucket(bucket);

                // Eye buckets come in plain, green, blue and white variants, each with its own
                // atlas, clip shading and normal blending.
                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastEye);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend=BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_eye_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastGreenEye);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_eye_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBlueEye);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_eye_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastWhiteEye);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);



                // Pupil buckets mirror the four eye variants above, each under its own
                // EntityDrawType ID.
                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastEyeCentre);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_green_pupil_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastGreenEyeCentre);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_blue_pupil_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastBlueEyeCentre);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_white_pupil_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(128, (int)EntityDrawType.BeastWhiteEyeCentre);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);



                // Girl tail buckets are added before the StartEntityBuckets call below.
                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlTailL);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_right");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlTailR);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");
                // Sits between the tail buckets and the girl and boy buckets, so moving an
                // AddBucket call across this line changes which side of the call that bucket is
                // added on.
                StartEntityBuckets();
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.GirlAnim);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_map");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.BoyAnim);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                sheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/boy/boy_fringe");
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.BoyFringe);
                bucket.SetupShader(clip.Clone(), sheet.Texture);
                bucket.Blend = BucketBlend.Normal;
                bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
                AddBucket(bucket);

                // Indicator, prompt and notation buckets are added last, through AddNotes.
                AddNotes(device);
            }

            /// <summary>
            /// Registers wall-break indicators, letter and button prompts, and musical notation
            /// buckets. All of them use single textures without atlases, and the notation buckets
            /// use the GrayTextured shader.
            /// </summary>
            private void AddNotes(GraphicsDevice device)
            {
                Effect wave = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
                Effect clip = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/TexturedRawClip");
                Effect gray = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/GrayTextured");

                LorvoTec.Reuse.EntityDraw2DBucket bucket;
                // Off and on indicators each come in plain, green and blue variants, one bucket
                // per texture.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicator);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorGreen);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_green"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorBlue);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_off_blue"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                // Z is the default draw type used by ZEntrySystem.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.Z);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/z"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.Q);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/q"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(8, (int)EntityDrawType.TheY);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/controller/xbox_button_y"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);
                
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOn);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOnGreen);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_green"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOnBlue);
                bucket.SetupShader(clip.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/breakable_on_blue"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                // Notation buckets come in pairs: the Empty types use a notcollected texture, and
                // the matching types without Empty use the normal texture.
                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteSharpEmpty);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_notcollected"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteDotEmpty);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_notcollected"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneEightEmpty);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_notcollected"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneQuarterEmpty);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_notcollected"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteSharp);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_normal"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteDot);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_normal"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneEight);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_normal"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);

                bucket = new LorvoTec.Reuse.EntityDraw2DBucket(32, (int)EntityDrawType.NoteOneQuarter);
                bucket.SetupShader(gray.Clone(), LorvoTec.TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_normal"));
                bucket.Blend = BucketBlend.Normal;
                AddBucket(bucket);
            }
        }
    }
}
