/*
 * Builds the draw buckets for the game's 2D entities, one bucket per EntityDrawType, each with its
 * own cloned shader, texture, blend mode and optional sprite-atlas grid. The constructor stores
 * the wave-space vector. InitBuckets must run before InitBuckets2, because it creates the list of
 * wave-textured buckets that InitBuckets2 appends to. Buckets in that list, and the echo bucket,
 * have their texture replaced whenever SetTextures is called, so SetTextures also needs
 * InitBuckets first. SetPieDirection writes into the scream-indicator shader and so needs
 * InitBuckets2 first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using LorvoTec;
using LorvoTec.Reuse;

namespace blindgirl.Game
{
    class EntityDraw : EntityDraw2DBase
    {
        public bool Bloom = false;
        /// <summary>
        /// Handle to the LimitDir parameter of the scream indicator's cloned effect. It is null
        /// until InitBuckets2 runs.
        /// </summary>
        EffectParameter m_PieDirection;
        private EntityDraw2DBucket m_WaveSimBucket;
        private EntityDraw2DBucket m_EchoSimBucket;
        /// <summary>
        /// Buckets whose base texture SetTextures swaps for the wave simulation texture. They hold
        /// a white placeholder until then.
        /// </summary>
        private List<EntityDraw2DBucket> m_WaveTextureBuckets;
        /// <summary>
        /// Passed as the WaveSpace shader parameter to each wave-textured sprite bucket, namely the
        /// door backing and the beast body.
        /// </summary>
        Vector4 m_WaveSpace;

        public EntityDraw(Vector4 space)
        {
            m_WaveSpace = space;
        }

        public void SetPieDirection(Vector2 dir)
        {
            m_PieDirection.SetValue(dir);
        }

        public void SetTextures(Texture2D WaveSim, Texture2D EchoSim)
        {
            // Every listed bucket gets the same wave texture, replacing its white placeholder. The
            // echo bucket is kept apart and receives EchoSim instead.
            foreach(EntityDraw2DBucket b in m_WaveTextureBuckets)
            {
                b.SetTexture(WaveSim);
            }

            m_EchoSimBucket.SetTexture(EchoSim);
        }

        /// <summary>
        /// Adds a bucket to the SetTextures list. It must run after InitBuckets has created the
        /// list.
        /// </summary>
        public void AddWaveTextureBucket(EntityDraw2DBucket bucket)
        {
            m_WaveTextureBuckets.Add(bucket);
        }

        /// <summary>
        /// Creates m_WaveTextureBuckets afresh, so calling it again drops any buckets added earlier
        /// through AddWaveTextureBucket.
        /// </summary>
        public virtual void InitBuckets(GraphicsDevice device)
        {
            m_WaveTextureBuckets = new List<EntityDraw2DBucket>();
            EntityDraw2DBucket bucket;
            // Each bucket below gets a Clone of its effect, because an XNA effect clone holds its
            // own parameter values. Setting Power, SpriteMap or WaveSpace on one bucket then
            // leaves the other buckets that share that shader unchanged.
            Texture2D WhiteTex = TextureManager.GetInstance().Texture("Textures/white");
            Effect WaveSim = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay3D");
            Effect WaveTextured = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
            Effect TexturedEffect = ShaderManager.GetInstance().Shader("TexturedRaw");

            // Top layer debug
            bucket = new EntityDraw2DBucket(8, (int)EntityDrawType.WaveSim);
            bucket.SetupShader(WaveSim.Clone(device),WhiteTex);
            // Top wave layer: tinted (0.4, 1, 1, 1) with Power 5/9, and listed for SetTextures.
            bucket.ShaderTint.SetValue(new Vector4(0.4f,1f,1f,1f));
            bucket.Shader.Parameters["Power"].SetValue(5.0f/9.0f);
            m_WaveTextureBuckets.Add(bucket);
            AddBucket(bucket);

            // wave source echo.
            bucket = new EntityDraw2DBucket(8, (int)EntityDrawType.EchoSim);
            // The echo layer uses the same wave shader with Power 3/3.6 and additive blend. It is
            // stored in m_EchoSimBucket rather than in the wave list, so SetTextures gives it its
            // own texture.
            bucket.SetupShader(WaveSim.Clone(device),WhiteTex);
            bucket.Shader.Parameters["Power"].SetValue(3.0f/3.6f);
            bucket.Blend = BucketBlend.Additive;
            m_EchoSimBucket = bucket;
            AddBucket(bucket);

            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/door_map");

            // door backing.
            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.RoomDoor);
            // The door backing reads the door sprite sheet through SpriteMap, because its bound
            // texture is the white placeholder that SetTextures replaces. The atlas grid comes
            // from the sheet's cell counts.
            bucket.SetupShader(WaveTextured.Clone(device), WhiteTex);
            bucket.Blend = BucketBlend.Additive;
            bucket.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
            bucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            m_WaveTextureBuckets.Add(bucket);
            AddBucket(bucket);
        }

        /// <summary>
        /// Adds the remaining buckets: door overlay, falling notes, scream indicator, beast body
        /// and eyes, girl tails and animation, then everything from AddNotes. InitBuckets must have
        /// run first, because the beast body joins m_WaveTextureBuckets.
        /// </summary>
        public void InitBuckets2(GraphicsDevice device)
        {
            EntityDraw2DBucket bucket;
            Effect WaveTextured = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
            Effect TexturedEffect = ShaderManager.GetInstance().Shader("TexturedRaw");
            Effect PieEffect = ShaderManager.GetInstance().Shader("Shaders/Pie3D");

            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/door_map");

            // Door overlay.
            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.RoomDoorNormal);
            // The door overlay binds the door sheet directly as its texture with Amount blend. It
            // is the same sheet that the backing reads through SpriteMap.
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);


            // falling note, uncollected
            bucket = new EntityDraw2DBucket(256 / 4, (int)EntityDrawType.NoteNormal);
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_note_empty"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            // falling note, collected
            bucket = new EntityDraw2DBucket(256 / 4, (int)EntityDrawType.NoteFull);
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_note_full"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            // scream indicator.
            bucket = new EntityDraw2DBucket(256 / 4, (int)EntityDrawType.TimeToScream);
            // Pie shader effect. LimitDir is captured after cloning, so SetPieDirection writes to
            // this bucket's own copy.
            bucket.SetupShader(PieEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/time_to_scream"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);
            m_PieDirection = bucket.Shader.Parameters["LimitDir"];

            // beast
            sheet = TextureManager.GetInstance().Sheet("Textures/beast_body_map");

            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.BeastBody);
            // The beast body follows the door-backing pattern: a white placeholder that
            // SetTextures replaces, the sprite sheet passed through SpriteMap and the wave space
            // passed through WaveSpace.
            bucket.SetupShader(WaveTextured.Clone(device), TextureManager.GetInstance().Texture("Textures/white"));
            bucket.Blend = BucketBlend.Additive;            
            bucket.Shader.Parameters["SpriteMap"].SetValue(sheet.Texture);
            bucket.Shader.Parameters["WaveSpace"].SetValue(m_WaveSpace);

            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            m_WaveTextureBuckets.Add(bucket);
            AddBucket(bucket);

            sheet = TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.BeastEye);
            // The eye, pupil and green variants bind their sheets directly with the raw textured
            // shader and Amount blend. Each sheet supplies its own atlas grid.
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);


            // beast
            sheet = TextureManager.GetInstance().Sheet("Textures/beast_green_eye_map");

            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.BeastGreenEye);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);            
            AddBucket(bucket);

            sheet = TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.BeastEyeCentre);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);


            sheet = TextureManager.GetInstance().Sheet("Textures/beast_green_pupil_map");
            bucket = new EntityDraw2DBucket(512 / 4, (int)EntityDrawType.BeastGreenEyeCentre);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);





            // girl and anim


            sheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
            // Left and right tails get separate sheets, buckets and draw types.
            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.GirlTailL);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);

            sheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_right");
            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.GirlTailR);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);

            sheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");

            // Called between the tail buckets and the girl animation bucket. Moving it changes
            // which buckets are added before and after this point.
            StartEntityBuckets();

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.GirlAnim);
            bucket.SetupShader(TexturedEffect.Clone(device), sheet.Texture);
            bucket.Blend = BucketBlend.Amount;
            bucket.SetupAtlas(sheet.WidthCount, sheet.HeightCount);
            AddBucket(bucket);


            



            // The buckets from AddNotes are added last, after the girl animation bucket.
            AddNotes(device);









        }

        /// <summary>
        /// Adds indicator and note buckets with no atlas, each bound to a single texture and all
        /// using Amount blend.
        /// </summary>
        void AddNotes(GraphicsDevice device)
        {
            Effect WaveTextured = ShaderManager.GetInstance().Shader("Shaders/TexturedWave");
            Effect TexturedEffect = ShaderManager.GetInstance().Shader("TexturedRaw");
            Effect TexturedFaded = ShaderManager.GetInstance().Shader("Shaders/GrayTextured");
            EntityDraw2DBucket bucket;

            // Breakable barrier, uncollected
            bucket = new EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicator);
            // The barrier indicator has separate off and on buckets with their own textures, so
            // changing its look means drawing with the other draw type.
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/breakable_off"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            // z
            bucket = new EntityDraw2DBucket(256, (int)EntityDrawType.Z);
            // The Z and Q buckets each bind one plain texture.
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/z"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);


            // q
            bucket = new EntityDraw2DBucket(256, (int)EntityDrawType.Q);
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/q"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            // Breakable barrier, collected
            bucket = new EntityDraw2DBucket(256, (int)EntityDrawType.WallBreakIndicatorOn);
            bucket.SetupShader(TexturedEffect.Clone(device), TextureManager.GetInstance().Texture("Textures/breakable_on"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);


            // faded notes.
            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteSharpEmpty);
            // Not-collected and collected notes both use the GrayTextured effect. Only the bound
            // texture differs between the two buckets of each note type.
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_notcollected"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteDotEmpty);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_notcollected"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteOneEightEmpty);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_notcollected"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteOneQuarterEmpty);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_notcollected"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);


            // collected notes
            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteSharp);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/notation_hash_normal"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteDot);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/notation_dot_normal"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteOneEight);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/quaver_normal"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

            bucket = new EntityDraw2DBucket(128 / 4, (int)EntityDrawType.NoteOneQuarter);
            bucket.SetupShader(TexturedFaded.Clone(device), TextureManager.GetInstance().Texture("Textures/musical_notes/crotchet_normal"));
            bucket.Blend = BucketBlend.Amount;
            AddBucket(bucket);

        }
    }
}
