using System;
using System.Linq;

namespace Game.Math
{
	/// <summary>
	/// Some useful intersections
	/// </summary>
	public static class Intersection
	{
		/// <summary>
		/// Intersects two points
		/// </summary>
		/// <remarks>
		/// This does what compares _a and _b if the distance between the points is less or equal then _r (radius)
		/// If distance is &lt;= _r then there will be an intersection
		/// r = 0: precisely equality
		/// </remarks>
		/// <param name="_a">First point</param>
		/// <param name="_b">Second point</param>
		/// <param name="r">Radius of points</param>
		/// <returns>If there is an intersection or not</returns>
		public static bool PointWithPoint(Vector2 _a, Vector2 _b, float r)
		{
			// r = 0 means the points must be equal.
			var d = _a - _b;

			if (d.Length() <= r)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Intersects a point with a line
		/// </summary>
		/// <remarks>
		/// This algorithm calculates the nearest point of line and the given point, compares the distance of both with PointsWithPoint
		/// </remarks>
		/// <param name="_a">Point</param>
		/// <param name="_b1">First point of the line</param>
		/// <param name="_b2">Second point of the line</param>
		/// <param name="r">Radius of point</param>
		/// <returns></returns>
		public static bool PointWithLine(Vector2 _a, Vector2 _b1, Vector2 _b2, float r)
		{
			// u is the projection of _a onto the segment as a fraction of its length. Identical
			// end points divide by zero and give NaN.
			var u = ((_a.X - _b1.X) * (_b2.X - _b1.X) + (_a.Y - _b1.Y) * (_b2.Y - _b1.Y)) / (float)System.Math.Pow((_b2 - _b1).Length(), 2);
			// Clamping u to [0, 1] keeps the nearest point on the segment instead of the infinite
			// line.
			u = System.Math.Max(System.Math.Min(1, u), 0);

			var pNearest = new Vector2(
				_b1.X + u * (_b2.X - _b1.X),
				_b1.Y + u * (_b2.Y - _b1.Y));

			return PointWithPoint(pNearest, _a, r);
		}

		/// <summary>
		/// Intersects two lines
		/// </summary>
		/// <remarks>
		/// From http://www.codeproject.com/KB/recipes/determine_if_lines_intersect.aspx
		/// </remarks>
		/// <param name="a1">1st point of 1st line</param>
		/// <param name="a2">2nd point of 1st line</param>
		/// <param name="b1">1st point of 2nd line</param>
		/// <param name="b2">2nd point of 2nd line</param>
		/// <param name="r">Radius of line</param>
		/// <returns></returns>
		public static bool LineWithLine(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, float r)
		{
			var a = a2.X - a1.X;
			var b = a2.Y - a1.Y;
			var c = b2.X - b1.X;
			var d = b2.Y - b1.Y;

			// Parallel or collinear lines count as not intersecting, even when they overlap.
			if (c * b - d * a == 0) return false;

			// Tc and Ta locate the crossing as fractions along each segment; the two denominators
			// are negatives of each other.
			var Tc = (a * (b1.Y - a1.Y) + b * (a1.X - b1.X)) / (c * b - d * a);
			var Ta = (c * (a1.Y - b1.Y) + d * (b1.X - a1.X)) / (d * a - c * b);

			// Both fractions must lie in [0, 1] so the crossing is on both segments; r is not used
			// here.
			if ((Tc >= 0.0f && Tc <= 1.0f) && (Ta >= 0.0f && Ta <= 1.0f))
				return true;

			return false;
		}
	}
}
