/*
 * Draws one brick model in the world and gives it hit shapes. The model is loaded on first use
 * from one of three content folders through a content manager owned by this component. A merged
 * bounding sphere and a box per mesh are then computed from it. Callers can highlight or hide
 * single meshes, and DrawItem culls the model and each mesh against the camera frustum, sets up
 * effects for the chosen shader mode and draws what remains. Highlight and hide changes therefore
 * show on the next draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Windows.Forms;

namespace BrikWars
{
    public class ModelComponent : TransformableComponent
    {
        /// <summary>
        /// The merge of all mesh spheres in model space; DrawItem moves only its centre into the
        /// world and uses the radius unscaled.
        /// </summary>
        public BoundingSphere BoundingSphere;
        
		Effect ModelShader;
        BasicEffect BasicEffect;

        /// <summary>
        /// Shared by every instance and loaded once, on the first draw with the noise option on.
        /// </summary>
        static Texture2D noiseTex;
        static Texture2D bumpTex;

        /// <summary>
        /// This component's own manager, so UnloadModel calls Unload on it and not on Game.Content.
        /// </summary>
        CustomContentManager manager;

        /// <summary>
        /// One box per mesh, built from the mesh's own vertices without transforming them; meshes
        /// with no vertices have no entry.
        /// </summary>
        public Dictionary<ModelMesh, BoundingBox> BoundingBoxes = new Dictionary<ModelMesh, BoundingBox>();

        public Color ColorTint = Color.White;
        private Model _model;
        /// <summary>
        /// Reading Model loads it when needed, so the first access can throw if no content folder
        /// holds the name.
        /// </summary>
        public Model Model {
            get
            {
                if (_model == null)
                {
                    LoadContent();
                }
                return _model;
            }
        }
        public string ModelName;

        public Camera Camera;

        public BrickGroup Parent;

        

        /// <summary>
        /// These meshes are drawn in their set colour with stronger ambient light instead of the
        /// default dark ambient.
        /// </summary>
        Dictionary<ModelMesh, Color> HighlightMeshes = new Dictionary<ModelMesh, Color>();

        /// <summary>
        /// DrawItem skips these meshes, but they remain in the model and in BoundingBoxes.
        /// </summary>
        List<ModelMesh> DeletedMeshes = new List<ModelMesh>();

        public ModelComponent(BrikWars game, Camera camera, string model, BrickGroup parent)
            : base(game)
        {
            this.Camera = camera;
            this.ModelName = model;
            Parent = parent;
            manager = new CustomContentManager(Game.Content.ServiceProvider);

            Rotate(MathHelper.ToRadians(180), MathHelper.ToRadians(0), MathHelper.ToRadians(0));
        }

        public override string ToString()
        {
            return Parent.ToString() + ":" + ModelName;
        }

        /// <summary>
        /// Boxes are built with an identity matrix, so they are in each mesh's own coordinates
        /// rather than in world coordinates.
        /// </summary>
        public void UpdateBoundingSphere()
        {
            BoundingSphere bs = new BoundingSphere();
            foreach (ModelMesh mesh in Model.Meshes)
            {
                bs = BoundingSphereHelper.CreateMerged(bs, mesh.BoundingSphere);
            }
            this.BoundingSphere = bs;


            List<Vector3> vertexList;
            List<Extractor.TriangleVertexIndices> triangleList;
            Matrix identity;
            BoundingBox bb;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                vertexList = new List<Vector3>();
                triangleList = new List<Extractor.TriangleVertexIndices>();
                identity = Matrix.Identity;
                Extractor.ExtractModelMeshData(mesh, ref identity, vertexList, triangleList, "", false);

                // Entries are updated in place, and a mesh that now yields no vertices loses any
                // earlier box, so repeated calls leave no stale entries.
                if (vertexList.Count > 0)
                {
                    bb = BoundingBox.CreateFromPoints(vertexList);
                    if (BoundingBoxes.ContainsKey(mesh))
                    {
                        BoundingBoxes[mesh] = bb;
                    }
                    else
                    {
                        BoundingBoxes.Add(mesh, bb);
                    }
                }
                else
                {
                    if (BoundingBoxes.ContainsKey(mesh))
                    {
                        BoundingBoxes.Remove(mesh);
                    }
                }

            }
        }

        /// <summary>
        /// Tries Content/Models, then Props, then Constructs; only when all three fail is the error
        /// logged, shown in a message box and rethrown. The model shader comes through
        /// Game.Content, not through this component's manager.
        /// </summary>
        protected override void LoadContent()
        {
            if (string.IsNullOrEmpty(this.ModelName))
            {
                throw new ApplicationException("No ModelName property set");
            }
            try
            {
                _model = manager.Load<Model>("Content/Models/" + this.ModelName);
            }
            catch (Exception)
            {
                try
                {
                    _model = manager.Load<Model>("Content/Models/Props/" + this.ModelName);
                }
                catch (Exception)
                {
                    try
                    {
                        _model = manager.Load<Model>("Content/Models/Constructs/" + this.ModelName);
                    }
                    catch (Exception e)
                    {
                        DebugLog.Write("Couldnt find object:" + this.ModelName);
                        DebugLog.Write(e);

                        MessageBox.Show("Couldnt find object:" + this.ModelName);
                        throw e;
                    }
                }
            }

			ModelShader = Game.Content.Load<Effect>("modelshader");
            
            // Bounds are computed as soon as the model is loaded, so hit tests can use them before
            // any draw.
            UpdateBoundingSphere();
            base.LoadContent();
        }

        /// <summary>
        /// Calls Unload on this component's manager only, and _model keeps its reference.
        /// </summary>
        public void UnloadModel()
        {
            manager.Unload();
        }

        /// <summary>
        /// A null mesh is ignored, and a mesh that is already highlighted just gets the new colour.
        /// </summary>
        public void HighLightMesh(ModelMesh mesh, Color color)
        {
            if (mesh != null)
            {
                if (HighlightMeshes.ContainsKey(mesh))
                {
                    HighlightMeshes[mesh] = color;
                    return;
                }
                HighlightMeshes.Add(mesh, color);
            }
        }

        public void HighLightClear()
        {
            HighlightMeshes.Clear();
        }

        public void HighLightRemove(ModelMesh selectedMesh)
        {
            HighlightMeshes.Remove(selectedMesh);
        }

        /// <summary>
        /// Null means the mesh has no highlight.
        /// </summary>
        public Color? HighLightGet(ModelMesh selectedMesh)
        {
            if (HighlightMeshes.ContainsKey(selectedMesh))
            {
                return HighlightMeshes[selectedMesh];
            }
            return null;
        }

        /// <summary>
        /// A mesh is listed once however often it is deleted, and DeleteMeshesClear shows all of
        /// them again.
        /// </summary>
        public void DeleteMesh(ModelMesh selectedMesh)
        {
            if (selectedMesh != null)
            {
                if (!DeletedMeshes.Contains(selectedMesh))
                {
                    DeletedMeshes.Add(selectedMesh);
                }
            }
        }

        public void DeleteMeshesClear()
        {
            DeletedMeshes.Clear();
        }

        /// <summary>
        /// Returns false when the whole model is outside the frustum and true otherwise, even if
        /// every mesh was skipped. Mode 3 ignores alpha, blend and diffuseIntensity; any other
        /// unlisted mode sets no effect parameters but still draws the meshes.
        /// </summary>
        public bool DrawItem(GameTime gameTime, float alpha, float blend, float diffuseIntensity, int ShaderVersion)
        {

            BoundingFrustum cf = Camera.BoundingFrustum;
            Matrix wm = World;

            BoundingSphere sceneSphere = new BoundingSphere();
            sceneSphere.Center = Vector3.Transform(BoundingSphere.Center, wm);
            sceneSphere.Radius = BoundingSphere.Radius;
            if (cf.Contains(sceneSphere) == ContainmentType.Disjoint)
            {
                return false;
            }

            if (noiseTex == null && GraphicsOptions.NoiseTexture)
            {
                noiseTex = Game.Content.Load<Texture2D>("Textures/noise");
                bumpTex = Game.Content.Load<Texture2D>("Textures/noise_bump");
            }

            GraphicsDevice.RenderState.CullMode = CullMode.None;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.AlphaTestEnable = true;

            // Mixes the part's own tint with the unit's: blend 0 gives the part colour, blend 1
            // the unit colour, and 0.5 lands halfway between them.
            Color ambientColor = Color.Lerp(ColorTint, Parent.ColorTint, blend);

            foreach (ModelMesh mesh in Model.Meshes)
            {
                // The mesh's bone transform comes before the component's world matrix, so each
                // mesh sits where the model places it.
                Matrix meshWorld = mesh.ParentBone.Transform * World;

                BoundingSphere sfscene = new BoundingSphere();
                sfscene.Center = Vector3.Transform(mesh.BoundingSphere.Center, meshWorld);
                sfscene.Radius = mesh.BoundingSphere.Radius;
                // Each mesh is culled on its own with its radius unscaled, and hidden meshes are
                // skipped.
                if (cf.Contains(sfscene) != ContainmentType.Disjoint && !DeletedMeshes.Contains(mesh))
                {
                    float ambientIntensity;
                    Vector4 ambientColorVector;
                    // Highlighted meshes get 0.8 ambient in their highlight colour; all others get
                    // a fixed dark grey at 0.3.
                    if (HighlightMeshes.ContainsKey(mesh))
                    {
                        ambientIntensity = 0.8f;
                        ambientColorVector = HighlightMeshes[mesh].ToVector4();
                    }
                    else
                    {
                        ambientIntensity = 0.3f;
                        ambientColorVector = new Vector4(0.1f, 0.1f, 0.1f, 1);
                    }
                    switch(ShaderVersion)
                    {
                        case ShaderMode.Basic:
                        {
                            // version 2 put the custom shader on the parts: draw them with a basic effect again
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                // A single BasicEffect per component replaces any other effect and
                                // is shared by all those parts. This works because each mesh's
                                // parameters are set and the mesh is drawn before the next mesh
                                // sets them.
                                if (!(part.Effect is BasicEffect))
                                {
                                    if (BasicEffect == null)
                                    {
                                        BasicEffect = new BasicEffect(GraphicsDevice, null);
                                    }
                                    part.Effect = BasicEffect;
                                }
                            }
                            // Ambient light comes from the highlight or dark grey colour, and
                            // diffuse comes from the blended tint scaled by diffuseIntensity.
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.Alpha = alpha;
                                effect.TextureEnabled = false;
                                effect.VertexColorEnabled = false;
                                effect.PreferPerPixelLighting = false;
                                effect.EnableDefaultLighting();
                                effect.SpecularPower = 8;
                                effect.AmbientLightColor = new Vector3(ambientColorVector.X, ambientColorVector.Y, ambientColorVector.Z);
                                effect.DiffuseColor = diffuseIntensity * ambientColor.ToVector3();
                                effect.World = meshWorld;
                                effect.View = Camera.View;
                                effect.Projection = Camera.Projection;
                            }
                        }break;
                        case ShaderMode.High:
                        {
                            // Every part gets the model shader, even one that held a BasicEffect,
                            // so returning to Basic mode depends on the replacement step there.
                            foreach (ModelMeshPart effect in mesh.MeshParts)
                            {
                                effect.Effect = ModelShader;
                                ModelShader.Parameters["World"].SetValue(meshWorld);
                                ModelShader.Parameters["View"].SetValue(Camera.View);
                                ModelShader.Parameters["Projection"].SetValue(Camera.Projection);

                                Matrix worldTranspose = Matrix.Transpose(meshWorld);
                                // InvWVP receives the inverse of the transposed mesh world matrix,
                                // with no view or projection folded in.
                                ModelShader.Parameters["InvWVP"].SetValue(Matrix.Invert(worldTranspose));

                                ModelShader.Parameters["CameraPosition"].SetValue(Camera.Position);

                                ModelShader.Parameters["AmbientIntensity"].SetValue(ambientIntensity);
                                ModelShader.Parameters["AmbientColor"].SetValue(ambientColorVector);

                                ModelShader.Parameters["DiffuseIntensity"].SetValue(diffuseIntensity);
                                ModelShader.Parameters["DiffuseColor"].SetValue(ambientColor.ToVector4());

                                // Specular strength is a quarter of diffuse, so 0.8 gives 0.2.
                                ModelShader.Parameters["SpecularIntensity"].SetValue(diffuseIntensity / 4);

                                ModelShader.Parameters["SpecularHighLight"].SetValue(100f);
                                ModelShader.Parameters["Light0"].SetValue(new Vector3(1000, 1000, 2500));

								ModelShader.Parameters["Alpha"].SetValue(alpha);

                                // The textures are set only when noise is on, matching the
                                // condition under which they were loaded above.
                                ModelShader.Parameters["NoiseOn"].SetValue(GraphicsOptions.NoiseTexture); 
                                if (GraphicsOptions.NoiseTexture)
                                {
                                    ModelShader.Parameters["Texture"].SetValue(noiseTex);
                                    ModelShader.Parameters["BumpMap"].SetValue(bumpTex);
                                }
                            }
                        }break;
                        case 3:
                        {
                            // Mode 3 draws opaque, with both alpha states off and Alpha fixed at
                            // 1.
                            GraphicsDevice.RenderState.AlphaBlendEnable = false;
                            GraphicsDevice.RenderState.AlphaTestEnable = false;
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                Effect effect = part.Effect;
                                BasicEffect shader;
                                
                                if(effect.GetType() == typeof(BasicEffect))
                                {
                                    shader = (BasicEffect)effect;
                                }
                                else
                                {
                                    if(BasicEffect == null)
                                    {
                                        BasicEffect = new BasicEffect(GraphicsDevice, null);
                                    }                                    
                                    shader = BasicEffect;
                                    part.Effect = shader;
                                }
            
                                Color tint;
                                // A unit without an army is drawn white; otherwise ambient and
                                // diffuse both take the army's colour.
                                if(this.Parent.ParentArmy != null)
                                {
                                    tint = this.Parent.ParentArmy.ColorTint;
                                }
                                else
                                {
                                    tint = Color.White;
                                }
                                shader.Alpha = 1.0f;
                                shader.TextureEnabled = false;
                                shader.VertexColorEnabled = false;
                                shader.PreferPerPixelLighting = false;
                                shader.EnableDefaultLighting();
                                shader.AmbientLightColor = tint.ToVector3();
                                shader.DiffuseColor = tint.ToVector3();
                                shader.World = meshWorld;
                                shader.View = Camera.View;
                                shader.Projection = Camera.Projection;
                            }
                        }break;
                    }
                    // Each mesh is drawn right after its effects are set, inside the visibility
                    // test.
                    mesh.Draw();
                }
            }
            return true;
        }
    }
}
