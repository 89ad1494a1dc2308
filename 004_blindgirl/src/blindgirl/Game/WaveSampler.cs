/*
 * Samples a GPU texture at a set of world positions and returns the values to the CPU. Each
 * WaveSampler registered with WaveSamplerComposite claims one pixel of a 16x16 grid. Every Sample
 * call draws each sampler's source texel into its pixel on one of four rotating Vector2 render
 * targets. It then reads back the oldest target and copies its two floats into that sampler's
 * SampleResult before calling ProcessData. Because of the rotation, readback runs three calls
 * behind drawing, so results lag the texture. WaveSamplerBuffered keeps a history of those
 * results.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using LorvoTec;

namespace blindgirl.Game
{
    class WaveSampler
    {
      /// <summary>
      /// World position to read; each Sample call converts it to a texel with
      /// WaveSpace.WorldToTexutre.
      /// </summary>
      public Vector2  SamplePos;
      /// <summary>
      /// Only X and Y are filled from the readback; Z and W are set to zero each time.
      /// </summary>
      public Vector4  SampleResult;
      /// <summary>
      /// Counts draws since AddSampler reset it to 0; results are copied only once it exceeds
      /// TargetCount.
      /// </summary>
      public int      SampleCount;
      /// <summary>
      /// Index into the composite's slot list, which is pixel (ID % 16, ID / 16) of the 16x16
      /// targets; AddSampler sets it.
      /// </summary>
      public int      SampleID;

      public WaveSampler()
      {
        SampleCount = 0;
        SampleID    = 0;
        SamplePos   = new Vector2(0.0f, 0.0f);
        SampleResult   = new Vector4(0.0f, 0.0f,0.0f,0.0f);
      }

      /// <summary>
      /// WaveSamplerComposite.Sample calls this right after refreshing SampleResult; here it does
      /// nothing.
      /// </summary>
      public virtual void ProcessData()
      {
        
      }
    }

    /// <summary>
    /// Keeps the last BufferSize results, with the newest at index 0.
    /// </summary>
    class WaveSamplerBuffered : WaveSampler
    {
      private int       m_BufferSize;
      private Vector4[] m_Buffer;

      public int BufferSize
      {
        get
        {
          return m_BufferSize;
        }
      }

      public Vector4[] Buffer
      {
        get
        {
          return m_Buffer;
        }
      }

      /// <summary>
      /// BufferSize must be at least 1, because ProcessData always writes element 0.
      /// </summary>
      public WaveSamplerBuffered(int BufferSize)
      {
        m_Buffer      = new Vector4[BufferSize];
        m_BufferSize  = BufferSize;

      }
      /// <summary>
      /// Shifts every entry up one place and drops the oldest, then stores the new result at 0.
      /// With size 3 and history [a,b,c], a new result r gives [r,a,b]. Each call costs one copy
      /// per element.
      /// </summary>
      public override void ProcessData()
      {
        for (int i = m_BufferSize - 1; i > 0; i--)
        {
          m_Buffer[i] = m_Buffer[i - 1];          
        }

        m_Buffer[0] = SampleResult;
      }
    }

    /// <summary>
    /// One pixel of the 16x16 grid, plus whether a sampler currently holds it.
    /// </summary>
    class WaveSamplerSlot
    {
      public Rectangle DestRect;
      public Boolean   Active;
    }

    class WaveSamplerComposite
    {
      
      /// <summary>
      /// The targets are 16x16, which gives 256 slots and so at most 256 samplers.
      /// </summary>
      private const int   TargetRes       = 16;
      private const int   TargetCount     = 4;
      /// <summary>
      /// Vector2 stores two floats per pixel, which is why readback yields only X and Y and why
      /// m_TargetData holds 16 * 16 * 2 = 512 floats.
      /// </summary>
      private const SurfaceFormat TargetFormat = SurfaceFormat.Vector2;
      private const int   TargetSizeInBytes = 8;
      private const int   DataSizeInFloats  = 2;

      private GraphicsDevice m_GraphicsDevice;
      WaveSpace              m_Space;
      /// <summary>
      /// Rotated left by one on every Sample call; index 0 is always the target drawn next.
      /// </summary>
      private RenderTarget2D[]    m_SamplerTarget;
      /// <summary>
      /// Kept in step with m_SamplerTarget, so readback is skipped until the target in front has
      /// been drawn at least once.
      /// </summary>
      private Boolean[]           m_UsedTarget;
      Effect                      m_FloatEffect;      
      float[]                     m_TargetData;      

      List<WaveSampler>         m_Samplers;
      List<WaveSamplerSlot>     m_Slots;
      
      public WaveSamplerComposite(GraphicsDevice device, WaveSpace space)
      {
        m_Space           = space;
        m_GraphicsDevice  = device;

        m_Samplers        = new List<WaveSampler>();

        m_UsedTarget      = new Boolean[TargetCount];
        m_SamplerTarget   = new RenderTarget2D[TargetCount];
        
        for (int i = 0; i < TargetCount; i++)
        {
          // PreserveContents keeps a target's pixels after the device switches away, so they are
          // still there when the target rotates back to the front for readback.
          m_SamplerTarget[i] = new RenderTarget2D(m_GraphicsDevice, TargetRes, TargetRes,1,WaveSamplerComposite.TargetFormat,RenderTargetUsage.PreserveContents);
          m_UsedTarget[i]    = false;
        }

        m_TargetData       = new float[512];

        m_FloatEffect = ShaderManager.GetInstance().Shader("Shaders/FloatSpriteOut");

        m_FloatEffect.Parameters["ColourFloat"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
        // Gives the shader the target size and the texel size: (16, 16, 1/16, 1/16).
        Vector4 res   = new Vector4(WaveSamplerComposite.TargetRes, WaveSamplerComposite.TargetRes, 1.0f / WaveSamplerComposite.TargetRes, 1.0f / WaveSamplerComposite.TargetRes);
        m_FloatEffect.Parameters["TextureResolution"].SetValue(res);

        m_Slots        = new List<WaveSamplerSlot>();

        for (int i = 0; i < WaveSamplerComposite.TargetRes; i++)
        {

          for (int j = 0; j < WaveSamplerComposite.TargetRes; j++)
          {
            WaveSamplerSlot ws = new WaveSamplerSlot();

            // Slot k lands at column k % 16 and row k / 16, so slot 17 is pixel (1, 1).
            ws.DestRect = new Rectangle(j, i, 1, 1);
            ws.Active    = false;
            m_Slots.Add(ws);
          }
        }

        
      }

      /// <summary>
      /// Claims the first free slot. If all 256 slots are active, the sampler is not added and its
      /// SampleID is left unchanged. Resetting SampleCount stops a reused slot from handing this
      /// sampler values that the lagging targets drew for the slot's previous holder.
      /// </summary>
      public void AddSampler(WaveSampler samp)
      {
        for (int i = 0; i < m_Slots.Count; i++)
        {
          if (m_Slots[i].Active == false)
          {
            m_Slots[i].Active = true;
            samp.SampleID = i;

            samp.SampleCount = 0;
            m_Samplers.Add(samp);
            break;
          }
        }
      }

      /// <summary>
      /// Frees the slot only if the sampler is registered, so a second removal, or removing a
      /// sampler never added, leaves other samplers' slots alone.
      /// </summary>
      public void RemoveSampler(WaveSampler samp)
      {
        Boolean contains = false;
        foreach (WaveSampler s in m_Samplers)
        {
          if (s == samp)
          {
            contains = true;
            break;
          }
        }
        if (contains)
        {
          
          m_Samplers.Remove(samp);
          m_Slots[samp.SampleID].Active = false;
        }
      }

      /// <summary>
      /// Draws into target 0, rotates the ring, then reads back the target now at the front. A
      /// target drawn on call n returns to index 0 on call n+3, so each result reflects the texture
      /// as it was three calls earlier. Clearing to black leaves pixels with no sampler at zero.
      /// </summary>
      public void Sample(Texture2D tex, SpriteBatch batch)
      {
        
        m_GraphicsDevice.SetRenderTarget(0,m_SamplerTarget[0]);
        m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
        m_UsedTarget[0] = true;

        batch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
        m_FloatEffect.Begin();
        m_FloatEffect.CurrentTechnique.Passes[0].Begin();

        //scan all texutres
        foreach (WaveSampler wsamp in m_Samplers)
        {
          Rectangle dest_rect   = m_Slots[wsamp.SampleID].DestRect;
          Vector2   space_loc   = m_Space.WorldToTexutre(wsamp.SamplePos);
          // The world position is truncated to whole texel coordinates, and that single texel is
          // copied into the slot's 1x1 pixel.
          Rectangle source_rect = new Rectangle((int)space_loc.X, (int)space_loc.Y, 1, 1);


          batch.Draw(tex, dest_rect, source_rect, new Color(255,255,255,255));


          wsamp.SampleCount++;
        }
        m_FloatEffect.CurrentTechnique.Passes[0].End();
        m_FloatEffect.End();
        batch.End();
        m_GraphicsDevice.SetRenderTarget(0,null);

        {
          RenderTarget2D t = m_SamplerTarget[0];
          {           
            Boolean u    = m_UsedTarget[0];
            {
              // Moves targets 1..3 down one place and puts the target just drawn last.
              for (int i = 0; i < 3; i++)
              {
                m_SamplerTarget[i] = m_SamplerTarget[i + 1];
                m_UsedTarget[i]    = m_UsedTarget[i + 1];
              }
              m_SamplerTarget[3] = t;
              m_UsedTarget[3]    = u;
              
              // Stays false for the first three calls, because only drawn targets are marked.
              if (m_UsedTarget[0])
              {
                Texture2D tex1 = m_SamplerTarget[0].GetTexture();
                tex1.GetData(m_TargetData);
              }
              foreach (WaveSampler wsamp in m_Samplers)
              {
                {
                  // Requiring more than TargetCount draws (so at least five) makes sure the target
                  // being read was drawn while this sampler held its slot.
                  if (wsamp.SampleCount > TargetCount)
                  {
                    Rectangle dest_rect   = m_Slots[wsamp.SampleID].DestRect;
                    // Row-major pixel index times two floats; pixel (1, 1) gives (1 + 16) * 2 =
                    // 34.
                    int index = (dest_rect.X + dest_rect.Y * WaveSamplerComposite.TargetRes) * WaveSamplerComposite.DataSizeInFloats;
                    wsamp.SampleResult.X = m_TargetData[index];
                    wsamp.SampleResult.Y = m_TargetData[index + 1];
                    wsamp.SampleResult.Z = 0.0f;
                    wsamp.SampleResult.W = 0.0f;
                    wsamp.ProcessData();
                  }
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// Returns the target that the last Sample call read back, not the one it drew.
      /// </summary>
      public Texture2D DebugTexture
      {
        get
        {         
          return m_SamplerTarget[0].GetTexture();
        }
      }
    }

    class WaveEmitter
    {
      public Vector2 Position;
      public float   Amplitude;
      public Boolean Enabled;
      public Vector4 Col;
    }
}
