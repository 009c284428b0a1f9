using System.Runtime.InteropServices;

namespace Game.Math
{
    /// <summary>
    /// Three floats, laid out as the renderer reads them. As a colour, X, Y and Z are red, green
    /// and blue.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

        public float R { get { return X; } }
        public float G { get { return Y; } }
        public float B { get { return Z; } }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Scales this vector to length 1 in place and returns the result, so it serves both as a
        /// statement on a variable and as a value.
        /// </summary>
        public Vector3 Normalize()
        {
            float length = Length();
            X /= length;
            Y /= length;
            Z /= length;
            return this;
        }

        /// <summary>
        /// Straight line from a (at 0) to b (at 1).
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount)
        {
            return a + (b - a) * amount;
        }

        /// <summary>
        /// Where position lies as seen from origin.
        /// </summary>
        public static Vector3 RelativePosition(Vector3 origin, Vector3 position)
        {
            return position - origin;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        public static Vector3 operator *(Vector3 v, float f)
        {
            return new Vector3(v.X * f, v.Y * f, v.Z * f);
        }
    }
}
