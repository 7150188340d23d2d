/*
 * Holds one terrain quad: its terrain texture entry, its vertices and its normals, ready for
 * drawing. The copy constructor builds new vertex and normal lists, so editing the copy's lists
 * leaves the source untouched. GetVertexBuffer returns an array snapshot of the vertices.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public class TerrainQuad
    {
        public TerrainInfo TerrainTexture;
        public List<VertexPositionColorTexture> Vertices = new List<VertexPositionColorTexture>();
        public List<Vector3> Normals = new List<Vector3>(); 

        public TerrainQuad() { }

        public TerrainQuad(TerrainQuad copy)
        {
            TerrainTexture = copy.TerrainTexture;
            
            foreach (VertexPositionColorTexture vert in copy.Vertices)
            {
                Vertices.Add(new VertexPositionColorTexture(vert.Position, vert.Color, vert.TextureCoordinate));
            }
            Normals.AddRange(copy.Normals);
        }

        public VertexPositionColorTexture[] GetVertexBuffer()
        {
            return Vertices.ToArray();
        }

        public override string ToString()
        {
            // Labels the quad by its texture's file name.
            return TerrainTexture.Filename;
        }
    }
}
