/*
 * Builds meshes with Meshes and Mesh, reads their vertices back from the native library and checks
 * count, distance from the origin, winding and normals. The other tests check Intersection at the
 * edges of its radius and segments, and the conversion extensions between drawing types, colours
 * and vectors.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Game.Geometry;
using Game.Interface;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class GeometryTests
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Vertex
        {
            public Vector3 Position, Normal;
            public Vector2 Texture;
        }

        // The renderer stand-in's own call for reading back the vertices a mesh was given.
        [DllImport("Rendering.dll")]
        static extern int GetMeshVertices(int meshId, [Out] Vertex[] vertices, int max);

        static Vertex[] Received(Mesh mesh)
        {
            // A call with max 0 and an empty array only reports the count; the second fills an
            // array of that size.
            var vertices = new Vertex[GetMeshVertices(mesh.Id, new Vertex[0], 0)];
            GetMeshVertices(mesh.Id, vertices, vertices.Length);
            return vertices;
        }

        static void AllAt(float radius, Vertex[] vertices)
        {
            Assert.All(vertices, v => Assert.Equal(radius, v.Position.Length(), 4));
        }

        // Every triangle of a shape around the origin turns the same way, seen from outside.
        static void OneWinding(Vertex[] v)
        {
            Assert.Single(Enumerable.Range(0, v.Length / 3).Select(t =>
            {
                Vector3 a = v[3 * t].Position, b = v[3 * t + 1].Position - a, c = v[3 * t + 2].Position - a;
                // The sign of a · (b × c), with b and c the edges from a, gives the turn seen from
                // outside: for (1,0,0), (0,1,0), (0,0,1), b × c is (1,1,1) and the product is 1.
                // Single over Distinct demands one sign for every triangle, and a flat triangle
                // gives 0, which counts as false.
                return (b.Y * c.Z - b.Z * c.Y) * a.X + (b.Z * c.X - b.X * c.Z) * a.Y + (b.X * c.Y - b.Y * c.X) * a.Z > 0;
            }).Distinct());
        }

        // Every builder hands the renderer a triangle list of the size its comment gives.
        [Fact]
        public void EveryBuilderHandsTheRendererItsTriangleList()
        {
            var geo = Received(Meshes.CreateGeoSphere(2.5f, 3, "geo"));
            // 540 vertices, that is 180 triangles, all at radius 2.5.
            Assert.Equal(5 * 3 * 4 * 3 * 3, geo.Length);
            AllAt(2.5f, geo);
            OneWinding(geo);

            var sphere = Received(Meshes.CreateSphere("sphere", 4, 8));
            // Four and eight give 6 · 8 · 2 = 96 vertices at radius 0.5, each with a unit normal.
            Assert.Equal(6 * 8 * (4 - 2), sphere.Length);
            AllAt(0.5f, sphere);
            OneWinding(sphere);
            Assert.All(sphere, v => Assert.Equal(1f, v.Normal.Length(), 4));

            var cube = Received(Meshes.CreateCube("cube"));
            Assert.Equal(36, cube.Length);
            // Two triangles on each of six faces, every corner 0.5√3 ≈ 0.866 from the origin.
            Assert.All(cube, v => Assert.Equal(0.5f * (float)System.Math.Sqrt(3), v.Position.Length(), 4));

            var quad = Received(Meshes.CreateQuad("quad", 3));
            Assert.Equal(6, quad.Length);
            Assert.Equal(-1f, quad.Min(v => v.Position.X));
            Assert.Equal(2f, quad.Max(v => v.Position.Z));
            Assert.All(quad, v => Assert.Equal(0f, v.Position.Y));

            var doubleQuad = Received(Meshes.CreateDoubleQuad("doublequad"));
            Assert.Equal(12, doubleQuad.Length);
            // Every corner lies 0.5√2 ≈ 0.707 from the origin.
            Assert.All(doubleQuad, v => Assert.Equal(0.5f * (float)System.Math.Sqrt(2), v.Position.Length(), 4));

            var circle = Received(Meshes.CreateDoubleCircle(30, "circle"));
            Assert.Equal(30 * 6, circle.Length);
            // Thirty segments give 180 vertices; all but the middle vertex of each triangle lie at
            // radius 0.5.
            Assert.All(circle.Where((v, i) => i % 3 != 1), v => Assert.Equal(0.5f, v.Position.Length(), 4));

            var cylinder = Received(Meshes.CreateCylindarLikeDoubleCircle(12, 2, "cylinder"));
            Assert.Equal(12 * 12, cylinder.Length);
            Assert.All(cylinder, v => Assert.Equal(1f, System.Math.Abs(v.Position.Z), 4));
            Assert.Equal(0.5f, cylinder.Max(v => v.Position.X), 4);

            // An image file gives a mesh with no vertices, and a missing file gives Id −1.
            var file = Mesh.LoadFromFile("media\\ui_hud.png");
            Assert.Empty(Received(file));
            Assert.Equal(-1, Mesh.LoadFromFile("media\\missing.x").Id);
        }

        [Fact]
        public void AMeshWithoutNormalsGetsItsDirectionsFromTheOrigin()
        {
            var received = Received(Mesh.LoadFromVertices(new[] { new Vector3(0, 3, 0), new Vector3(4, 0, 3), new Vector3(0, 0, -2) }, "plain"));
            Assert.Equal(new Vector3(4, 0, 3), received[1].Position);
            // With no normals given, each normal is the position scaled to length 1: (4, 0, 3) has
            // length 5, giving (0.8, 0, 0.6).
            Assert.Equal(new Vector3(0.8f, 0, 0.6f), received[1].Normal);
            Assert.Equal(-Vector3.UnitZ, received[2].Normal);
            Assert.Equal(Vector2.Zero, received[0].Texture);
        }

        [Fact]
        public void PointsAndSegmentsIntersectWithinTheirRadius()
        {
            Assert.True(Intersection.PointWithPoint(new Vector2(0, 0), new Vector2(3, 4), 5));
            // The radius is inclusive: (3, 4) is exactly 5 away.
            Assert.False(Intersection.PointWithPoint(new Vector2(0, 0), new Vector2(3, 4), 4.9f));

            // Beside the segment, and beyond its end where only the end point counts.
            Assert.True(Intersection.PointWithLine(new Vector2(5, 1), new Vector2(0, 0), new Vector2(10, 0), 1));
            Assert.False(Intersection.PointWithLine(new Vector2(5, 1.1f), new Vector2(0, 0), new Vector2(10, 0), 1));
            // (11, 1) lies past the end, √2 ≈ 1.41 from (10, 0); (10.5, 0.5) is √0.5 ≈ 0.71 from
            // it, so inside.
            Assert.False(Intersection.PointWithLine(new Vector2(11, 1), new Vector2(0, 0), new Vector2(10, 0), 1));
            Assert.True(Intersection.PointWithLine(new Vector2(10.5f, 0.5f), new Vector2(0, 0), new Vector2(10, 0), 1));
        }

        [Fact]
        public void SegmentsCrossOnlyWithinBothAndNeverWhenParallel()
        {
            Assert.True(Intersection.LineWithLine(new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, -1), new Vector2(1, 3), 0));
            // The lines meet at (1, 0), outside the second segment.
            Assert.False(Intersection.LineWithLine(new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, 1), new Vector2(1, 3), 0));
            Assert.False(Intersection.LineWithLine(new Vector2(0, 0), new Vector2(2, 0), new Vector2(3, -1), new Vector2(3, 1), 0));
            // Parallel segments give false whether apart or overlapping on one line.
            Assert.False(Intersection.LineWithLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 1), new Vector2(4, 1), 0));
            Assert.False(Intersection.LineWithLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(2, 0), new Vector2(6, 0), 0));
        }

        [Fact]
        public void ConversionsKeepTheirValues()
        {
            // ToPoint truncates toward zero, so −2.9 becomes −2.
            Assert.Equal(new Point(2, -2), new PointF(2.9f, -2.9f).ToPoint());
            // The point gives the size and the argument the location.
            Assert.Equal(new Rectangle(1, 2, 3, 4), new Point(3, 4).ToRectangle(new Point(1, 2)));
            Assert.Equal(new RectangleF(1, 2, 3, 4), new Vector2(3, 4).ToRectangleF(new Vector2(1, 2)));
            Assert.Equal(new SizeF(3, 4), new Vector2(3, 4).ToSizeF());

            var colour = Color.FromArgb(128, 255, 0, 51).ToVector4();
            // Channels are divided by 255, so 51 becomes 0.2 and alpha 128 goes into W; GetRGB
            // drops W, and the colour returns opaque.
            Assert.Equal(new Vector4(1, 0, 0.2f, 128 / 255f), colour);
            Assert.Equal(Color.FromArgb(128, 255, 0, 51).ToArgb(), colour.ToColor().ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 51).ToArgb(), colour.GetRGB().ToColor().ToArgb());

            var v = new Vector3(1, 2, 3);
            Assert.Equal(new Vector2(1, 3), v.GetXZ());
            // FromXZ puts the value into Y; FromYZ reads the pair as Y and Z and puts the value
            // into X.
            Assert.Equal(new Vector3(1, 7, 3), v.GetXZ().GetVector3FromXZ(7));
            Assert.Equal(new Vector3(9, 1, 2), v.GetXY().GetVector3FromYZ(9));
            Assert.Equal(new Vector4(1, 2, 3, 0), v.ToVector4());
            Assert.Equal(v, v.ToVector4(5).GetXYZ());
        }
    }
}
