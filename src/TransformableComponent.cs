/*
 * Base drawable component that keeps translation, rotation and scale as separate matrices and
 * rebuilds one World matrix after every change. Translation lives in M41 to M43 of its matrix,
 * scale on the diagonal of another, and rotation is rebuilt from three stored angles in radians.
 * World is scale × rotation × translation, so under XNA's row-vector convention a point is scaled
 * first, then rotated, then moved. Assigning World directly replaces the product, but any later
 * change through another member recomputes it and overwrites that value.
 */
using Microsoft.Xna.Framework;

namespace BrikWars
{
    public class TransformableComponent : DrawableGameComponent
    {
        /// <summary>
        /// Cached product kept by SetWorld.
        /// </summary>
        private Matrix _world;
        private Matrix _translation;
        /// <summary>
        /// Built only by Rotate from the three stored angles, so the matrix and the angle fields
        /// always agree.
        /// </summary>
        private Matrix _rotation;
        private Matrix _scale;

        /// <summary>
        /// Angles in radians, as Matrix.CreateRotationX/Y/Z expect.
        /// </summary>
        private float _rotationX, _rotationY, _rotationZ;

        public Matrix World
        {
            get { return _world; }
            set { _world = value; }
        }

        public Vector3 Position
        {
            get
            {
                // Reads the translation row back out rather than decomposing World, so the result
                // ignores the current rotation and scale.
                return new Vector3(
                    _translation.M41,
                    _translation.M42,
                    _translation.M43);
            }
            set
            {
                _translation.M41 = value.X;
                _translation.M42 = value.Y;
                _translation.M43 = value.Z;
                SetWorld();
            }
        }

        public float X
        {
            get { return _translation.M41; }
            set
            {
                _translation.M41 = value;
                SetWorld();
            }
        }

        public float Y
        {
            get { return _translation.M42; }
            set
            {
                _translation.M42 = value;
                SetWorld();
            }
        }

        public float Z
        {
            get { return _translation.M43; }
            set
            {
                _translation.M43 = value;
                SetWorld();
            }
        }

        public float XRotation
        {
            get { return _rotationX; }
            set
            {
                // Replaces one angle while keeping the other two. Rotate already rebuilds World
                // before the extra SetWorld call.
                Rotate(value, _rotationY, _rotationZ);
                SetWorld();
            }
        }

        public float YRotation
        {
            get { return _rotationY; }
            set
            {
                Rotate(_rotationX, value, _rotationZ);
                SetWorld();
            }
        }

        public float ZRotation
        {
            get { return _rotationZ; }
            set
            {
                Rotate(_rotationX, _rotationY, value);
                SetWorld();
            }
        }

        public float XScale
        {
            get { return _scale.M11; }
            set
            {
                // Sets the absolute X scale; Scale adds to it instead.
                _scale.M11 = value;
                SetWorld();
            }
        }

        public float YScale
        {
            get { return _scale.M22; }
            set
            {
                _scale.M22 = value;
                SetWorld();
            }
        }

        public float ZScale
        {
            get { return _scale.M33; }
            set
            {
                _scale.M33 = value;
                SetWorld();
            }
        }
        
        public TransformableComponent(Game game):base(game)
        {
            // Every matrix starts as identity, so World is valid even before Initialize runs.
            Reset();
        }

        public override void Initialize()
        {
            SetWorld();
            base.Initialize();
        }

        /// <summary>
        /// Clears all three parts back to identity with zero angles; any position, rotation or
        /// scale set earlier is lost.
        /// </summary>
        public virtual void Reset()
        {
            _translation = Matrix.Identity;
            _rotation = Matrix.Identity;
            _scale = Matrix.Identity;

            _rotationX = _rotationY = _rotationZ = 0;

            SetWorld();
        }

        #region Translation 
        public virtual void MoveTo(float x, float y, float z)
        {
            _translation.M41 = x;
            _translation.M42 = y;
            _translation.M43 = z;
            SetWorld();
        }

        public virtual void MoveTo(Vector3 translation)
        {
            MoveTo(translation.X, translation.Y, translation.Z);
        }

        /// <summary>
        /// Adds to the current position. For example, at (1, 2, 3), Translate(1, 0, -3) moves the
        /// component to (2, 2, 0).
        /// </summary>
        public virtual void Translate(float dx, float dy, float dz)
        {
            _translation.M41 += dx;
            _translation.M42 += dy;
            _translation.M43 += dz;
            SetWorld();
        }

        public virtual void Translate(Vector3 translation)
        {
            Translate(translation.X, translation.Y, translation.Z);
        }
        #endregion

        #region Rotation 
        /// <summary>
        /// Sets absolute angles rather than adding them; the X rotation is applied first, then Y,
        /// then Z.
        /// </summary>
        public virtual void Rotate(float x, float y, float z)
        {
            _rotationX = x;
            _rotationY = y;
            _rotationZ = z;

            _rotation = Matrix.CreateRotationX(x) *
                Matrix.CreateRotationY(y) *
                Matrix.CreateRotationZ(z);
            SetWorld();
        }

        public virtual void Rotate(float value)
        {
            // Applies the same angle to all three axes.
            Rotate(value, value, value);
        }

        /// <summary>
        /// Adds to the stored angles and rebuilds the matrix from the totals. For example, X at 0.5
        /// after Turn(0.25, 0, 0) becomes 0.75.
        /// </summary>
        public virtual void Turn(float dx, float dy, float dz)
        {
            _rotationX += dx;
            _rotationY += dy;
            _rotationZ += dz;
            Rotate(_rotationX, _rotationY, _rotationZ);
        }
        #endregion

        #region Scaling 
        /// <summary>
        /// Overwrites the diagonal scale factors with absolute values.
        /// </summary>
        public virtual void Resize(float x, float y, float z)
        {
            _scale.M11 = x;
            _scale.M22 = y;
            _scale.M33 = z;
            SetWorld();
        }

        public virtual void Resize(float value)
        {
            _scale.M11 = value;
            _scale.M22 = value;
            _scale.M33 = value;
            SetWorld();
        }

        /// <summary>
        /// Adds to each factor. For example, starting from identity, Scale(0.5f, 0.5f, 0.5f) gives
        /// 1.5 on each axis.
        /// </summary>
        public virtual void Scale(float dx, float dy, float dz)
        {
            _scale.M11 += dx;
            _scale.M22 += dy;
            _scale.M33 += dz;
            SetWorld();
        }

        public virtual void Scale(float delta)
        {
            _scale.M11 += delta;
            _scale.M22 += delta;
            _scale.M33 += delta;
            SetWorld();
        }
        #endregion

        private void SetWorld()
        {
            // Every setter and mutator ends here so that World never lags behind the three parts.
            _world = _scale * _rotation * _translation;
        }
    }
}
