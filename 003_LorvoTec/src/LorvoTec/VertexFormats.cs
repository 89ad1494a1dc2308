using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	public struct VertexPositionNTBTexture
	{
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
				return sizeof(float) * (3 + 3 + 3 + 3 + 2);
			}
		}

		public static readonly VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement( 0 ,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0 ),
			new VertexElement( 0 , 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0 ),
			new VertexElement( 0 , 24, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 1 ),
			new VertexElement( 0 , 36, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 2 ),
			new VertexElement( 0 , 48, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0 ),
		};
	};
}
