using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    /// <summary>
    /// Reads the triangles of a model mesh out of its vertex and index buffers
    /// </summary>
    public static class Extractor
    {
        public struct TriangleVertexIndices
        {
            public int A;
            public int B;
            public int C;
        }

        /// <summary>
        /// Add the mesh's vertex positions, moved by its bone and by xform, and its triangles
        /// </summary>
        public static void ExtractModelMeshData(ModelMesh mesh, ref Matrix xform, List<Vector3> vertices,
            List<TriangleVertexIndices> indices, string name, bool includeNoncoll)
        {
            // The bone transform is applied first, then xform.
            Matrix transform = mesh.ParentBone.Transform * xform;
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                // Index values are local to each part, so offset rebases them onto the shared
                // vertex list.
                int offset = vertices.Count;
                Vector3[] positions = new Vector3[part.NumVertices];
                // Starts at the part's stream offset plus BaseVertex vertices of VertexStride
                // bytes each. The stride makes each read take only the Vector3 at the start of a
                // vertex.
                mesh.VertexBuffer.GetData<Vector3>(part.StreamOffset + part.BaseVertex * part.VertexStride, positions,
                    0, part.NumVertices, part.VertexStride);
                foreach (Vector3 position in positions)
                {
                    vertices.Add(Vector3.Transform(position, transform));
                }

                short[] triangles = new short[part.PrimitiveCount * 3];
                // StartIndex counts indices, so it is multiplied by sizeof(short) to get a byte
                // offset. Indices are read as 16-bit values.
                mesh.IndexBuffer.GetData<short>(part.StartIndex * sizeof(short), triangles, 0, triangles.Length);
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    TriangleVertexIndices triangle;
                    triangle.A = offset + triangles[i];
                    triangle.B = offset + triangles[i + 1];
                    triangle.C = offset + triangles[i + 2];
                    indices.Add(triangle);
                }
            }
        }
    }
}
