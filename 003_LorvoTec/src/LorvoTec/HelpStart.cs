/*
 * Builds a cube centred on the origin as a non-indexed vertex buffer of 12 triangles, two per
 * face. Each face has its own copies of its corners, with one flat normal and the full 0..1
 * texture, which is why 8 corners become 36 vertices. The returned buffer belongs to the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec {
//------------------------------------------------------------

public class HelpStart
{
  public static VertexBuffer CreateCube(GraphicsDeviceManager graphics, float side)
  {
    // side is the full edge length, and halving it gives the corner offset, so side 2 puts the
    // corners at plus or minus 1.
    side /= 2;
    VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[36];

    //verts
    Vector3 v0 = new Vector3(-side, side, side);
    Vector3 v1 = new Vector3(-side, -side, side);
    Vector3 v2 = new Vector3(side,  side, side);
    Vector3 v3 = new Vector3(side, -side, side);
    Vector3 v4 = new Vector3(-side, side, -side);
    Vector3 v5 = new Vector3(side,  side, -side);
    Vector3 v6 = new Vector3(-side, -side, -side);
    Vector3 v7 = new Vector3( side, -side, -side);

    //uvs
    Vector2 u0 = new Vector2(0, 0);
    Vector2 u1 = new Vector2(1, 0);
    Vector2 u2 = new Vector2(0, 1);
    Vector2 u3 = new Vector2(1, 1);

    //normals
    Vector3 n0 = new Vector3(0,0,1);
    Vector3 n1 = new Vector3(0,0,-1);
    Vector3 n2 = new Vector3(0, 1, 0);
    Vector3 n3 = new Vector3(0, -1, 0);
    Vector3 n4 = new Vector3(-1, 0, 0);
    Vector3 n5 = new Vector3(1, 0, 0);

    //6 faces
    verts[0] = new VertexPositionNormalTexture(v0, n0, u0);
    verts[1] = new VertexPositionNormalTexture(v1, n0, u2);
    verts[2] = new VertexPositionNormalTexture(v2, n0, u1);
    verts[3] = new VertexPositionNormalTexture(v1, n0, u2);
    verts[4] = new VertexPositionNormalTexture(v3, n0, u3);
    verts[5] = new VertexPositionNormalTexture(v2, n0, u1);

    verts[6] = new VertexPositionNormalTexture(v4, n1, u1);
    verts[7] = new VertexPositionNormalTexture(v5, n1, u0);
    verts[8] = new VertexPositionNormalTexture(v6, n1, u3);
    verts[9] = new VertexPositionNormalTexture(v6, n1, u3);
    verts[10] = new VertexPositionNormalTexture(v5, n1, u0);
    verts[11] = new VertexPositionNormalTexture(v7, n1, u2);

    verts[12] = new VertexPositionNormalTexture(v0, n2, u2);
    verts[13] = new VertexPositionNormalTexture(v5, n2, u1);
    verts[14] = new VertexPositionNormalTexture(v4, n2, u0);
    verts[15] = new VertexPositionNormalTexture(v0, n2, u2);
    verts[16] = new VertexPositionNormalTexture(v2, n2, u3);
    verts[17] = new VertexPositionNormalTexture(v5, n2, u1);


    verts[18] = new VertexPositionNormalTexture(v1, n3, u0);
    verts[19] = new VertexPositionNormalTexture(v6, n3, u2);
    verts[20] = new VertexPositionNormalTexture(v7, n3, u3);
    verts[21] = new VertexPositionNormalTexture(v1, n3, u0);
    verts[22] = new VertexPositionNormalTexture(v7, n3, u3);
    verts[23] = new VertexPositionNormalTexture(v3, n3, u1);

    verts[24] = new VertexPositionNormalTexture(v0, n4, u1);
    verts[25] = new VertexPositionNormalTexture(v6, n4, u2);
    verts[26] = new VertexPositionNormalTexture(v1, n4, u3);
    verts[27] = new VertexPositionNormalTexture(v4, n4, u0);
    verts[28] = new VertexPositionNormalTexture(v6, n4, u2);
    verts[29] = new VertexPositionNormalTexture(v0, n4, u1);

    verts[30] = new VertexPositionNormalTexture(v2, n5, u0);
    verts[31] = new VertexPositionNormalTexture(v3, n5, u2);
    verts[32] = new VertexPositionNormalTexture(v7, n5, u3);
    verts[33] = new VertexPositionNormalTexture(v5, n5, u1);
    verts[34] = new VertexPositionNormalTexture(v2, n5, u0);
    verts[35] = new VertexPositionNormalTexture(v7, n5, u3);

    //upload the vertex buffer
    VertexBuffer ret = new VertexBuffer(graphics.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, verts.Length, BufferUsage.None);
    ret.SetData<VertexPositionNormalTexture>(verts);

    return ret;
  }
}

//------------------------------------------------------------
}
