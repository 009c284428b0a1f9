/*
 * Extension methods that convert between the System.Drawing point, size, rectangle and color types
 * and the engine's Vector2, Vector3 and Vector4. Conversions to integer types truncate toward
 * zero. Conversions to a wider vector fill the new components with zero unless a value is given,
 * and those to a narrower one drop the trailing components. Color channels map between 0 to 255
 * integers and 0 to 1 floats.
 */
using System;
using System.Drawing;

namespace Game.Math
{
    public static class VectorConvertionExtensions
    {
        #region SystemVectors -> SystemVectors

        /// <summary>
        /// The cast truncates toward zero: (2.7, -2.7) becomes (2, -2).
        /// </summary>
        public static Point ToPoint(this PointF p)
        {
            return new Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// Width becomes X and Height becomes Y; the same pairing holds for every point and size
        /// conversion here.
        /// </summary>
        public static Point ToPoint(this SizeF s)
        {
            return new Point((int)s.Width, (int)s.Height);
        }

        public static Point ToPoint(this Size s)
        {
            return new Point(s.Width, s.Height);
        }

        public static PointF ToPointF(this Point p)
        {
            return new PointF(p.X, p.Y);
        }

        public static PointF ToPointF(this SizeF s)
        {
            return new PointF(s.Width, s.Height);
        }

        public static PointF ToPointF(this Size s)
        {
            return new PointF(s.Width, s.Height);
        }

        public static SizeF ToSizeF(this Point p)
        {
            return new SizeF(p.X, p.Y);
        }

        public static SizeF ToSizeF(this PointF p)
        {
            return new SizeF(p.X, p.Y);
        }

        public static SizeF ToSizeF(this Size s)
        {
            return new SizeF(s.Width, s.Height);
        }

        public static Size ToSize(this Point p)
        {
            return new Size(p.X, p.Y);
        }

        public static Size ToSize(this PointF p)
        {
            return new Size((int)p.X, (int)p.Y);
        }

        public static Size ToSize(this SizeF s)
        {
            return new Size((int)s.Width, (int)s.Height);
        }

        #endregion

        #region SystemVectors -> Vector2

        public static Vector2 ToVector2(this Point p)
        {
            return new Vector2(p.X, p.Y);
        }

        public static Vector2 ToVector2(this Size s)
        {
            return new Vector2(s.Width, s.Height);
        }

        public static Vector2 ToVector2(this PointF p)
        {
            return new Vector2(p.X, p.Y);
        }

        public static Vector2 ToVector2(this SizeF s)
        {
            return new Vector2(s.Width, s.Height);
        }

        #endregion

        #region Vector2 -> SystemVectors

        /// <summary>
        /// Truncates like the PointF conversions, so (1.9, 3.2) gives (1, 3).
        /// </summary>
        public static Point ToPoint(this Vector2 v)
        {
            return new Point((int)v.X, (int)v.Y);
        }

        public static Size ToSize(this Vector2 v)
        {
            return new Size((int)v.X, (int)v.Y);
        }

        public static PointF ToPointF(this Vector2 v)
        {
            return new PointF(v.X, v.Y);
        }

        public static SizeF ToSizeF(this Vector2 v)
        {
            return new SizeF(v.X, v.Y);
        }

        #endregion

        #region SystemVectors -> Rectangle

        /// <summary>
        /// The point is read as a size, and the rectangle is placed at the origin.
        /// </summary>
        public static Rectangle ToRectangle(this Point p)
        {
            return ToRectangle(p, Point.Empty);
        }

        /// <summary>
        /// The receiver becomes the size and the argument the location: (30, 20).ToRectangle((5,
        /// 5)) gives X 5, Y 5, Width 30, Height 20.
        /// </summary>
        public static Rectangle ToRectangle(this Point p, Point relative)
        {
            return new Rectangle(relative, p.ToSize());
        }

        public static RectangleF ToRectangleF(this Point p)
        {
            return ToRectangleF(p, Point.Empty);
        }

        public static RectangleF ToRectangleF(this Point p, Point relative)
        {
            return new RectangleF(relative.ToPointF(), p.ToSizeF());
        }

        public static Rectangle ToRectangle(this PointF p)
        {
            return ToRectangle(p, PointF.Empty);
        }

        /// <summary>
        /// Both location and size are truncated, so (10.8, 4.5) relative to (0.6, 0.2) gives a
        /// rectangle at (0, 0) sized 10 by 4.
        /// </summary>
        public static Rectangle ToRectangle(this PointF p, PointF relative)
        {
            return new Rectangle(relative.ToPoint(), p.ToSize());
        }

        public static RectangleF ToRectangleF(this PointF p)
        {
            return ToRectangleF(p, PointF.Empty);
        }

        public static RectangleF ToRectangleF(this PointF p, PointF relative)
        {
            return new RectangleF(relative, p.ToSizeF());
        }

        #endregion

        #region Vector2-> Rectangle

        /// <summary>
        /// The vector overloads follow the same rule, with the receiver as the size and the
        /// argument as the location.
        /// </summary>
        public static Rectangle ToRectangle(this Vector2 v)
        {
            return ToRectangle(v, Vector2.Zero );
        }

        public static Rectangle ToRectangle(this Vector2 v, Vector2 relative)
        {
            return new Rectangle(relative.ToPoint(), v.ToSize());
        }

        public static RectangleF ToRectangleF(this Vector2 v)
        {
            return ToRectangleF(v, Vector2.Zero);
        }

        public static RectangleF ToRectangleF(this Vector2 v, Vector2 relative)
        {
            return new RectangleF(relative.ToPointF(), v.ToSizeF());
        }

        #endregion
        
        #region Vector3/4 -> Color

        /// <summary>
        /// Each channel is scaled by 255 and truncated, so 0.5 becomes 127 and 1.0 becomes 255, and
        /// alpha is fully opaque. Color.FromArgb throws ArgumentException for a channel outside 0
        /// to 255, which a component such as 1.5 or -0.1 produces.
        /// </summary>
        public static Color ToColor(this Vector3 v)
        {
            return Color.FromArgb((int)(v.R * 255), (int)(v.G * 255), (int)(v.B * 255));
        }

        /// <summary>
        /// Same scaling for all four channels, with A passed first as FromArgb expects.
        /// </summary>
        public static Color ToColor(this Vector4 v)
        {
            return Color.FromArgb((int)(v.A * 255), (int)(v.R * 255), (int)(v.G * 255), (int)(v.B * 255));
        }

        #endregion

        #region Color -> Vector3/4

        /// <summary>
        /// Divides by 255 into the 0 to 1 range and drops alpha; ToVector4 below keeps it, so
        /// opaque white gives (1, 1, 1, 1).
        /// </summary>
        public static Vector3 ToVector3(this Color c)
        {
            return new Vector3((float)c.R / 255, (float)c.G / 255, (float)c.B / 255);
        }

        public static Vector4 ToVector4(this Color c)
        {
            return new Vector4((float)c.R / 255, (float)c.G / 255, (float)c.B / 255, (float)c.A / 255);
        }
        #endregion

        #region Vector2 -> Vector3/4

        /// <summary>
        /// Keeps X and Y and drops the rest, without any projection.
        /// </summary>
        public static Vector2 ToVector2(this Vector3 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static Vector2 ToVector2(this Vector4 v)
        {
            return new Vector2(v.X, v.Y);
        }

        /// <summary>
        /// Missing components default to zero: (3, 4) becomes (3, 4, 0).
        /// </summary>
        public static Vector3 ToVector3(this Vector2 v)
        {
            return ToVector3(v, 0.0f);
        }

        public static Vector3 ToVector3(this Vector2 v, float z)
        {
            return new Vector3(v.X, v.Y, z);
        }

        public static Vector3 ToVector3(this Vector4 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Vector4 ToVector4(this Vector2 v)
        {
            return ToVector4(v, 0.0f);
        }

        public static Vector4 ToVector4(this Vector2 v, float z)
        {
            return ToVector4(v, z, 0.0f);
        }

        public static Vector4 ToVector4(this Vector2 v, float z, float w)
        {
            return new Vector4(v.X, v.Y, z, w);
        }

        /// <summary>
        /// W defaults to 0, not 1, when none is given.
        /// </summary>
        public static Vector4 ToVector4(this Vector3 v)
        {
            return ToVector4(v, 0.0f);
        }

        public static Vector4 ToVector4(this Vector3 v, float w)
        {
            return new Vector4(v.X, v.Y, v.Z, w);
        }

        #endregion

        #region Vector3 -> Vector2

        public static Vector2 GetXY(this Vector3 v)
        {
            return new Vector2(v.X, v.Y);
        }

        /// <summary>
        /// Keeps X and Z and drops Y; PowerUp's pickup test uses it to measure distance while
        /// ignoring Y.
        /// </summary>
        public static Vector2 GetXZ(this Vector3 v)
        {
            return new Vector2(v.X, v.Z);
        }

        public static Vector2 GetYZ(this Vector3 v)
        {
            return new Vector2(v.Y, v.Z);
        }

        #endregion

        #region Vector4 -> Vector2/3

        public static Vector2 GetXY(this Vector4 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static Vector2 GetXZ(this Vector4 v)
        {
            return new Vector2(v.X, v.Z);
        }

        public static Vector2 GetYZ(this Vector4 v)
        {
            return new Vector2(v.Y, v.Z);
        }

        public static Vector3 GetXYZ(this Vector4 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Reads the R, G and B accessors of Vector4 and drops A.
        /// </summary>
        public static Vector3 GetRGB(this Vector4 v)
        {
            return new Vector3(v.R, v.G, v.B);
        }
        #endregion

        #region Vector2 -> Vector3
        /// <summary>
        /// Inverse of GetXZ: the vector's Y goes to Z and the argument fills Y, so (3,
        /// 4).GetVector3FromXZ(1) gives (3, 1, 4).
        /// </summary>
        public static Vector3 GetVector3FromXZ(this Vector2 v, float y)
        {
            return new Vector3(v.X, y, v.Y);
        }

        public static Vector3 GetVector3FromXY(this Vector2 v, float z)
        {
            return new Vector3(v.X, v.Y, z);
        }

        /// <summary>
        /// The argument becomes X and the vector fills Y and Z, so (3, 4) with 1 gives (1, 3, 4).
        /// </summary>
        public static Vector3 GetVector3FromYZ(this Vector2 v, float x)
        {
            return new Vector3(x, v.X, v.Y);
        }
        #endregion
    }
}
