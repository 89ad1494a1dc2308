using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Reuse
{
    // A render bucket.
    public class EntityDraw2DBucket
    {
        public int Type;

        public Microsoft.Xna.Framework.Graphics.Effect Shader;
        public EffectParameter ShaderViewProj;
        public EffectParameter ShaderTint;
        public EffectParameter ShaderTexture;
        public EffectParameter ShaderTextureResolution;

        public VertexPositionColorTexture[] Vertices;
        public int VertexCount;
        public int BucketSize;
        public int StartIndex;
        public int PrimCount;

        // Atlasing data of the quad.
        public Vector2[] AtlasTileMap;
        public Vector2 AtlasTileSize;
        public int AtlasTileMapSize;

        public bool AcceptColour;

        public bool UseLocalMatrix;
        public Matrix LocalMatrix;

        public BucketBlend Blend;

        public EntityDraw2DBucket(int Size, int EntityType)
        {
            UseLocalMatrix = false;
            LocalMatrix = Matrix.Identity;
            AcceptColour = true;

            Type = EntityType;

            BucketSize = Size;
            // Four vertices per quad, so at most BucketSize AddQuad calls fit between Resets.
            Vertices = new VertexPositionColorTexture[Size * 4];
            VertexCount = 0;

            // The default atlas is one tile covering the whole texture: origin (0,0), size (1,1).
            AtlasTileMap = new Vector2[1];
            AtlasTileMapSize = 1;
            AtlasTileMap[0] = new Vector2(0,0);
            AtlasTileSize = new Vector2(1, 1);

            Blend = BucketBlend.Normal;
        }


        // Helper function to flip batch by changing atlasing data.
        public void FlipX(bool FlipX)
        {
            // Reshuffle the atlasing data to allow quick swapping of
            // vertex ordering using a single index.
            if (FlipX == true)
            {
                // This moves the tile origin to the right edge and negates the width, so U runs
                // right to left. From (0, 1), one call gives (1, -1) and a second call gives back
                // (0, 1).
                AtlasTileMap[0].X = AtlasTileMap[0].X + AtlasTileSize.X;
                AtlasTileSize.X = -AtlasTileSize.X;
            }
        }

        // More helpe finction. For ease of use, you should use the
        // special types. e.g. setup4x4atlas
        public void Setup4x4Atlas(bool FlipX)
        {
            AtlasTileMap = new Vector2[16];
            AtlasTileMapSize = 16;
            AtlasTileSize = new Vector2(0.25f, 0.25f);

            float OffsetAdd = 0;
            // The step between tiles is taken before any negation, so tile origins still advance
            // left to right.
            float WidthAdd = AtlasTileSize.X;

            // Reshuffle the atlasing data to allow quick swapping of
            // vertex ordering using a single index.
            if (FlipX == true)
            {
                OffsetAdd = AtlasTileSize.X;
                AtlasTileSize.X = -AtlasTileSize.X;
            }

            int index = 0;
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Tiles are stored row by row: index = j*4 + i. With FlipX, tile 5 (i=1, j=1)
                    // is at (0.5, 0.25) with width -0.25.
                    AtlasTileMap[index] = new Vector2(
                        WidthAdd * i + OffsetAdd,
                        AtlasTileSize.Y * j);
                    index++;
                }
            }

        }

        // More helpe finction. For ease of use, you should use the
        // special types. e.g. setup4x4atlas
        public void SetupAtlas(int Wd,int Ht,bool FlipX = false)
        {
            AtlasTileMap = new Vector2[Wd*Ht];
            AtlasTileMapSize = Wd * Ht;
            // Wd and Ht must be positive. For example, Wd=3, Ht=2 gives tile size (1/3, 1/2) and 6
            // tiles.
            AtlasTileSize = new Vector2(1.0f/Wd,1.0f/Ht);

            float OffsetAdd = 0;
            float WidthAdd = AtlasTileSize.X;

            // Reshuffle the atlasing data to allow quick swapping of
            // vertex ordering using a single index.
            if (FlipX == true)
            {
                OffsetAdd = AtlasTileSize.X;
                AtlasTileSize.X = -AtlasTileSize.X;
            }

            int index = 0;
            for(int j=0;j<Ht;j++)
            {
                for(int i=0;i<Wd;i++)
                {
                    AtlasTileMap[index] = new Vector2(
                        WidthAdd * i+OffsetAdd,
                        AtlasTileSize.Y * j);
                    index++;
                }
            }

        }

        // Reset the vertex count.
        public void Reset()
        {
            VertexCount = 0;
        }

        // Add a new assumed quad.
        public void AddQuad(
            VertexPositionColorTexture v0,
            VertexPositionColorTexture v1,
            VertexPositionColorTexture v2,
            VertexPositionColorTexture v3)
        {
            // Increase the vertex count.
            Vertices[VertexCount++] = v0;
            Vertices[VertexCount++] = v1;
            Vertices[VertexCount++] = v2;
            Vertices[VertexCount++] = v3;
        }

        // Setup shader from effect file.
        public void SetupShader(Microsoft.Xna.Framework.Graphics.Effect sh, Texture2D tex)
        {
            Shader = sh;

            // Setup access to built in XNA shader parameters
            ShaderTexture = Shader.Parameters["TextureMap"];
            ShaderViewProj = Shader.Parameters["ViewProj"];

            // Setup access to bespoke shader data.
            ShaderTint = Shader.Parameters["ColorTint"];
            ShaderTextureResolution = Shader.Parameters["TextureResolution"];

            // Set texture. This amy need to change at runtime OR
            // we just assume a texture atlas and setup UV
            // coordinates for texture region lookup.
            ShaderTexture.SetValue(tex);
        }
        /// <summary>
        /// SetupShader must have run first, so that ShaderTexture is set.
        /// </summary>
        public void SetTexture(Texture2D tex)
        {
            // Set texture. This amy need to change at runtime OR
            // we just assume a texture atlas and setup UV
            // coordinates for texture region lookup.
            ShaderTexture.SetValue(tex);

            // If we have access to the texture resolution, then
            // we can assign them to the shader.
            if (ShaderTextureResolution != null)
            {
                // Size and inverse size packed together. A 256x128 texture gives (256, 128,
                // 0.00390625, 0.0078125).
                Vector4 data = new Vector4(tex.Width, tex.Height, 1.0f/tex.Width, 1.0f/tex.Height);
                ShaderTextureResolution.SetValue(data);
            }
        }

    }

}
