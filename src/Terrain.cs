/*
 * Turns a HeightMap into a drawable terrain. Each grid cell becomes a two-triangle quad with its
 * own texture, stored in Quads. Smoothed vertex normals are turned into a grey shade and baked
 * into the vertex colours. RenderQuads is a working copy of Quads that the ShadeQuads and
 * ShadeVertex methods tint. ResetBuffer copies Quads over it again. DrawScene groups the
 * RenderQuads vertices by texture and draws them with either a BasicEffect or a custom shader,
 * then draws the props. Pack and Unpack store and restore heights, quad textures and props as one
 * semicolon-separated string. A height map must be set before drawing, shading or packing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace BrikWars
{
    /// <summary>
    /// This component is used to create the contents of an entire 3d environment
    /// </summary>
    public class Terrain : BWDrawableGameComponent
    {
        private Camera Camera;
        /// <summary>
        /// Master geometry keyed by cell Point(i, j), whose lower corner is grid sample (i, j); it
        /// holds (GridSize - 1)^2 quads.
        /// </summary>
        private Dictionary<Point, TerrainQuad> Quads = new Dictionary<Point, TerrainQuad>();
        /// <summary>
        /// The copy that is drawn and tinted. DrawScene rebuilds it only when it is empty;
        /// otherwise ResetBuffer or SetQuadTexture rebuilds it.
        /// </summary>
        private Dictionary<Point, TerrainQuad> RenderQuads = new Dictionary<Point, TerrainQuad>();
        /// <summary>
        /// Snapshot of Quads taken before normal smoothing, so neighbour lookups read per-triangle
        /// face normals.
        /// </summary>
        private Dictionary<Point, TerrainQuad> FlatQuads = new Dictionary<Point, TerrainQuad>();
        public List<ModelComponent> props = new List<ModelComponent>();
        public HeightMap HeightMap;
        private BasicEffect basiceffect;
        private Effect terrainEffect;
        public string DefaultTextureFile;
        private TerrainInfo DefaultTerrainTexture;
        private VertexDeclaration decl;
        /// <summary>
        /// Parent for props; during the reflection pass the props are added to its Bricks and
        /// removed again.
        /// </summary>
        private BrickGroup modelparent;
        public Terrain(BrikWars game, Camera camera)
            : base(game)
        {
            // A lower DrawOrder than the default 0 makes XNA draw the terrain before components
            // left at the default.
            DrawOrder = -1;
            Camera = camera;
        }
        public int TriangleCount
        {
            get
            {
                // Two triangles per quad; for example, GridSize 65 gives 64 * 64 quads and 8192
                // triangles.
                return Quads.Count * 2;
            }
        }
        public int ModelTriangleCount
        {
            get
            {
                // Sums the primitive count of every mesh part of every prop.
                int count = 0;
                foreach (ModelComponent model in props)
                {
                    foreach (ModelMesh mesh in model.Model.Meshes)
                    {
                        foreach (ModelMeshPart meshpart in mesh.MeshParts)
                        {
                            count += meshpart.PrimitiveCount;
                        }
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Builds a flat height map. DefaultTextureFile is not changed here, so new quads take the
        /// current default texture. Clearing Quads first means no cell keeps its old texture.
        /// RenderQuads keeps its previous contents until ResetBuffer runs.
        /// </summary>
        public void SetHeightMap(int gridSize, float ZScale, float XScale)
        {
            Quads.Clear();
            HeightMap = new HeightMap(ZScale, (float)Math.Sqrt(XScale) / 2, gridSize, XScale);
            UpdateVertexBuffer();
        }
        public void SetHeightMap(int gridSize, string textureFile, float ZScale, float XScale, int seed)
        {
            Quads.Clear();
            // The noise scale is sqrt(XScale) / 2; for example, XScale 16 gives 2.
            HeightMap = new HeightMap(ZScale, (float)Math.Sqrt(XScale) / 2, gridSize, XScale, seed);
            DefaultTextureFile = textureFile;
            UpdateVertexBuffer();
        }
        /// <summary>
        /// Runs in three passes over every cell. The first builds the vertices and face normals.
        /// The second replaces each vertex normal with the average of the faces meeting at that
        /// grid point. The third turns each normal into a vertex colour. Cells already in Quads
        /// keep their texture; new cells get the default.
        /// </summary>
        public void UpdateVertexBuffer()
        {
            for (int i = 0; i < HeightMap.GridSize - 1; i++)
            {
                for (int j = 0; j < HeightMap.GridSize - 1; j++)
                {
                    Point index = new Point(i, j);
                    TerrainQuad quad = new TerrainQuad();
                    // This colour is overwritten by the shading pass at the end of the method.
                    Color color = Color.Red;
                    Vector3 vec1 = HeightMap.Grid2World(i + 1, j) - HeightMap.Grid2World(i, j);
                    Vector3 vec2 = HeightMap.Grid2World(i + 1, j + 1) - HeightMap.Grid2World(i + 1, j);
                    // Face normal of triangle 0-1-2. On a flat cell the edges are (XScale,0,0) and
                    // (0,0,XScale), so the cross product points along -Y.
                    Vector3 normal = Vector3.Cross(vec1, vec2);
                    normal.Normalize();
                    quad.Normals.Add(normal);
                    quad.Normals.Add(normal);
                    quad.Normals.Add(normal);
                    // Vertices 0-2 form triangle (i,j), (i+1,j), (i+1,j+1) and vertices 3-5 form
                    // (i,j), (i+1,j+1), (i,j+1). Both share the same diagonal that GetHeight
                    // interpolates across. Texture coordinates span 0..1, so a texture covers
                    // exactly one cell.
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i, j), color, new Vector2(0, 0)));//0
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i + 1, j), color, new Vector2(1, 0)));//1
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i + 1, j + 1), color, new Vector2(1, 1)));//2
                    vec1 = HeightMap.Grid2World(i + 1, j + 1) - HeightMap.Grid2World(i, j);
                    vec2 = HeightMap.Grid2World(i, j + 1) - HeightMap.Grid2World(i + 1, j + 1);
                    normal = Vector3.Cross(vec1, vec2);
                    normal.Normalize();
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i, j), color, new Vector2(0, 0)));//3
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i + 1, j + 1), color, new Vector2(1, 1)));//4
                    quad.Vertices.Add(new VertexPositionColorTexture(HeightMap.Grid2World(i, j + 1), color, new Vector2(0, 1)));//5
                    quad.Normals.Add(normal);
                    quad.Normals.Add(normal);
                    quad.Normals.Add(normal);
                    if (Quads.ContainsKey(index))
                    {
                        quad.TerrainTexture = Quads[index].TerrainTexture;
                        Quads[index] = quad;
                    }
                    else
                    {
                        quad.TerrainTexture = GetDefaultTexture();
                        Quads.Add(index, quad);
                    }
                }
            }
            // Taken after every face normal exists and before smoothing starts, because the loop
            // below overwrites Normals in Quads while GetQuadNormal reads FlatQuads.
            FlatQuads = Quads.ToDictionary(pair => pair.Key, pair => new TerrainQuad(pair.Value));
            for (int i = 0; i < HeightMap.GridSize - 1; i++)
            {
                for (int j = 0; j < HeightMap.GridSize - 1; j++)
                {
                    // Each sum gathers the four cells around one grid point, using the corner
                    // index at which each neighbour holds that point. For vertex 0 at (i,j), these
                    // are cell (i-1,j-1) corner 2, cell (i,j-1) corner 5 and cell (i-1,j) corner
                    // 1. Cells off the grid add zero.
                    Vector3 avgNormal = Vector3.Zero;
                    avgNormal += GetQuadNormal(i, j, 0);
                    avgNormal += GetQuadNormal(i - 1, j - 1, 2);
                    avgNormal += GetQuadNormal(i, j - 1, 5);
                    avgNormal += GetQuadNormal(i - 1, j, 1);
                    avgNormal.Normalize();
                    Quads[new Point(i, j)].Normals[0] = avgNormal;
                    // Vertices 0 and 3 are the same grid point, as are vertices 2 and 4, so each
                    // pair gets the same smoothed normal.
                    Quads[new Point(i, j)].Normals[3] = avgNormal;
                    avgNormal = Vector3.Zero;
                    avgNormal += GetQuadNormal(i, j, 1);
                    avgNormal += GetQuadNormal(i, j - 1, 2);
                    avgNormal += GetQuadNormal(i + 1, j - 1, 5);
                    avgNormal += GetQuadNormal(i + 1, j, 0);
                    avgNormal.Normalize();
                    Quads[new Point(i, j)].Normals[1] = avgNormal;
                    avgNormal = Vector3.Zero;
                    avgNormal += GetQuadNormal(i, j, 2);
                    avgNormal += GetQuadNormal(i + 1, j, 5);
                    avgNormal += GetQuadNormal(i, j + 1, 1);
                    avgNormal += GetQuadNormal(i + 1, j + 1, 0);
                    avgNormal.Normalize();
                    Quads[new Point(i, j)].Normals[2] = avgNormal;
                    Quads[new Point(i, j)].Normals[4] = avgNormal;
                    avgNormal = Vector3.Zero;
                    avgNormal += GetQuadNormal(i, j, 5);
                    avgNormal += GetQuadNormal(i - 1, j, 2);
                    avgNormal += GetQuadNormal(i - 1, j + 1, 1);
                    avgNormal += GetQuadNormal(i, j + 1, 0);
                    avgNormal.Normalize();
                    Quads[new Point(i, j)].Normals[5] = avgNormal;
                }
            }
            for (int i = 0; i < HeightMap.GridSize - 1; i++)
            {
                for (int j = 0; j < HeightMap.GridSize - 1; j++)
                {
                    for (int k = 0; k < 6; k++)
                    {
                        Vector3 normal = Quads[new Point(i, j)].Normals[k];
                        // Brightness comes from the dot product with (1,1,1). A flat cell's normal
                        // (0,-1,0) gives -(-1) - 0.5 = 0.5, a mid grey.
                        float shade = -Vector3.Dot(normal, new Vector3(1, 1, 1)) - .5f;//clamp pitch black shading
                        Color color = Color.Lerp(Color.White, Color.Black, shade);
                        VertexPositionColorTexture vertex = Quads[new Point(i, j)].Vertices[k];
                        Quads[new Point(i, j)].Vertices[k] = new VertexPositionColorTexture(vertex.Position, color, vertex.TextureCoordinate);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the face normal(s) that cell (i, j) contributes to one corner, or zero if the
        /// cell does not exist (negative or past the last index). Corners 0 and 2 lie on the shared
        /// diagonal, so both triangles' normals are added, except when the two are equal.
        /// </summary>
        private Vector3 GetQuadNormal(int i, int j, int corner)
        {
            Vector3 normal = Vector3.Zero;
            Point index = new Point(i, j);
            if (FlatQuads.ContainsKey(index))
            {
                TerrainQuad quad = FlatQuads[index];
                Vector3 mynormal = quad.Normals[corner];
                normal += mynormal;
                if (corner == 0)//Make sure hard normal isnt counted twice
                {
                    Vector3 othernormal = quad.Normals[3];
                    if (mynormal != othernormal)
                    {
                        normal += othernormal;
                    }
                }
                else if (corner == 2)
                {
                    Vector3 othernormal = quad.Normals[4];
                    if (mynormal != othernormal)
                    {
                        normal += othernormal;
                    }
                }
            }
            return normal;
        }
        /// <summary>
        /// Loads TerrainDB on first use if needed. The result is cached until ResetDefaultTexture
        /// clears it, so later changes to DefaultTextureFile alone do not change it.
        /// </summary>
        private TerrainInfo GetDefaultTexture()
        {
            if (DefaultTerrainTexture == null)
            {
                if (TerrainDB.TerrainTypes == null)
                {
                    TerrainDB.Load(BWGame);
                }
                DefaultTerrainTexture = TerrainDB.TerrainTypes[DefaultTextureFile];
            }
            return DefaultTerrainTexture;
        }
        protected override void LoadContent()
        {
            basiceffect = new BasicEffect(GraphicsDevice, null);
            terrainEffect = BWGame.Content.Load<Effect>("terrainshader");
            modelparent = new BrickGroup(null, BWGame, this, Camera, "Terrain");//dummy parent
            modelparent.ColorTint = Color.White;
            TerrainDB.Load(BWGame);
            base.LoadContent();
        }
        /// <summary>
        /// x and y are grid coordinates, scaled by XScale into world X and Z. The prop is
        /// registered both in props and as a game component, and RemoveProp undoes both.
        /// </summary>
        public void AddProp(string file, int x, int y)
        {
            ModelComponent newprop = new ModelComponent(BWGame, Camera, file, modelparent);
            newprop.Translate(x * HeightMap.XScale, 0, y * HeightMap.XScale);
            props.Add(newprop);
            BWGame.Components.Add(newprop);
        }
        public void RemoveProp(ModelComponent model)
        {
            props.Remove(model);
            BWGame.Components.Remove(model);
            model.UnloadModel();
        }
        public void DrawScene(GameTime gameTime, bool drawTextures, float alpha)
        {
            // Fills RenderQuads from Quads on the first draw or after it has been emptied.
            if (RenderQuads == null || RenderQuads.Count <= 0)
                ResetBuffer();

            if (decl == null)
            {
                decl = new VertexDeclaration(GraphicsDevice, VertexPositionColorTexture.VertexElements);
            }

            // Vertices are grouped by texture each frame so each texture is bound once and drawn
            // in a single call.
            Dictionary<TerrainInfo, List<VertexPositionColorTexture>> sorted = new Dictionary<TerrainInfo, List<VertexPositionColorTexture>>();
            foreach (TerrainQuad quad in RenderQuads.Values)
            {
                if (!sorted.Keys.Contains(quad.TerrainTexture))
                {
                    sorted.Add(quad.TerrainTexture, new List<VertexPositionColorTexture>());
                }
                sorted[quad.TerrainTexture].AddRange(quad.GetVertexBuffer());
            }
            if (GraphicsOptions.Reflections)
            {
                foreach (ModelComponent model in props)
                {
                    // Props are keyed by the current count ("0", "1", ...) so keys stay unique,
                    // and the list is cleared right after the reflected draw.
                    modelparent.Bricks.Add(modelparent.Bricks.Count.ToString(), model);
                }
                modelparent.DrawReflected(gameTime, 1.0f, 0.5f, GraphicsOptions.ShaderSetting);
                modelparent.Bricks.Clear();
            }

            //Pixel shading
            if (GraphicsOptions.ShaderSetting == ShaderMode.Basic)
            {
                basiceffect.World = Matrix.Identity;
                basiceffect.View = Camera.View;
                basiceffect.Projection = Camera.Projection;
                basiceffect.VertexColorEnabled = true;
                basiceffect.TextureEnabled = drawTextures;
                basiceffect.Alpha = alpha;
                GraphicsDevice.VertexDeclaration = decl;

                basiceffect.Begin();//no multipass supported sorry
                foreach (EffectPass pass in basiceffect.CurrentTechnique.Passes)
                {
                    foreach (KeyValuePair<TerrainInfo, List<VertexPositionColorTexture>> terrainInfo in sorted)
                    {
                        basiceffect.Texture = terrainInfo.Key.Texture;
                        pass.Begin();
                        VertexPositionColorTexture[] databuffer = terrainInfo.Value.ToArray();
                        // The vertices form a triangle list, so the primitive count is the vertex
                        // count divided by three.
                        GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, databuffer, 0, databuffer.Length / 3);
                        pass.End();
                    }
                }
                basiceffect.End();

            }//Vertex shading
            else if (GraphicsOptions.ShaderSetting == ShaderMode.High)
            {
                terrainEffect.Parameters["World"].SetValue(Matrix.Identity);
                terrainEffect.Parameters["View"].SetValue(Camera.View);
                terrainEffect.Parameters["Projection"].SetValue(Camera.Projection);
                // With an identity world matrix, this transpose and inverse both yield the
                // identity.
                Matrix worldTransposeInverse = Matrix.Transpose(Matrix.Identity);
                terrainEffect.Parameters["InvWVP"].SetValue(Matrix.Invert(worldTransposeInverse));
                terrainEffect.Parameters["CameraPosition"].SetValue(Camera.Position);
                float AmbientIntensity = .1f;
                Vector4 AmbientColor = Color.White.ToVector4();
                float DiffuseIntensity = 1;
                terrainEffect.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
                terrainEffect.Parameters["AmbientColor"].SetValue(AmbientColor);
                terrainEffect.Parameters["DiffuseIntensity"].SetValue(DiffuseIntensity);
                terrainEffect.Parameters["SpecularIntensity"].SetValue(DiffuseIntensity / 4f);
                terrainEffect.Parameters["SpecularHighLight"].SetValue(100f);
                terrainEffect.Parameters["Light0"].SetValue(new Vector3(1000, 1000, -2500));
                GraphicsDevice.VertexDeclaration = decl;
                terrainEffect.Begin();
                //there is an effect meaning that layers of different transparenty dont draw right, so here is the manual fix
                //Draw opaque splats, no layering
                GraphicsDevice.RenderState.AlphaBlendEnable = false;
                GraphicsDevice.RenderState.DepthBufferEnable = true;
                GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                foreach (EffectPass pass in terrainEffect.CurrentTechnique.Passes)
                {
                    foreach (KeyValuePair<TerrainInfo, List<VertexPositionColorTexture>> terrainInfo in sorted)
                    {
                        // Opaque groups (Alpha exactly 1) are drawn first with depth writes on.
                        // Translucent groups follow with blending on and depth writes off, so they
                        // are depth-tested against the opaque terrain without occluding each
                        // other.
                        if (terrainInfo.Key.Alpha == 1)
                        {
                            terrainEffect.Parameters["Texture"].SetValue(terrainInfo.Key.Texture);
                            terrainEffect.Parameters["NoiseOn"].SetValue(GraphicsOptions.NoiseTexture);
                            if(GraphicsOptions.NoiseTexture)
                                terrainEffect.Parameters["BumpMap"].SetValue(terrainInfo.Key.BumpMap);
                            terrainEffect.Parameters["Alpha"].SetValue(terrainInfo.Key.Alpha);
                            pass.Begin();
                            VertexPositionColorTexture[] databuffer = terrainInfo.Value.ToArray();
                            GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, databuffer, 0, databuffer.Length / 3);
                            pass.End();
                        }
                    }
                }

                //Draw translucent splats
                GraphicsDevice.RenderState.AlphaBlendEnable = true;
                GraphicsDevice.RenderState.DepthBufferEnable = true;
                // These render states are still set when the method returns.
                GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
                foreach (EffectPass pass in terrainEffect.CurrentTechnique.Passes)
                {
                    foreach (KeyValuePair<TerrainInfo, List<VertexPositionColorTexture>> terrainInfo in sorted)
                    {
                        if (terrainInfo.Key.Alpha < 1)
                        {
                            terrainEffect.Parameters["Texture"].SetValue(terrainInfo.Key.Texture);
                            terrainEffect.Parameters["NoiseOn"].SetValue(GraphicsOptions.NoiseTexture);
                            if (GraphicsOptions.NoiseTexture)
                                terrainEffect.Parameters["BumpMap"].SetValue(terrainInfo.Key.BumpMap);
                            terrainEffect.Parameters["Alpha"].SetValue(terrainInfo.Key.Alpha);
                            pass.Begin();
                            VertexPositionColorTexture[] databuffer = terrainInfo.Value.ToArray();
                            GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, databuffer, 0, databuffer.Length / 3);
                            pass.End();
                        }
                    }
                }
                terrainEffect.End();
            }
            // Props are drawn after the terrain in every shader mode.
            foreach (ModelComponent model in props)
            {
                model.DrawItem(gameTime, 1.0f, 0.5f, 1, GraphicsOptions.ShaderSetting);
            }
        }
        /// <summary>
        /// Distance is measured from the world position of each quad's lower grid corner (key.X,
        /// key.Y), not from the cell centre.
        /// </summary>
        public void ShadeQuads(Vector3 position, float distance, Color color)
        {
            foreach (Point key in RenderQuads.Keys)
            {
                Vector3 pt = HeightMap.Grid2World(key.X, key.Y);
                Vector3 vect = pt - position;
                if (vect.Length() < distance)
                {
                    ShadeTerrainQuad(RenderQuads[key], color);
                }
            }
        }
        /// <summary>
        /// Rectangle.Contains treats Right and Bottom as exclusive, so a rectangle of (2,2,3,3)
        /// covers cells 2 to 4 on each axis.
        /// </summary>
        public void ShadeQuads(Rectangle rectangle, Color color)
        {
            foreach (Point key in RenderQuads.Keys)
            {
                if (rectangle.Contains(key))
                {
                    ShadeTerrainQuad(RenderQuads[key], color);
                }
            }
        }
        public void ShadeQuads(Point point, Color color)
        {
            // OnMap accepts index GridSize - 1, but no quad exists there, hence the extra key
            // check.
            if (!HeightMap.OnMap(point.X, point.Y) || !RenderQuads.ContainsKey(point))
                return;
            ShadeTerrainQuad(RenderQuads[point], color);
        }
        /// <summary>
        /// Each call blends 30% toward the colour, so repeated calls compound (two calls leave 0.7
        /// * 0.7 = 0.49 of the original) until ResetBuffer restores the colours from Quads.
        /// </summary>
        private void ShadeTerrainQuad(TerrainQuad quad, Color color)
        {
            for (int i = 0; i < quad.Vertices.Count; i++)
            {
                quad.Vertices[i] = new VertexPositionColorTexture(quad.Vertices[i].Position, Color.Lerp(quad.Vertices[i].Color, color, .3f), quad.Vertices[i].TextureCoordinate);
            }
        }
        /// <summary>
        /// Tints every vertex at grid point (X, Y) across the 3x3 block of cells around it. Only
        /// the cells whose corners include that point have matching vertices; the rest change
        /// nothing.
        /// </summary>
        public void ShadeVertex(Point point, Color color)
        {
            if (!HeightMap.OnMap(point.X, point.Y))
                return;
            Vector3 realpoint = HeightMap.Grid2World(point.X, point.Y);
            ShadeQuadVertex(new Point(point.X - 1, point.Y - 1), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X - 1, point.Y), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X - 1, point.Y + 1), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X, point.Y - 1), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X, point.Y), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X, point.Y + 1), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X + 1, point.Y - 1), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X + 1, point.Y), realpoint, point, color);
            ShadeQuadVertex(new Point(point.X + 1, point.Y + 1), realpoint, point, color);
        }
        private void ShadeQuadVertex(Point thisPt, Vector3 realPoint, Point point, Color color)
        {
            if (!RenderQuads.ContainsKey(thisPt))
                return;
            for (int i = 0; i < RenderQuads[thisPt].Vertices.Count; i++)
            {
                VertexPositionColorTexture vertex = RenderQuads[thisPt].Vertices[i];
                // The exact match works only while the stored positions come from the same
                // Grid2World results, so heights changed after UpdateVertexBuffer will not match.
                if (vertex.Position.Equals(realPoint))
                {
                    RenderQuads[thisPt].Vertices[i] = new VertexPositionColorTexture(vertex.Position, Color.Lerp(vertex.Color, color, .3f), vertex.TextureCoordinate);
                }
            }
        }
        /// <summary>
        /// Rebuilds RenderQuads through the TerrainQuad copy constructor, which discards all tints.
        /// </summary>
        public void ResetBuffer()
        {
            RenderQuads.Clear();
            foreach (KeyValuePair<Point, TerrainQuad> pair in Quads)
            {
                RenderQuads.Add(pair.Key, new TerrainQuad(pair.Value));
            }
        }
        public void SetStartingCamera()
        {
            // Aims at the middle of the far grid edge (y = GridSize - 1). With GridSize 65 and
            // XScale 10, that point is world (320, h, 640), the target is (320, 0, 40) and the
            // camera sits at (320, 400, 940).
            Vector3 centerGrid = HeightMap.Grid2World((HeightMap.GridSize - 1) / 2f, HeightMap.GridSize - 1);
            Camera.Target = new Vector3(centerGrid.X, 0, centerGrid.Z - 600);
            Camera.Position = new Vector3(centerGrid.X, 400, centerGrid.Z + 300);
        }
        public void ResetDefaultTexture(string newTexture)
        {
            // Clearing the cache makes GetDefaultTexture look up the new name. Every quad is
            // repainted, replacing any custom textures.
            DefaultTerrainTexture = null;
            DefaultTextureFile = newTexture;
            foreach (Point point in Quads.Keys)
            {
                SetQuadTexture(point, GetDefaultTexture());
            }
        }
        /// <summary>
        /// Points outside Quads are ignored. A successful change also rebuilds RenderQuads,
        /// dropping any tints.
        /// </summary>
        public void SetQuadTexture(Point point, TerrainInfo paint)
        {
            if (Quads.ContainsKey(point))
            {
                Quads[point].TerrainTexture = paint;
                ResetBuffer();
            }
        }
        /// <summary>
        /// Writes, in this order: default texture, grid size, ZScale, XScale, the GridSize^2
        /// heights (i outer, j inner), the quad count followed by X;Y;texture filename per quad,
        /// and the prop count followed by name;packed colour;X;Y;Z;YRotation per prop. Every value,
        /// including the last, is followed by ';'. Unpack must read in this same order.
        /// </summary>
        public string Pack()
        {
            List<object> values = new List<object>();
            values.Add(DefaultTextureFile);//default texture
            values.Add(HeightMap.GridSize);//grid size
            values.Add(HeightMap.ZScale);//zscale
            values.Add(HeightMap.XScale);//xscale
            for (int i = 0; i < HeightMap.GridSize; i++)
            {
                for (int j = 0; j < HeightMap.GridSize; j++)
                {
                    // Integer grid points hit GetHeight's exact-sample case, so this is the stored
                    // height, not an interpolated value.
                    values.Add(HeightMap.Grid2World(i, j).Y);//height value
                }
            }
            values.Add(Quads.Count);
            foreach (KeyValuePair<Point, TerrainQuad> pair in Quads)
            {
                values.Add(pair.Key.X);//point quad
                values.Add(pair.Key.Y);//point quad
                values.Add(pair.Value.TerrainTexture.Filename);//terrain texture for the quad
            }
            values.Add(props.Count);
            foreach (ModelComponent prop in props)
            {
                values.Add(prop.ModelName);
                values.Add(prop.ColorTint.PackedValue);
                values.Add(prop.X);
                values.Add(prop.Y);
                values.Add(prop.Z);
                values.Add(prop.YRotation);
            }
            StringBuilder strbld = new StringBuilder();
            foreach (object obj in values)
            {
                strbld.Append(obj.ToString() + ";");
            }
            return strbld.ToString();
        }
        public void Unpack(string packedString)
        {
            // Quads is cleared so SetHeightMap below builds every cell fresh with the default
            // texture.
            Quads.Clear();
            // Iterates over a copy because RemoveProp removes items from props during the loop.
            foreach (ModelComponent prop in props.ToArray())
            {
                RemoveProp(prop);
            }
            props.Clear();
            string[] split = packedString.Split(';');
            // Reversing before building the stack makes Pop return values in the order Pack wrote
            // them; the trailing empty element from the final ';' ends up at the bottom and is
            // never read.
            Stack<string> values = new Stack<string>(split.Reverse());
            DefaultTextureFile = values.Pop();//default texture
            int gridSize = int.Parse(values.Pop());//grid size
            float zScale = float.Parse(values.Pop());//zscale
            float xScale = float.Parse(values.Pop());//xscale
            // Builds a flat map of the right size; heights are then filled in and the geometry is
            // rebuilt by UpdateVertexBuffer, which keeps the default textures because the quads
            // now exist.
            SetHeightMap(gridSize, zScale, xScale);
            for (int i = 0; i < gridSize; i++)
            {
                for (int j = 0; j < gridSize; j++)
                {
                    HeightMap.SetHeight(i, j, float.Parse(values.Pop()));
                }
            }
            UpdateVertexBuffer();
            int count = int.Parse(values.Pop());
            for (int i = 0; i < count; i++)
            {
                Point point;
                point.X = int.Parse(values.Pop());
                point.Y = int.Parse(values.Pop());
                // The Dictionary indexer throws KeyNotFoundException if the packed point is not in
                // the rebuilt Quads.
                TerrainQuad quad = Quads[point];
                string file = values.Pop();
                quad.TerrainTexture = TerrainDB.TerrainTypes[file];
            }
            int propCount = int.Parse(values.Pop());
            // Loaded props get a new parent group named "props", not modelparent, which AddProp
            // uses.
            BrickGroup parent = new BrickGroup(null, BWGame, this, Camera, "props");
            for (int i = 0; i < propCount; i++)
            {
                string model = values.Pop();
                ModelComponent prop = new ModelComponent(BWGame, Camera, model, parent);
                prop.ColorTint.PackedValue = uint.Parse(values.Pop());
                float x = float.Parse(values.Pop());
                // The packed Y value is passed as the height argument of MoveTo.
                float heightMod = float.Parse(values.Pop());
                float z = float.Parse(values.Pop());
                prop.MoveTo(x, heightMod, z);
                float rotation = float.Parse(values.Pop());
                prop.Turn(0, rotation, 0);
                props.Add(prop);
                BWGame.Components.Add(prop);
            }
        }
    }
}
