// MGCB importer for Wavefront .obj meshes: a stand-in for MGCB's own model importers (FbxImporter, XImporter,
// OpenAssetImporter), which load a native Assimp build that needs a newer C library (glibc 2.38) than these
// machines have. Reads one mesh of triangles with positions, texture coordinates and normals ("f v/vt/vn") and
// hands it to MGCB's ModelProcessor, so the .xnb is MonoGame's own Model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace ObjImporter
{
    [ContentImporter(".obj", DisplayName = "Obj Importer - blindgirl", DefaultProcessor = "ModelProcessor")]
    public class ObjImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            MeshBuilder builder = MeshBuilder.StartMesh(Path.GetFileNameWithoutExtension(filename));
            builder.SwapWindingOrder = true;    // .obj faces are counter-clockwise, XNA's front faces clockwise
            builder.SetMaterial(new BasicMaterialContent());
            int uvChannel = builder.CreateVertexChannel<Vector2>(VertexChannelNames.TextureCoordinate(0));
            int normalChannel = builder.CreateVertexChannel<Vector3>(VertexChannelNames.Normal());
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();

            foreach (string line in File.ReadAllLines(filename))
            {
                string[] word = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (word.Length == 0)
                    continue;
                Func<int, float> f = i => float.Parse(word[i], CultureInfo.InvariantCulture);
                switch (word[0])
                {
                    case "v": builder.CreatePosition(f(1), f(2), f(3)); break;
                    case "vt": uvs.Add(new Vector2(f(1), 1 - f(2))); break;    // .obj's v runs up, XNA's down
                    case "vn": normals.Add(new Vector3(f(1), f(2), f(3))); break;
                    case "f":
                        for (int i = 1; i <= 3; i++)
                        {
                            string[] index = word[i].Split('/');
                            builder.SetVertexChannelData(uvChannel, uvs[int.Parse(index[1]) - 1]);
                            builder.SetVertexChannelData(normalChannel, normals[int.Parse(index[2]) - 1]);
                            builder.AddTriangleVertex(int.Parse(index[0]) - 1);
                        }
                        break;
                }
            }
            return builder.FinishMesh();
        }
    }
}
