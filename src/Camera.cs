/*
 * Keeps a perspective camera for a 3D scene: a look-at view matrix built from position, target and
 * up vector, plus a fixed 45° projection. Setting Position, Target or UpVector, or calling the
 * move, zoom and rotate methods, rebuilds the view and the bounding frustum through UpdateView.
 * UpdateCamera is the per-frame entry point: it reads the keyboard and a mouse delta, then pans,
 * zooms, orbits or turns the camera.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    public class Camera
    {
        private Matrix _projection;
        public Matrix Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }

        /// <summary>
        /// Target, UpVector and Position all go through UpdateView in their setters, so the view
        /// and frustum follow each change; Projection and View setters do not.
        /// </summary>
        private Vector3 _target;
        public Vector3 Target
        {
            get { return _target; }
            set
            {
                _target = value;
                UpdateView();
            }
        }

        private Vector3 _upVector;
        public Vector3 UpVector
        {
            get { return _upVector; }
            set
            {
                _upVector = value;
                UpdateView();
            }
        }

        private Vector3 _position;
        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                UpdateView();
            }
        }

        GraphicsDevice _graphics;
        float _aspectRatio;

        /// <summary>
        /// Divisor for the scroll wheel delta in UpdateCamera: a delta of 120 gives Zoom(1 -
        /// 120/800) = Zoom(0.85), moving 15% closer.
        /// </summary>
        float scrollSensitivity = 800;
        float moveSensitivity = 10;
        /// <summary>
        /// π/1000 radians per input unit, so 1000 units turn 180°; RotateAbout(5) turns 5π/1000 ≈
        /// 0.0157 rad, about 0.9°.
        /// </summary>
        float rotateSensitivity = (MathHelper.ToRadians(180) / 1000);

        private BoundingFrustum _boundfrustum;
        public BoundingFrustum BoundingFrustum
        {
            get { return _boundfrustum; }
        }

        public Camera(GraphicsDevice graphicsDevice)
        {
            _target = Vector3.Zero;
            _upVector = Vector3.Up;

            _graphics = graphicsDevice;
            _aspectRatio = graphicsDevice.Viewport.AspectRatio;

            // 45° vertical field of view, near plane 0.1, far plane 10000; anything outside that
            // depth range is clipped.
            _projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), _aspectRatio, 0.1f, 10000.0f);

            UpdateView();
        }

        /// <summary>
        /// Call after the viewport changes so the projection uses the new aspect ratio.
        /// </summary>
        public void OnScreenResUpdate()
        {
            _aspectRatio = _graphics.Viewport.AspectRatio;
            _projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), _aspectRatio, 0.1f, 10000);
            UpdateView();
        }

        private Matrix _view;
        public Matrix View
        {
            get { return _view; }
            set { _view = value; }
        }

        private void UpdateView()
        {
            _view = Matrix.CreateLookAt(Position, Target, UpVector);
            // The frustum comes from the combined view-projection, so its planes lie in world
            // space and must be rebuilt whenever either matrix changes.
            _boundfrustum = new BoundingFrustum(View * Projection);
        }

        /// <summary>
        /// Handles all changes to the camera.
        /// </summary>
        /// <param name="moveX">Amount to move in world x</param>
        /// <param name="moveY">Amount to move in world y</param>
        /// <param name="moveZ">Amount to move in world z</param>
        public void MoveWorld(float moveX, float moveY, float moveZ)
        {
            // Position and target shift by the same offset, so the viewing direction stays the
            // same.
            _position.X += moveX;
            _position.Y += moveY;
            _position.Z += moveZ;

            _target.X += moveX;
            _target.Y += moveY;
            _target.Z += moveZ;

            UpdateView();
        }

        /// <summary>
        /// Handles all changes to the camera.
        /// </summary>
        /// <param name="moveX">Amount to move parallel with screen</param>
        /// <param name="moveY">Amount to move perpendicular to screen</param>
        /// <param name="moveZ">Amount to move along view axis</param>
        public void MoveCamera(float moveX, float moveY, float moveZ)
        {
            Vector3 forward = _target - Position;
            // The cross product is perpendicular to both forward and up: with forward (0,0,-1) and
            // up (0,1,0) it gives (1,0,0), so moveX slides sideways.
            Vector3 left = Vector3.Cross(forward, UpVector);
            left.Normalize();

            _position += left * moveX;
            _target += left * moveX;

            _position += UpVector * moveY;
            _target += UpVector * moveY;

            // Flattening forward onto the XZ plane keeps moveZ from changing height; because it is
            // negated, W's z of -10 becomes +10 along the flattened view direction.
            forward.Y = 0;
            forward.Normalize();
            _position += -forward * moveZ;
            _target += -forward * moveZ;

            UpdateView();
        }

        /// <summary>
        /// zoom in or out by a factor, keeping the frame within reasonable limits.
        /// </summary>
        /// <param name="factor">Amount to scale the camera from the target</param>
        public void Zoom(float factor)
        {
            // Scales the target-to-position offset: factor 0.9 puts the camera 10% nearer the
            // target, 1.1 moves it 10% farther away; the Position setter rebuilds the view.
            if (factor != 1.0f)
            {
                Vector3 distance = Target - Position;
                distance *= factor;
                Position = Target - distance;
            }
        }

        /// <summary>
        /// rotate the camera in world space
        /// </summary>
        /// <param name="yaw"></param>
        private void RotateCamera(float yaw, float pitch)
        {
            // Turns about the world Y axis around the camera's own position, so the target swings
            // while the camera stays put.
            Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(-yaw, 0, 0);

            Vector3 transformedReference =
                Target - Position;

            Vector3 rotationResult = Vector3.Transform(transformedReference, rotationMatrix);

            Target = Position + rotationResult;

            // For a yaw about Y, the default Up vector (0,1,0) is unchanged.
            UpVector = Vector3.Transform(UpVector, rotationMatrix);
        }

        /// <summary>
        /// deltaMouse is read as a per-frame change: X drives turning and ScrollWheelValue drives
        /// zoom. Every key held applies its step each call, so A and D together cancel out.
        /// </summary>
        public void UpdateCamera(MouseState deltaMouse)
        {
            float x = 0, z = 0;

            KeyboardState ks = Keyboard.GetState();
            if (ks.IsKeyDown(Keys.A))
            {
                x = -moveSensitivity;
                MoveCamera(x, 0, 0);
            }

            if (ks.IsKeyDown(Keys.D))
            {
                x = moveSensitivity;
                MoveCamera(x, 0, 0);
            }

            if (ks.IsKeyDown(Keys.W))
            {
                z = -moveSensitivity;
                MoveCamera(0, 0, z);
            }

            if (ks.IsKeyDown(Keys.S))
            {
                z = moveSensitivity;
                MoveCamera(0, 0, z);
            }

            if (ks.IsKeyDown(Keys.Up))
                Zoom(.9f);

            if (ks.IsKeyDown(Keys.Down))
                Zoom(1.1f);

            Zoom(1f - deltaMouse.ScrollWheelValue / scrollSensitivity);

            if (ks.IsKeyDown(Keys.Left))
                RotateAbout(5f);

            if (ks.IsKeyDown(Keys.Right))
                RotateAbout(-5f);

            // The button state comes from a fresh Mouse.GetState, while the turn amount comes from
            // the supplied delta.
            if (Mouse.GetState().RightButton == ButtonState.Pressed)
            {
                float yaw = deltaMouse.X;
                RotateCamera(yaw * rotateSensitivity, 0);
            }
        }

        /// <summary>
        /// Rotate around the target in world space. Always spins against the global y axis.
        /// </summary>
        /// <param name="yaw"></param>
        private void RotateAbout(float yaw)
        {
            Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(-yaw*rotateSensitivity, 0, 0);

            Vector3 transformedReference =
                Target - Position;

            Vector3 rotationResult = Vector3.Transform(transformedReference, rotationMatrix);

            // Subtracting the rotated offset from the fixed target keeps the camera at the same
            // distance, so it orbits the target.
            Position = Target - rotationResult;

            UpVector = Vector3.Transform(UpVector, rotationMatrix);            
        }
    }
}
