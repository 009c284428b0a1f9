using System.Runtime.InteropServices;

namespace Game.Math
{
    /// <summary>
    /// Four floats, laid out as the renderer reads them. As a colour, X, Y, Z and W are red,
    /// green, blue and alpha.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);

        public float R { get { return X; } }
        public float G { get { return Y; } }
        public float B { get { return Z; } }
        public float A { get { return W; } }

        /// <summary>
        /// Takes W as the scale of the point: X, Y and Z are multiplied by it and W becomes 1, so
        /// a unit direction made with ToVector4(radius) lands at distance radius.
        /// </summary>
        public Vector4 Homogenize()
        {
            return new Vector4(X * W, Y * W, Z * W, 1);
        }

        public static Vector4 operator *(Vector4 v, float f)
        {
            return new Vector4(v.X * f, v.Y * f, v.Z * f, v.W * f);
        }
    }
}
