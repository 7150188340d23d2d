/*
 * Draws a large translucent water-textured square at y = 0 with a supplied camera. The constructor
 * builds the four corner vertices and adds the component to the game, and LoadContent creates the
 * effect and loads the texture, so DrawPlane must run only after content is loaded. DrawPlane
 * turns off depth writes while it draws and then restores the setting it found.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    public class PlaneRender : BWDrawableGameComponent
    {
        public PlaneRender(BrikWars game, Camera camera) : base(game)
        {
            Camera = camera;
            vertList = new List<VertexPositionNormalTexture>();
            // The square spans -4000 to 4000 on X and Z, and the texture is stretched once across
            // it.
            const int size = 4000;
            // The vertices go in triangle-strip order, so the four corners make two triangles that
            // share an edge.
            vertList.Add(new VertexPositionNormalTexture(
                new Vector3(size, 0, -size), 
                Vector3.Up, 
                new Vector2(1, 0)));
            vertList.Add(new VertexPositionNormalTexture(
                new Vector3(size, 0, size),
                Vector3.Up,
                new Vector2(1, 1)));
            vertList.Add(new VertexPositionNormalTexture(
                new Vector3(-size, 0, -size),
                Vector3.Up,
                new Vector2(0, 0)));
            vertList.Add(new VertexPositionNormalTexture(
                new Vector3(-size, 0, size),
                Vector3.Up,
                new Vector2(0, 1)));

            BWGame.Components.Add(this);
        }

        #region STATE
        private List<VertexPositionNormalTexture> vertList;
        private BasicEffect effect;
        private Camera Camera;
        private VertexDeclaration decl;
        private Texture2D tex;
        #endregion 

        #region DRAWABLE GAME COMPONENT
        protected override void LoadContent()
        {
            this.effect = new BasicEffect(GraphicsDevice, null);
            this.tex = BWGame.Content.Load<Texture2D>(@"Textures/water");
            base.LoadContent();
        }
        #endregion 

        public void DrawPlane()
        {
            bool oldWriteDepth = GraphicsDevice.RenderState.DepthBufferWriteEnable;
            // With depth writes off, objects drawn later behind the translucent water still show
            // through it.
            GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            // matrices
            this.effect.World = Matrix.Identity;
            this.effect.View = Camera.View;
            this.effect.Projection = Camera.Projection;
            this.effect.Alpha = 0.4f;
            this.effect.TextureEnabled = true;
            this.effect.VertexColorEnabled = false;
            // The vertex declaration is created once, on the first draw.
            if (this.decl == null)
            {
                this.decl = new VertexDeclaration(GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            }
            GraphicsDevice.VertexDeclaration = this.decl;

            // draw
            effect.Begin();
            foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
            {
                this.effect.Texture = this.tex;
                pass.Begin();
                // Four strip vertices give 2 triangles; the list is copied to a new array on every
                // draw.
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertList.ToArray(), 0, 2);
                pass.End();
            }
            this.effect.End();
            
            // clean up
            GraphicsDevice.RenderState.DepthBufferWriteEnable = oldWriteDepth;
        }


    }
}
