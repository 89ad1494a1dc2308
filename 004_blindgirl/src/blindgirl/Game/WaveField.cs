/*
 * Runs a wave simulation on the GPU by rotating three half-float render targets. Initialise must
 * run before DrawSim, because it creates the targets, the integration shader and a pool of 64
 * cloned emitter shaders. Each DrawSim call first rotates which target is previous, current and
 * destination. It then integrates the previous and current fields into the destination and stamps
 * each enabled emitter into the destination as a small patch. The setters change the integration
 * constants, the solid level and the map texture, which both shaders read on the next step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace blindgirl.Game
{
    class WaveField
    {
        private WaveSpace m_Space;
        private GraphicsDevice m_GraphicsDevice;
        private Effect m_WaveEffect;
        /// <summary>
        /// Within a frame, each enabled emitter uses its own clone, so its parameter values are not
        /// shared with other emitters.
        /// </summary>
        private List<Effect> m_EmitterEffects;
        private Texture2D m_CurrentTexture;
        private List<WaveEmitter> m_Emitters;
        Texture2D m_WaveMap;
        private Texture2D m_Solid;
        public int m_Width;
        public int m_Height;

        bool m_First;
        /// <summary>
        /// Sent to both shaders as the Z component of WaveIntegrationTexture; it starts at 0.5.
        /// </summary>
        float m_SolidLevel;
        public WaveField(GraphicsDevice gfx)
        {
            m_GraphicsDevice = gfx;
            // Slots for the previous, current and destination fields; the targets themselves are
            // created only in Initialise.
            m_WaveTarget = new RenderTarget2D[3];
            m_Emitters = new List<WaveEmitter>();
            m_First = true;
            m_SolidLevel= 0.5f;
            // Four parameter sets, all starting equal; RebuildParamsUpload turns them into the
            // array layout sent to the shaders.
            m_WaveParameters = new Vector4[4];
            for (int i=0;i<4;i++)
            {
                m_WaveParameters[i] = new Vector4(1.9999f, 0.9999f,.26f, 0.982f * 1.0f);  
            }
            m_WaveParamsUpload = new Vector4[4];
            RebuildParamsUpload();
        }

        public void SetSolidParameters(float SolidLevel)
        {
            m_SolidLevel = SolidLevel;            
        }

        /// <summary>
        /// Transposes the sets, so upload row i holds component i of sets 0, 1 and 3, while column
        /// 2 takes fixed constants instead of set 2. For example, SetParameters((a,b,c,d)) gives
        /// row 0 = (a,a,1.9999,a) and row 3 = (d,d,0.999,d).
        /// </summary>
        void RebuildParamsUpload()
        {
            m_WaveParamsUpload[0] = new Vector4(m_WaveParameters[0].X, m_WaveParameters[1].X, 1.9999f, m_WaveParameters[3].X);
            m_WaveParamsUpload[1] = new Vector4(m_WaveParameters[0].Y, m_WaveParameters[1].Y, 0.9999f, m_WaveParameters[3].Y);
            m_WaveParamsUpload[2] = new Vector4(m_WaveParameters[0].Z, m_WaveParameters[1].Z, 0.26f, m_WaveParameters[3].Z);
            m_WaveParamsUpload[3] = new Vector4(m_WaveParameters[0].W, m_WaveParameters[1].W, 0.999f, m_WaveParameters[3].W);
        }
        public void SetParameters(Vector4 vec)
        {
            for (int i = 0; i < 4; i++)
            {
                m_WaveParameters[i] = vec;
            }

            RebuildParamsUpload();
        }

        /// <summary>
        /// i must be 0 to 3 or the array index throws; set 2 is stored but does not reach the
        /// upload.
        /// </summary>
        public void SetParameter(int i, Vector4 vec)
        {
            m_WaveParameters[i] = vec;
            RebuildParamsUpload();
        }

        public void AddEmitter(WaveEmitter em)
        {
            m_Emitters.Add(em);
        }
        public void RemoveEmitter(WaveEmitter em)
        {
            m_Emitters.Remove(em);
        }

        public Texture2D Texture
        {
            get { return m_CurrentTexture; }
        }
        public void Initialise(int Width, int Height, WaveSpace space)
        {
            m_Space = space;
            m_Width = Width;
            m_Height = Height;

            //create the render targets
            for (int i = 0; i < 3; i++)
            {
                // PreserveContents keeps each target's pixels across later frames, where the
                // target is read back first as the current field and then as the previous field.
                m_WaveTarget[i] = new RenderTarget2D(m_GraphicsDevice, m_Width, m_Height, 1, SurfaceFormat.HalfVector4, RenderTargetUsage.PreserveContents);
            }

            m_WaveEffect = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/WaveEffect");

            Effect preEffect = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/FloatSpriteIn");

            m_EmitterEffects = new List<Effect>(64);
            for (int i = 0; i < 64; i++)
            {
                m_EmitterEffects.Add(preEffect.Clone(m_GraphicsDevice));
            }

            m_Solid = LorvoTec.TextureManager.GetInstance().Texture("Textures/white");

            // Starting roles; DrawSim rotates them before they are first used.
            iPrev = 0;
            iCurr = 1;
            iDest = 2;

            m_PreviousTextureParam = m_WaveEffect.Parameters["PreviousTexture"];
            m_MapTextureParam = m_WaveEffect.Parameters["MapTexture"];
            m_WaveIntegrationTextureParam = m_WaveEffect.Parameters["WaveIntegrationTexture"];
            m_WaveIntegrationParams = m_WaveEffect.Parameters["WaveIntegrationParams"];
        }
        Vector4[] m_WaveParameters;
        Vector4[] m_WaveParamsUpload;

        EffectParameter m_PreviousTextureParam;
        EffectParameter m_MapTextureParam;
        EffectParameter m_WaveIntegrationTextureParam;
        EffectParameter m_WaveIntegrationParams;
        int iPrev;
        int iCurr;
        int iDest;
        RenderTarget2D[] m_WaveTarget;

        public void SetWaveMap(Texture2D tex)
        {
            m_WaveMap = tex;
        }

        public void DrawSim(SpriteBatch Batch)
        {
            //if this is the first time this has been called, make sure that render surfaces are blank
            if (m_First)
            {
                m_First = false;
                // Clears all three targets to black, so the first steps integrate from a zero
                // field.
                m_GraphicsDevice.SetRenderTarget(0, m_WaveTarget[iCurr]);
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

                m_GraphicsDevice.SetRenderTarget(0, m_WaveTarget[iPrev]);
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

                m_GraphicsDevice.SetRenderTarget(0, m_WaveTarget[iDest]);
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

                m_GraphicsDevice.SetRenderTarget(0, null);
            }

            // Rotates the roles: the old current becomes previous, the old destination becomes
            // current, and the oldest buffer is reused as the destination. From (0,1,2) this gives
            // (1,2,0).
            int iX = iPrev;
            iPrev = iCurr;
            iCurr = iDest;
            iDest = iX;

            Texture2D pretex = m_WaveTarget[iPrev].GetTexture();

            //draw core wavefield sim
            m_GraphicsDevice.SetRenderTarget(0, m_WaveTarget[iDest]);
            // Immediate sort mode makes the draw use the effect begun below, and blend mode None
            // replaces the destination's stale pixels instead of blending with them.
            Batch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            m_PreviousTextureParam.SetValue(pretex);
            m_MapTextureParam.SetValue(m_WaveMap);

            // Size of one texel in texture coordinates, e.g. 1/256 = 0.00390625 for a 256-wide
            // target.
            Vector2 pixelsize = new Vector2(1.0f / (float)m_WaveTarget[iPrev].Width, 1.0f / (float)m_WaveTarget[iPrev].Height);
            m_WaveIntegrationTextureParam.SetValue(new Vector4(pixelsize.X, pixelsize.Y, m_SolidLevel, 0));
            m_WaveIntegrationParams.SetValue(m_WaveParamsUpload);

            m_WaveEffect.Begin();
            m_WaveEffect.CurrentTechnique.Passes[0].Begin();

            Rectangle dst = new Rectangle(0,0,m_WaveTarget[iCurr].Width, m_WaveTarget[iCurr].Height);
            Texture2D tex_prev = m_WaveTarget[iCurr].GetTexture();
            // Covers the whole destination with the current field, which the shader receives as
            // its sprite texture alongside PreviousTexture and MapTexture.
            Batch.Draw(tex_prev, dst, null, Color.White);

            m_WaveEffect.CurrentTechnique.Passes[0].End();

            m_WaveEffect.End();
            Batch.End();

            int iEffectCounter = 0;
            foreach (WaveEmitter em in m_Emitters)
            {
                if (em.Enabled)
                {
                    Batch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

                    // Each enabled emitter takes the next clone in list order; disabled emitters
                    // take none.
                    Effect effect = m_EmitterEffects[iEffectCounter++];
                    Vector2 pos = m_Space.WorldToTexutre(em.Position);
                    Vector2 texsize = new Vector2((float)pretex.Width, (float)pretex.Height);
                    // Normalised emitter centre, e.g. texture position (64,32) on a 128x128 field
                    // gives (0.5,0.25).
                    Vector2 mpos = new Vector2(pos.X/texsize.X, pos.Y/texsize.Y);

                    float amp = em.Amplitude;

                    // Colour scaled by amplitude with alpha cleared, e.g. Col (1,0,0,1) with
                    // amplitude 0.5 gives (0.5,0,0,0).
                    Vector4 col = em.Col *amp;
                    col.W = 0; 

                    effect.Parameters["ColourFloat"].SetValue(col);
                    effect.Parameters["EmitterCentre"].SetValue(mpos);
                    effect.Parameters["TextureSize"].SetValue(texsize);

                    effect.Parameters["PreviousTexture"].SetValue(pretex);
                    effect.Parameters["MapTexture"].SetValue(m_WaveMap);

                    effect.Parameters["WaveIntegrationTexture"].SetValue(new Vector4(pixelsize.X, pixelsize.Y, m_SolidLevel, 0));
                    effect.Parameters["WaveIntegrationParams"].SetValue(m_WaveParamsUpload);

                    effect.Begin();
                    effect.CurrentTechnique.Passes[0].Begin();

                    // Only a 2x2 patch at the emitter's texel is redrawn, and the same rectangle
                    // serves as the source region in the current field.
                    Rectangle emdst = new Rectangle((int)pos.X, (int)pos.Y, 2, 2);
                    Batch.Draw(tex_prev, emdst, emdst, Color.White);

                    effect.CurrentTechnique.Passes[0].End();

                    effect.End();
                    Batch.End();
                }
            }

            // Unsets the target so its texture can be fetched as this step's result; Texture then
            // returns the newest field.
            m_GraphicsDevice.SetRenderTarget(0, null);

            m_CurrentTexture = m_WaveTarget[iDest].GetTexture();
        }
    }
}
