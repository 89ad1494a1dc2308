/*
 * Runs a wave simulation on the GPU and a second echo pass that reads its output. WaveField keeps
 * three half-float render targets and rotates their roles on each DrawSim, so the newest state,
 * the one before it and the destination are always distinct. A full-target shader pass writes the
 * next state from the two older ones, then each enabled WaveEmitter stamps a 2x2 texel patch into
 * the destination. EnvironmentEcho ping-pongs two targets, feeding its own last output back
 * through an echo shader together with the wave texture and map. Both classes need Initialise
 * before DrawSim, and their output textures are null until the first DrawSim.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LorvoTec;

namespace blindgirl.Game
{
    /// <summary>
    /// Per-emitter input read by WaveField.DrawSim on every call: Position goes through the
    /// WaveSpace conversion, Col is scaled by Amplitude, and emitters with Enabled false are
    /// skipped without taking an effect clone.
    /// </summary>
    class WaveEmitter
    {
        public Vector2 Position;
        public float Amplitude;
        public bool Enabled;
        public Vector4 Col;
    }

    class WaveField
    {
        public WaveField(GraphicsDevice gfx)
        {            
            m_GraphicsDevice = gfx;
            // Three targets are needed because each step reads the current state and the one
            // before it while writing a third.
            m_WaveTarget = new RenderTarget2D[3];

            m_Emitters = new List<WaveEmitter>();
            // Makes the first DrawSim clear all three targets before any of them is read.
            m_First = true;
            m_SolidLevel = 0.5f;


	        m_WaveParameters = new Vector4[4];
	        // All four parameter vectors start equal; RebuildParamsUpload then reshapes them into
	        // the rows the shader receives.
	        for (int i = 0; i < 4; i++)
	        {
	            m_WaveParameters[i] = new Vector4(1.9999f, 0.9999f, 0.26f, 0.982f);
	        }

            
            m_WaveParamsUpload = new Vector4[4];
            // The upload rows must be filled here, because DrawSim sends them unchanged every call
            // and only the setters rebuild them.
            RebuildParamsUpload();
            
        }

        /// <summary>
        /// The level reaches the shader on the next DrawSim as the Z of the WaveIntegrationTexture
        /// vector, in both the main pass and every emitter pass.
        /// </summary>
        public void SetSolidParameters(float SolidLevel)
        {
            m_SolidLevel = SolidLevel;
        }

        /// <summary>
        /// Transposes the parameter vectors: upload row k holds component k of parameters 0, 1 and
        /// 3 in X, Y and W, while Z always comes from DefaultDX, so m_WaveParameters[2] never
        /// reaches the shader. With the constructor defaults, row 0 is (1.9999, 1.9999, 1.99,
        /// 1.9999).
        /// </summary>
        void RebuildParamsUpload()
        {

            Vector4 DefaultDX = new Vector4(1.99f, 0.99f, 0.26f, 0.98f);

                m_WaveParamsUpload[0] = new Vector4(
		            m_WaveParameters[0].X,
			        m_WaveParameters[1].X,
			        DefaultDX.X,
			        m_WaveParameters[3].X);

                m_WaveParamsUpload[1] = new Vector4(
		            m_WaveParameters[0].Y,
			        m_WaveParameters[1].Y,
			        DefaultDX.Y,
			        m_WaveParameters[3].Y);

                m_WaveParamsUpload[2] = new Vector4(
                    m_WaveParameters[0].Z,
			        m_WaveParameters[1].Z,
			        DefaultDX.Z,
			        m_WaveParameters[3].Z);

                m_WaveParamsUpload[3] = new Vector4(
                    m_WaveParameters[0].W,
			        m_WaveParameters[1].W,
			        DefaultDX.W,
			        m_WaveParameters[3].W);
        }

        /// <summary>
        /// Writes the same vector to all four parameters, so after the rebuild each upload row k is
        /// (vec[k], vec[k], DefaultDX[k], vec[k]).
        /// </summary>
        public void SetParameters(Vector4 vec)
        {
     	    for (int i = 0; i < 4; i++)
	        {
	            m_WaveParameters[i] = vec;
	        } 

            RebuildParamsUpload();
        }

        /// <summary>
        /// i must be 0 to 3 or the array access throws; a value stored at index 2 is kept but does
        /// not change the uploaded rows.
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

        /// <summary>
        /// Removal is by reference; List.Remove ignores an emitter that is not in the list.
        /// </summary>
        public void RemoveEmitter(WaveEmitter em)
        {
            m_Emitters.Remove(em);
        }

        /// <summary>
        /// Returns the destination target of the last DrawSim, which is null before the first call;
        /// the same target becomes the current state of the next step.
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return m_CurrentTexture;
            }
        }

        /// <summary>
        /// Creates the targets, shaders and sampler state that DrawSim relies on, so it must run
        /// first. A second call replaces the targets and resets the roles, but m_First is already
        /// false after a DrawSim, so the new targets are not cleared.
        /// </summary>
        public void Initialise(int Width, int Height, WaveSpace space)
        {
            m_Space = space;
            // Point filtering with clamped addressing makes each fetch read exactly one texel, and
            // reads past an edge return the border texel.
            m_SamplerState = new SamplerState();
            m_SamplerState.Filter = TextureFilter.Point;
            m_SamplerState.AddressU = TextureAddressMode.Clamp;
            m_SamplerState.AddressV = TextureAddressMode.Clamp;

            int i;
            m_Width = Width;
            m_Height = Height;

            for (i = 0; i < 3; i++)
            {
                // no multisampling: MonoGame renders nothing into a target asked for 1 sample
                m_WaveTarget[i] = new RenderTarget2D(m_GraphicsDevice, m_Width, m_Height, false, SurfaceFormat.HalfVector4, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            }
            
            m_WaveEffect = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/WaveEffect");

            Effect srcWave = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/FloatSpriteIn");
            // Each enabled emitter in a DrawSim call takes the next clone, so the parameters set
            // for one emitter are not shared with another; more than 64 enabled emitters in one
            // call would index past this list and throw.
            m_EmitterEffects = new List<Effect>(64/*max simultaneous emitters*/);
            for (int j = 0; j < 64; j++)
            {
                m_EmitterEffects.Add(srcWave.Clone());
            }

            m_Solid = LorvoTec.TextureManager.GetInstance().Texture("Textures/white");
            // These are the initial roles; the rotation at the start of DrawSim moves them before
            // any target is used, so the first step draws target 2 into target 0 and reads target
            // 1 as the older state.
            iPrev = 0;
            iCurr = 1;
            iDest = 2;

	        // Parameter handles for the main pass are cached once here; the emitter clones are set
	        // by name on every call instead.
	        m_PreviousTextureParam = m_WaveEffect.Parameters["PreviousTexture"];
	        m_MapTextureParam = m_WaveEffect.Parameters["MapTexture"];
	        m_WaveIntegrationTextureParam = m_WaveEffect.Parameters["WaveIntegrationTexture"];
	        m_WaveIntegrationParams = m_WaveEffect.Parameters["WaveIntegrationParams"];

        }

        public void SetWaveMap(Texture2D tex)
        {
            m_WaveMap = tex;
        }

        /// <summary>
        /// Advances the simulation one step: rotates the buffer roles, integrates the whole field
        /// into the destination, writes emitter patches into it and publishes it as Texture. The
        /// back buffer is left bound when the method returns.
        /// </summary>
        public void DrawSim(SpriteBatch Batch)
        {
            // DEBUG: Fake draw everything to clear up screen 
            if (m_First)
            {
                m_First = false;
			    // Clears every target to black, so the first step reads a known zero state instead
			    // of whatever the new targets held.
			    m_GraphicsDevice.SetRenderTarget(m_WaveTarget[iCurr]);
			    m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
			    m_GraphicsDevice.SetRenderTarget(m_WaveTarget[iPrev]);
			    m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
			    
                m_GraphicsDevice.SetRenderTarget(m_WaveTarget[iDest]);
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
                m_GraphicsDevice.SetRenderTarget(null);
            }
            
            // The oldest state (iPrev) becomes the destination. From roles prev 0, current 1,
            // destination 2 this gives prev 1, current 2, destination 0.
            int ipix = iPrev;
            iPrev = iCurr;
            iCurr = iDest;
            iDest = ipix;

            Texture2D prev = m_WaveTarget[iPrev];

	        m_GraphicsDevice.SetRenderTarget(m_WaveTarget[iDest]);

   	         // In Immediate mode the effect pass and sampler states set below apply to the single
   	         // Draw before End; Opaque blending writes the shader output directly over the
   	         // destination.
   	         Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);

   	         m_PreviousTextureParam.SetValue(prev);
	    
             m_MapTextureParam.SetValue(m_WaveMap);
             // The texel size of the field, for example (1/256, 1/128) for a 256x128 target, is
             // packed with the solid level into one vector.
             Vector2 TexelSize = new Vector2(1.0f / m_WaveTarget[iPrev].Width, 1.0f / m_WaveTarget[iPrev].Height);
             m_WaveIntegrationTextureParam.SetValue(new Vector4(TexelSize.X, TexelSize.Y, m_SolidLevel, 0.0f));
             m_WaveIntegrationParams.SetValue(m_WaveParamsUpload);

	         // The pass is applied after Begin so that it is the one bound when the draw runs.
	         m_WaveEffect.CurrentTechnique.Passes[0].Apply();
	        Rectangle src = new Rectangle(0, 0, m_WaveTarget[iCurr].Width, m_WaveTarget[iCurr].Height);
	        Texture2D srcTex = m_WaveTarget[iCurr];

	         // These are set after Begin so they replace the sampler states SpriteBatch installs,
	         // keeping every state texel unblended.
	         m_GraphicsDevice.SamplerStates[0] = m_SamplerState;
             m_GraphicsDevice.SamplerStates[1] = m_SamplerState;
             m_GraphicsDevice.SamplerStates[2] = m_SamplerState;

             // Draws the current state over the full destination; the effect reads the older state
             // from PreviousTexture to produce the next one.
             Batch.Draw(srcTex, src, Color.White);
	        

            Batch.End();

            int iEmitter = 0;

            // Emitter passes run after the main pass has filled the destination, so each 2x2 patch
            // replaces the integrated values at that spot.
            foreach (WaveEmitter em in m_Emitters)
	        {
                if (em.Enabled)
		        {
                    Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
			        Effect effect = m_EmitterEffects[iEmitter++];
			        // The converted position is used as a texel coordinate: it is divided by the
			        // target size for the shader and truncated for the patch rectangle.
			        Vector2 CentreCoord = m_Space.WorldToTexutre(em.Position);

                    Vector2 WaveSize = new Vector2(prev.Width, prev.Height);
                    // A position of (32, 16) on a 128x64 field gives (0.25, 0.25).
                    Vector2 WaveCentreZeroOne = new Vector2(CentreCoord.X / WaveSize.X, CentreCoord.Y / WaveSize.Y);
			
			        // Amplitude scales every channel, then W is zeroed; Col (1, 0, 0, 1) with
			        // amplitude 0.5 gives (0.5, 0, 0, 0).
			        Vector4 Colour = em.Col * em.Amplitude;
			        Colour.W = 0.0f;
			        effect.Parameters["ColourFloat"].SetValue(Colour);
			        effect.Parameters["EmitterCentre"].SetValue(WaveCentreZeroOne);
			        effect.Parameters["TextureSize"].SetValue(WaveSize);
			        effect.Parameters["PreviousTexture"].SetValue(prev);
			
			        effect.Parameters["MapTexture"].SetValue(m_WaveMap);
                    effect.Parameters["WaveIntegrationTexture"].SetValue(new Vector4(TexelSize.X, TexelSize.Y, m_SolidLevel, 0.0f));
                    effect.Parameters["WaveIntegrationParams"].SetValue(m_WaveParamsUpload);
			
			        effect.CurrentTechnique.Passes[0].Apply();
			        m_GraphicsDevice.SamplerStates[0] = m_SamplerState;
                    m_GraphicsDevice.SamplerStates[1] = m_SamplerState;
                    m_GraphicsDevice.SamplerStates[2] = m_SamplerState;

                    // The 2x2 patch starts at the truncated emitter texel and serves as both the
                    // destination and the source rectangle, so source and destination texels line
                    // up.
                    Rectangle rect = new Rectangle((int)CentreCoord.X, (int)CentreCoord.Y, 2, 2);

			        Batch.Draw(srcTex, rect, rect, Color.White);

                    Batch.End();
		        }
	        }

	        // The destination is unbound before it is used as a texture; it is then published and
	        // becomes the current state after the next rotation.
	        m_GraphicsDevice.SetRenderTarget(null);
            m_CurrentTexture = m_WaveTarget[iDest];

        }

        public int m_Width;
        public int m_Height;

        GraphicsDevice m_GraphicsDevice;
        WaveSpace m_Space;
        Effect m_WaveEffect;
        List<Effect> m_EmitterEffects;
        Texture2D m_CurrentTexture;
        List<WaveEmitter> m_Emitters;
        SamplerState m_SamplerState;
        Texture2D m_WaveMap;
        Texture2D m_Solid;
        bool m_First;
        float m_SolidLevel;
        Vector4[] m_WaveParameters;
        public Vector4[] m_WaveParamsUpload;

   	    EffectParameter m_PreviousTextureParam;
	    EffectParameter m_MapTextureParam;
	    EffectParameter m_WaveIntegrationTextureParam;
	    EffectParameter m_WaveIntegrationParams;

        int iPrev, iCurr, iDest;
        RenderTarget2D[] m_WaveTarget;

    }

    /// <summary>
    /// A two-target feedback pass: each DrawSim renders its previous output through the echo shader
    /// into the other target, with the wave field and map as extra inputs.
    /// </summary>
    class EnvironmentEcho
    {
        public EnvironmentEcho(GraphicsDevice gfx)
        {
	        m_GraphicsDevice = gfx;
	        	
	        m_First = true;
	        m_Target = new RenderTarget2D[2];
        }

        public void Initialise(int Width, int Height)
        {
            m_Width = Width;
            m_Height = Height;
            // Only the filter is set here, so addressing stays at the SamplerState defaults rather
            // than clamping like WaveField's sampler.
            m_SamplerState = new SamplerState();
            m_SamplerState.Filter = TextureFilter.Point;
            
            for (int i = 0; i < 2; i++)
            {
                // no multisampling: MonoGame renders nothing into a target asked for 1 sample
                m_Target[i] = new RenderTarget2D(m_GraphicsDevice, m_Width,
                   m_Height, false, SurfaceFormat.HalfVector4, DepthFormat.None,
                   0, RenderTargetUsage.PreserveContents);
            }
            
            iPrev = 0;
            iCurr = 1;

            m_EchoEffect = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/EchoEffect");
            m_WaveTextureParam = m_EchoEffect.Parameters["WaveTexture"];
            m_MapTextureParam = m_EchoEffect.Parameters["MapTexture"];
            m_EchoParams = m_EchoEffect.Parameters["EchoParams"];

        }

        /// <summary>
        /// fTime is sent as EchoParams.Z next to the texel size. As in WaveField.DrawSim, both
        /// targets are cleared on the first call and the back buffer is bound again on return.
        /// </summary>
        public void DrawSim(Texture2D WaveField, Texture2D WaveMap, float fTime, SpriteBatch Batch)
        {
            
            if (m_First)
            {
                m_First = false;
    		    m_GraphicsDevice.SetRenderTarget(m_Target[iCurr]);
    		    m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
	    	    m_GraphicsDevice.SetRenderTarget(m_Target[iPrev]);
		        m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
                m_GraphicsDevice.SetRenderTarget(null);
            }
            
            // Swaps the two roles, so the first call reads target 1 and writes target 0, and the
            // targets alternate after that.
            int ipix = iPrev;
            iPrev = iCurr;
            iCurr = ipix;

            Texture2D prev = m_Target[iPrev];

            m_GraphicsDevice.SetRenderTarget(m_Target[iCurr]);

   	        Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);

   	        m_WaveTextureParam.SetValue(WaveField);
	    
            m_MapTextureParam.SetValue(WaveMap);

            Vector2 TexelSize = new Vector2(1.0f / m_Target[iPrev].Width, 1.0f / m_Target[iPrev].Height);
            m_EchoParams.SetValue(new Vector4(TexelSize.X, TexelSize.Y, fTime, 0.0f));

	       
	        m_EchoEffect.CurrentTechnique.Passes[0].Apply();

	        m_GraphicsDevice.SamplerStates[0] = m_SamplerState;
            m_GraphicsDevice.SamplerStates[1] = m_SamplerState;
            m_GraphicsDevice.SamplerStates[2] = m_SamplerState;

            Rectangle src = new Rectangle(0, 0, m_Target[iCurr].Width, m_Target[iCurr].Height);
	        // Draws the last output across the whole current target; the echo shader combines it
	        // with WaveTexture and MapTexture.
	        Batch.Draw(prev, src, Color.White);

            Batch.End();

	        m_GraphicsDevice.SetRenderTarget(null);
            m_CurrentTexture = m_Target[iCurr];

        }

        /// <summary>
        /// Returns null until the first DrawSim.
        /// </summary>
        public Texture2D GetTexture()
        {
            return m_CurrentTexture;
        }
  
        public int m_Width;
        public int m_Height;

        GraphicsDevice m_GraphicsDevice;
        SamplerState m_SamplerState;

        int iPrev;
        int iCurr;
        bool m_First;
        
        RenderTarget2D[] m_Target;
    
        Texture2D m_CurrentTexture;
        
        Effect m_EchoEffect;
	    EffectParameter m_WaveTextureParam;
	    EffectParameter m_MapTextureParam;
	    EffectParameter m_EchoParams;
    }
}
