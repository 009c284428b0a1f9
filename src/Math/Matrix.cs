using System.Runtime.InteropServices;

namespace Game.Math
{
    /// <summary>
    /// A 4x4 matrix of 16 floats, row by row (M11 to M44), for column vectors: a * b applies b
    /// first, and Transform(v) is the matrix times v. Angles are radians. The renderer takes the
    /// transposed layout, so callers upload Transpose().
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static readonly Matrix Identity = Scale(Vector3.One);

        public static Matrix Translate(Vector3 v)
        {
            return new Matrix(1, 0, 0, v.X,
                              0, 1, 0, v.Y,
                              0, 0, 1, v.Z,
                              0, 0, 0, 1);
        }

        public static Matrix Scale(Vector3 v)
        {
            return new Matrix(v.X, 0, 0, 0,
                              0, v.Y, 0, 0,
                              0, 0, v.Z, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Turns +Y toward +Z.
        /// </summary>
        static Matrix RotateX(float angle)
        {
            float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
            return new Matrix(1, 0, 0, 0,
                              0, c, -s, 0,
                              0, s, c, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Turns +Z toward +X.
        /// </summary>
        public static Matrix RotateY(float angle)
        {
            float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
            return new Matrix(c, 0, s, 0,
                              0, 1, 0, 0,
                              -s, 0, c, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Turns +X toward +Y.
        /// </summary>
        public static Matrix RotateZ(float angle)
        {
            float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
            return new Matrix(c, -s, 0, 0,
                              s, c, 0, 0,
                              0, 0, 1, 0,
                              0, 0, 0, 1);
        }

        /// <summary>
        /// Rotates about X, then Y, then Z by the angles in the vector.
        /// </summary>
        public static Matrix Rotate(Vector3 angles)
        {
            return RotateZ(angles.Z) * RotateY(angles.Y) * RotateX(angles.X);
        }

        /// <summary>
        /// The orbit of a camera: X tilts +Y toward -Z (behind the target), then Y turns about
        /// the vertical axis as RotateY does.
        /// </summary>
        public static Matrix RotateXY(Vector2 angles)
        {
            return RotateY(angles.Y) * RotateX(-angles.X);
        }

        public Matrix Transpose()
        {
            return new Matrix(M11, M21, M31, M41,
                              M12, M22, M32, M42,
                              M13, M23, M33, M43,
                              M14, M24, M34, M44);
        }

        /// <summary>
        /// The point v (with W = 1) times this matrix.
        /// </summary>
        public Vector3 Transform(Vector3 v)
        {
            return new Vector3(M11 * v.X + M12 * v.Y + M13 * v.Z + M14,
                               M21 * v.X + M22 * v.Y + M23 * v.Z + M24,
                               M31 * v.X + M32 * v.Y + M33 * v.Z + M34);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(
                a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
                a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
                a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
                a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
                a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
                a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
                a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
                a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
                a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
        }
    }
}
