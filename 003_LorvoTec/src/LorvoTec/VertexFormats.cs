/*
 * Defines a vertex that carries a position, a normal, a tangent, a binormal and one texture
 * coordinate. It also provides the element layout and declaration the graphics device needs to
 * read such vertices from a buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	public struct VertexPositionNTBTexture : IVertexType
	{
		/// <summary>
		/// Keep the fields in this order, because the VertexElements offsets assume this sequential
		/// layout.
		/// </summary>
		Vector3 vertexPosition;
		Vector3 vertexNormal;
		Vector3 vertexTangent;
		Vector3 vertexBiNormal;
		Vector2 vertexUV;

		public Vector3 Pos()
		{
			return (vertexPosition);
		}

		public VertexPositionNTBTexture(Vector3 pos, Vector3 normal, Vector3 tangent, Vector3 binormal, Vector2 uv)
		{
			vertexPosition = pos;
			vertexNormal = normal;
			vertexTangent = tangent;
			vertexBiNormal = binormal;
			vertexUV = uv;
		}

		public static int SizeInBytes
		{
			get
			{
				// Fourteen four-byte floats give 56 bytes, which equals the last element's offset
				// of 48 plus its 8-byte Vector2.
				return sizeof(float) * (3 + 3 + 3 + 3 + 2);
			}
		}

		/// <summary>
		/// Offsets advance 12 bytes per Vector3 in field order. Tangent and binormal are exposed as
		/// Normal usage indices 1 and 2, so shaders must bind them under those semantics.
		/// </summary>
		public static readonly VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(  0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
			new VertexElement( 12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0 ),
			new VertexElement( 24, VertexElementFormat.Vector3, VertexElementUsage.Normal, 1 ),
			new VertexElement( 36, VertexElementFormat.Vector3, VertexElementUsage.Normal, 2 ),
			new VertexElement( 48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
		};

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
		VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
	};
}
