using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    /// <summary>
    /// Two Vector4 elements, both with Position usage at indices 0 and 1. Field order must match
    /// the element offsets.
    /// </summary>
    internal struct CustomVertex4 : IVertexType
    {
        public Vector4 PositionScale;
        public Vector4 Corner;

        /// <summary>
        /// Gets the size of the vertex.
        /// </summary>
        /// <value>The size of the vertex.</value>
        public static int SizeInBytes { get { return sizeof(float) * 4 * 2; } }

        public static readonly VertexElement[] VertexElements = new VertexElement[]
         { new VertexElement( 0,VertexElementFormat.Vector4,VertexElementUsage.Position,0),
           new VertexElement(16,VertexElementFormat.Vector4,VertexElementUsage.Position,1)};

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
        VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
    }


    // Used to get to declare per instance parameters.
    public struct CustomVertex3 : IVertexType
    {
        public Vector3 TexCoord;

        /// <summary>
        /// Gets the size of the vertex.
        /// </summary>
        /// <value>The size of the vertex.</value>
        public static int SizeInBytes { get { return sizeof(float) * 3; } }
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 )
        };

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(VertexElements);
        VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }
    }

}
