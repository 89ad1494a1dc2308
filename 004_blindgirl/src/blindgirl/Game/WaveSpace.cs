/*
 * Converts positions between world space and two grid spaces: texture pixels (Width×TileSize by
 * Height×TileSize) and tiles (Width by Height). Both grids cover a world rectangle that starts at
 * WorldTranslation and has size WorldSize. World-to-grid subtracts the translation and then
 * scales, while grid-to-world scales and then adds the translation back.
 */
using Microsoft.Xna.Framework;

namespace blindgirl.Game
{
	class WaveSpace
	{
		Vector2 m_WorldTranslation;
		Vector2 m_WorldToTexture;
		Vector2 m_TextureToWorld;

		Vector2 m_WorldToTile, m_TileToWorld;

		Vector2 m_WorldSize;

		public WaveSpace( int Width, int Height, int TileSize, Vector2 WorldTranslation, Vector2 WorldSize )
		{
			m_WorldTranslation = WorldTranslation;
			m_WorldSize = WorldSize;
			Vector2 Pixels = new Vector2( Width * TileSize, Height * TileSize );
			Vector2 Tiles = new Vector2( Width, Height );


			// For example, a world 100 units wide over 32 tiles of 8 pixels gives 256/100 = 2.56
			// pixels per world unit, and TextureToWorld uses the reciprocal, 0.390625.
			m_WorldToTexture = new Vector2( 1.0f / WorldSize.X, 1.0f/WorldSize.Y ) * Pixels;
			m_TextureToWorld = new Vector2( 1.0f/m_WorldToTexture.X, 1.0f / m_WorldToTexture.Y );

			m_WorldToTile = new Vector2( 1.0f / WorldSize.X, 1.0f/WorldSize.Y ) * Tiles;
			m_TileToWorld = new Vector2( 1.0f/m_WorldToTile.X, 1.0f / m_WorldToTile.Y );
		}

		public Vector2 WorldToTexutre( Vector2 Pos )
		{
			Vector2 Offset = Pos - m_WorldTranslation;
			return m_WorldToTexture * Offset;
		}

		public Vector2 TextureToWorld( Vector2 Pos )
		{
			Vector2 Translated = m_TextureToWorld * Pos;
			return m_WorldTranslation + Translated;
		}

		public Vector2 WorldToTile( Vector2 Pos )
		{
			Vector2 Offset = Pos - m_WorldTranslation;
			return m_WorldToTile * Offset;
		}

		public Vector2 TileToWorld( Vector2 Pos )
		{
			Vector2 Translated = m_TileToWorld * Pos;
			return m_WorldTranslation + Translated;
		}

		public Vector2 TileToWorldSize( Vector2 Size )
		{
			return m_TileToWorld * Size;
		}

		public Vector2 Centre
		{ 
			get
			{
				return m_WorldTranslation + m_WorldSize * 0.5f;
			}
		}

	}
}
