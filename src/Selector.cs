using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    /// <summary>
    /// helper class to test if 3d objects (or planes of some sort) are 'pointed at' by the cursor
    /// provides helper methods to easily access those planes and objects
    /// </summary>
    public class Selector
    {
        /// <summary>
        /// Graphics device whose viewport unprojects the mouse position; the camera supplies the
        /// view and projection.
        /// </summary>
        public GraphicsDevice Device;
        public Camera Camera;

        /// <summary>
        /// sets up a helper object for easy cursor selection in 3d
        /// </summary>
        /// <param name="device">graphicsdevice to unproject from</param>
        /// <param name="camera">camer to use for unprojecting</param>
        public Selector(GraphicsDevice device, Camera camera)
        {
            Device = device;
            Camera = camera;
        }

        /// <summary>
        /// determines if cursor collides with any brick of the group and returns the closest hit distance
        /// </summary>
        public float? DoesCursorSelect(BrickGroup group)
        {
            // Stays null when the group has no bricks or the ray misses all of them; otherwise it
            // holds the nearest hit distance along the cursor ray.
            float? smallestSelect = null;
            foreach (ModelComponent item in group.Bricks.Values)
            {
                float? result = DoesCursorSelect(item);
                if (result != null
                    && (smallestSelect == null || result < smallestSelect))
                    smallestSelect = result;
            }
            return smallestSelect;
        }

        /// <summary>
        /// Returns the distance along the cursor ray to the brick's bounding sphere, or null on a
        /// miss.
        /// </summary>
        public float? DoesCursorSelect(ModelComponent model)
        {
            Ray cursorRay = CursorRay();
            // make a transformed bounding sphere with information gathered from modelcomontent
            Vector3 center = Vector3.Transform(model.BoundingSphere.Center, model.World);
            BoundingSphere scaledSphere = new BoundingSphere(center, model.BoundingSphere.Radius);
            return cursorRay.Intersects(scaledSphere);
        }

        public ModelMesh GetMeshSelect(BrickGroup group)
        {
            Ray cursorRay = CursorRay();
            float? smallestSelect = null;
            ModelMesh smallestMesh = null;
            foreach (ModelComponent component in group.Bricks.Values)
            {
                foreach (ModelMesh mesh in component.Model.Meshes)
                {
                    // A mesh with no entry in BoundingBoxes can never be selected.
                    if (component.BoundingBoxes.ContainsKey(mesh))
                    {
                        // Moving all eight corners and rebuilding an axis-aligned box keeps the
                        // mesh enclosed after rotation, though the rebuilt box can be larger than
                        // the mesh.
                        Vector3[] corners = component.BoundingBoxes[mesh].GetCorners();
                        for (int i = 0; i < corners.Length; i++)
                            corners[i] = Vector3.Transform(corners[i], component.World);
                        BoundingBox scaledBox = BoundingBox.CreateFromPoints(corners);
                        float? result = cursorRay.Intersects(scaledBox);
                        if (result.HasValue
                            && (smallestSelect == null || result < smallestSelect))
                        {
                            smallestSelect = result;
                            smallestMesh = mesh;
                        }
                    }
                }
            }
            return smallestMesh;
        }

        public Vector2? DoesCursorSelectPlane()
        {
            Ray cursorRay = CursorRay();
            // Ground plane y = 0; the result is null when the ray runs parallel to it or the plane
            // lies behind the ray origin.
            Plane plane = new Plane(new Vector3(0, 1, 0), 0f);
            float? result = cursorRay.Intersects(plane);
            if (result.HasValue)
            {
                Vector3 pos3d = cursorRay.Position + cursorRay.Direction * result.Value;
                // Only the world X and Z of the hit are returned; Y is always 0 on this plane.
                return new Vector2(pos3d.X, pos3d.Z);
            }
            return null;
        }

        public Point? DoesCursorSelectPointOnTerrain(Terrain terrain)
        {
            return SelectPointOnTerrain(terrain, 0f);
        }
        public Point? DoesCursorSelectQuadOnTerrain(Terrain terrain)
        {
            // Shifting each sample half a grid step in both axes makes the returned Point name the
            // quad whose corner is (i, j).
            return SelectPointOnTerrain(terrain, 0.5f);
        }
        private Point? SelectPointOnTerrain(Terrain terrain, float offset)
        {
            Ray cursorRay = CursorRay();
            // generate bounding spheres for each heightmap point
            Dictionary<Point, BoundingSphere> bounds = new Dictionary<Point, BoundingSphere>();
            // Builds GridSize squared spheres on every call; a grid of 64 gives 4096 ray tests.
            for (int i = 0; i < terrain.HeightMap.GridSize; i++)
                for (int j = 0; j < terrain.HeightMap.GridSize; j++)
                {
                    Vector3 point = terrain.HeightMap.Grid2World(i + offset, j + offset);
                    BoundingSphere sphere = new BoundingSphere(point, terrain.HeightMap.XScale / 2);
                    bounds.Add(new Point(i, j), sphere);
                }


            // find closest point to click
            float? smallestSelect = null;
            Point? smallestPoint = null;
            foreach (KeyValuePair<Point, BoundingSphere> item in bounds)
            {
                // Where neighbouring spheres overlap, the hit nearest the camera wins.
                float? result = cursorRay.Intersects(item.Value);
                if (result.HasValue
                    && (smallestSelect == null || result < smallestSelect))
                {
                    smallestSelect = result;
                    smallestPoint = item.Key;
                }
            }
            return smallestPoint;
        }

        /// <summary>
        /// returns a <see cref="Ray"/> which represents the cursor position and direction.
        /// </summary>
        /// <remarks>Needs the Camera to calculate the right way to cast, as this is a 3d to 2d to 3d conversion</remarks>
        private Ray CursorRay()
        {
            // The mouse is read anew on each call, so every select method uses the current cursor.
            MouseState mouse = Mouse.GetState();
            // Convert our 2D mouse position to 3D
            float mouseX = mouse.X, mouseY = mouse.Y;
            // Depths 0 and 1 are the near and far planes, so unprojecting both gives two world
            // points on the cursor's line of sight.
            Vector3 near = new Vector3(mouseX, mouseY, 0f), far = new Vector3(mouseX, mouseY, 1f);
            // Identity matrix, so the unprojected points come out in world space.
            Matrix world = Matrix.CreateTranslation(0, 0, 0);
            Vector3 nearPoint = Device.Viewport.Unproject(near, Camera.Projection, Camera.View, world);
            Vector3 farPoint = Device.Viewport.Unproject(far, Camera.Projection, Camera.View, world);
            Vector3 direction = farPoint - nearPoint;
            // A unit direction makes Intersects return distances in world units.
            direction.Normalize();
            return new Ray(nearPoint, direction);
        }
    }
}
