/*
 * A plain pair of floats kept in declaration order, X then Y, with constants for zero, one and the
 * Y axis; Length and the operators read only the fields and return new values, so they never
 * change their operands.
 */
using System.Runtime.InteropServices;

namespace Game.Math
{
    /// <summary>
    /// Two floats, laid out as the renderer reads them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static readonly Vector2 Zero = new Vector2(0, 0);
        public static readonly Vector2 One = new Vector2(1, 1);
        public static readonly Vector2 UnitY = new Vector2(0, 1);

        /// <summary>
        /// Euclidean length: (3, 4) gives sqrt(9 + 16) = 5.
        /// </summary>
        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2 operator *(Vector2 v, float f)
        {
            return new Vector2(v.X * f, v.Y * f);
        }
    }
}
