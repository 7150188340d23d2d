// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): the device, 2D drawing and the vertex
// types. The back buffer is a System.Drawing bitmap shown in the game's window: Clear fills it, and
// SpriteBatch draws flat-coloured textures and text on it. 3D drawing (DrawUserPrimitives, vertex
// declarations, render states) does nothing; shaders, multisampling and surface formats are left out.
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Drawing.Text;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Forms = System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }

    public enum FillMode { Point, WireFrame, Solid }

    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;

        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inverse = Matrix.Invert(world * view * projection);
            Vector3 clip = new Vector3(
                (source.X - X) / Width * 2f - 1f,
                -((source.Y - Y) / Height * 2f - 1f),
                (source.Z - MinDepth) / (MaxDepth - MinDepth));
            Vector3 result = Vector3.Transform(clip, inverse);
            float w = clip.X * inverse.M14 + clip.Y * inverse.M24 + clip.Z * inverse.M34 + inverse.M44;
            return result / w;
        }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public FillMode FillMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public class GraphicsDevice
    {
        private Bitmap backBuffer;
        internal Drawing.Graphics Surface;

        internal GraphicsDevice(int width, int height)
        {
            RenderState = new RenderState();
            Resize(width, height);
        }

        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        internal void Resize(int width, int height)
        {
            if (backBuffer != null)
            {
                Surface.Dispose();
                backBuffer.Dispose();
            }
            backBuffer = new Bitmap(width, height);
            Surface = Drawing.Graphics.FromImage(backBuffer);
            Surface.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            Viewport v = new Viewport();
            v.Width = width;
            v.Height = height;
            v.MaxDepth = 1;
            Viewport = v;
        }

        public void Clear(Color color)
        {
            Surface.Clear(System.Drawing.Color.FromArgb(color.R, color.G, color.B));
        }

        /// <summary>
        /// Draws nothing in this stub, so 3D geometry never appears; XNA renders the primitives.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount)
        {
        }

        internal void Present(Forms.Form window)
        {
            using (Drawing.Graphics g = window.CreateGraphics())
            {
                g.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }
    }

    public abstract class Texture
    {
        public string Name { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color Color = Color.White;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        // Sets the texture's one colour from the first element, read as XNA 3.1 reads a Color surface.
        public void SetData<T>(T[] data) where T : struct
        {
            // Only the first element counts, so the whole texture takes one colour; XNA keeps each
            // pixel's own value.
            object first = data[0];
            if (first is Rgba32)
            {
                Color.PackedValue = ((Rgba32)first).PackedValue;
            }
            else if (first is Color)
            {
                Color = (Color)first;
            }
        }
    }

    public class SpriteFont
    {
        internal readonly Font Font;

        internal SpriteFont(string family, float size)
        {
            Font = new Font(family, size, GraphicsUnit.Pixel);
            LineSpacing = (int)Math.Ceiling(Font.GetHeight());
        }

        public int LineSpacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            using (Bitmap b = new Bitmap(1, 1))
            using (Drawing.Graphics g = Drawing.Graphics.FromImage(b))
            {
                SizeF size = g.MeasureString(text, Font, new PointF(0, 0), StringFormat.GenericTypographic);
                return new Vector2(size.Width, Math.Max(size.Height, LineSpacing));
            }
        }
    }

    public class SpriteBatch
    {
        private readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End do nothing: each Draw paints the back buffer at once, whereas XNA's
        /// SpriteBatch by default queues sprites and draws them at End.
        /// </summary>
        public void Begin() { }

        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Color t = texture.Color;
            System.Drawing.Color tinted = System.Drawing.Color.FromArgb(t.A * color.A / 255,
                t.R * color.R / 255, t.G * color.G / 255, t.B * color.B / 255);
            using (SolidBrush brush = new SolidBrush(tinted))
            {
                device.Surface.FillRectangle(brush, destinationRectangle.X, destinationRectangle.Y,
                    destinationRectangle.Width, destinationRectangle.Height);
            }
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            using (SolidBrush brush = new SolidBrush(ToDrawing(color)))
            {
                device.Surface.DrawString(text, spriteFont.Font, brush, position.X, position.Y, StringFormat.GenericTypographic);
            }
        }

        private static System.Drawing.Color ToDrawing(Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionColorTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }
    }

    public struct VertexPositionNormalTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }
    }
}
