/*
 * Builds simple meshes in code: a subdivided icosahedron sphere, a ring-based sphere, a cube, a
 * one-sided and a two-sided disc, a closed cylinder and two quads. Each is built as a flat list in
 * which every three consecutive points form one triangle, and that list is passed to
 * Mesh.LoadFromVertices. The geosphere path runs RegularIcosaVerts into GeoSphereStrips, which
 * cuts the icosahedron's five vertical sides into zigzag strips, and CreateGeoSphere unrolls those
 * strips into triangles. CreateSphere builds indexed rings and expands the indices into points at
 * the end. Where normals are passed they are all UnitY, and most shapes are halved or shifted so
 * that a unit-sized shape is centered on the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Math;
using Game.Interface;

namespace Game.Geometry
{
    public static class Meshes
    {
        /// <summary>
        /// 2π rounded to float. Each rotated shape divides it by segments to get one wedge's angle,
        /// so the last wedge ends at TwoPi, which lands back on the first rim point up to rounding.
        /// </summary>
        private const float TwoPi = 6.2831855f;

        // Makes an icosahedron with unit radius
        static Vector3[] RegularIcosaVerts()
        {
            // Vertex 0 is the top pole, 1 to 5 form an upper ring at y = 1/√5 (≈0.447), 6 to 10
            // form a lower ring at y = -1/√5, and 11 is the bottom pole. Every ring point's x and
            // z lie at radius 2/√5, so with y² = 1/5 it already has length 1.
            var sqrt5 = (float)System.Math.Sqrt(5f);
            var phi = sqrt5 / 5f;
            var phi2 = (5f + sqrt5) / 10f;
            var phi3 = (5f - sqrt5) / 10f;
            var phi2sqrt = (float)System.Math.Sqrt(phi2);
            var phi3sqrt = (float)System.Math.Sqrt(phi3);
            var verts = new Vector3[12] {
				Vector3.UnitY, 
				new Vector3(0, phi, 2 * phi), 
				new Vector3(phi2sqrt, phi, phi3), 
				new Vector3(phi3sqrt, phi, -phi2), 
				new Vector3(-phi3sqrt, phi, -phi2), 
				new Vector3(-phi2sqrt, phi, phi3), 
				new Vector3(phi3sqrt, -phi, phi2), 
				new Vector3(phi2sqrt, -phi, -phi3), 
				new Vector3(0, -phi, -2 * phi), 
				new Vector3(-phi2sqrt, -phi, -phi3), 
				new Vector3(-phi3sqrt, -phi, phi2), 
				-Vector3.UnitY };
            // Normalizing only removes float rounding from the ring points; the poles are exact
            // unit axes and are left alone.
            verts[1].Normalize();
            verts[2].Normalize();
            verts[3].Normalize();
            verts[4].Normalize();
            verts[5].Normalize();
            verts[6].Normalize();
            verts[7].Normalize();
            verts[8].Normalize();
            verts[9].Normalize();
            verts[10].Normalize();

            return verts;
        }

        static Vector4[,] GeoSphereStrips(float radius, int segments)
        {
            var icosaVerts = RegularIcosaVerts();

			// Row i describes side i: columns 0, 1 and 2 are the top pole, the next upper-ring
			// point and the next lower-ring point; columns 3, 4 and 5 are the current upper-ring
			// point, the current lower-ring point and the bottom pole. Each column pair (k+3, k)
			// is one of three parallel edges running up the side.
			var inds = new Vector3[5, 3*2];
			for(int i = 0; i != 5; i++)
			{
				inds[i, 0] = icosaVerts[0];
				inds[i, 3] = icosaVerts[i + 1];
				inds[i, 4] = icosaVerts[i + 6];
				inds[i, 5] = icosaVerts[11];
			}
			// Side 4 wraps around to points 1 and 6, which closes the band.
			inds[0, 1] = icosaVerts[2];
			inds[0, 2] = icosaVerts[7];
			inds[1, 1] = icosaVerts[3];
			inds[1, 2] = icosaVerts[8];
			inds[2, 1] = icosaVerts[4];
			inds[2, 2] = icosaVerts[9];
			inds[3, 1] = icosaVerts[5];
			inds[3, 2] = icosaVerts[10];
			inds[4, 1] = icosaVerts[1];
			inds[4, 2] = icosaVerts[6];

			var v = new Vector3[4];
            var w = new Vector3[4];
			Vector3 tempVec = Vector3.Zero;
            // There are 5 * segments rows, one per side and step. Each row is a zigzag of 4 *
            // segments + 2 points: even columns lie on the line at step i+1 and odd columns on the
            // line at step i. Zero segments gives no rows, and a negative count fails when the
            // array is created.
            var uvs = new Vector4[5 * segments, 4 * segments + 2];
			for(int side = 0; side != 5; side++)
			{
				for(int i=0;i!=segments;i++)
				{
                    // v cuts the two upper edges at steps i and i+1, and w cuts the two lower
                    // edges. Lerping between unit points and then normalizing puts each point back
                    // on the unit sphere. v[1] equals w[0] and v[3] equals w[2], so the two halves
                    // share their seam points.
                    v[0] = Vector3.Lerp(inds[side, 3], inds[side, 0], i / (float)segments);
                    v[0].Normalize();

                    v[1] = Vector3.Lerp(inds[side, 4], inds[side, 1], i / (float)segments);
                    v[1].Normalize();

                    v[2] = Vector3.Lerp(inds[side, 3], inds[side, 0], (i + 1) / (float)segments);
                    v[2].Normalize();

                    v[3] = Vector3.Lerp(inds[side, 4], inds[side, 1], (i + 1) / (float)segments);
                    v[3].Normalize();



                    w[0] = Vector3.Lerp(inds[side, 4], inds[side, 1], i / (float)segments);
                    w[0].Normalize();

                    w[1] = Vector3.Lerp(inds[side, 5], inds[side, 2], i / (float)segments);
                    w[1].Normalize();

                    w[2] = Vector3.Lerp(inds[side, 4], inds[side, 1], (i + 1) / (float)segments);
                    w[2].Normalize();

                    w[3] = Vector3.Lerp(inds[side, 5], inds[side, 2], (i + 1) / (float)segments);
                    w[3].Normalize();

					
					// vertex 0 (upper left 1)
                    uvs[side * segments + i, 0] = v[2].ToVector4(radius);

					// vertex 1 (upper left 2)
                    uvs[side * segments + i, 1] = v[0].ToVector4(radius);


					// Walks across the band from the first edge to the second, adding one point on
					// line i+1 and then one on line i per step. The last step lands exactly on
					// v[3] and v[1].
					for(int j = 1;j <= segments; j++)
					{
                        var l = j / (float)segments;
                        tempVec = Vector3.Lerp(v[2], v[3], l);
                        tempVec.Normalize();

                        uvs[side * segments + i, 2 + 2 * (j - 1)] = tempVec.ToVector4(radius);
						
						tempVec = Vector3.Lerp(v[0], v[1], l);
                        tempVec.Normalize();
						
                        uvs[side * segments + i, 2 + 2 * (j - 1) + 1] =tempVec.ToVector4(radius);
					}

                    // vertex 0 (bottom left 1)
                    uvs[side * segments + i, 2 * segments + 1] = w[0].ToVector4(radius);

					// The line above overwrote the last point, v[1], with the equal point w[0], so
					// the strip carries on into the lower half. Trace with segments = 1: columns 0
					// to 3 are v2, v0, v3, w0, and this loop adds w3 and w1 as columns 4 and 5.
					for(int j = 1;j <= segments; j++)
					{
						var l = j / (float)segments;
						
                        tempVec = Vector3.Lerp(w[2], w[3], l);
                        tempVec.Normalize();
                        
						uvs[side * segments + i, 2 * segments + 2 + 2 * (j - 1)] = tempVec.ToVector4(radius);   
						
                        tempVec = Vector3.Lerp(w[0], w[1], l);
                        tempVec.Normalize();
                       
						uvs[side * segments + i, 2 * segments + 2 + 2 * (j - 1) + 1] = tempVec.ToVector4(radius);
					}
				}	
			}

			return uvs;
        }
		
        /// <summary>
        /// Each strip is unrolled row by row into a triangle list, every second triangle turned to
        /// keep the winding, and every vertex gets a zero UV and an up normal. With segments = 1
        /// this gives the icosahedron's 20 triangles, 60 points.
        /// </summary>
        public static Mesh CreateGeoSphere(float radius, int segments, string name)
        {
       		var uvs = GeoSphereStrips(radius, segments);

			var vertsList = new List<Vector3>();
			// Each row yields 4 * segments triangles, 20 * segments² in all. For segments = 1,
			// side 0's row of icosahedron points 0, 1, 2, 6, 7, 11 gives (0,1,2), (1,6,2), (2,6,7)
			// and (6,11,7).
			for(int i=0;i<uvs.GetLength(0);i++)
			{
				for(int j = 0; j < uvs.GetLength(1) - 2; j++)
				{
					vertsList.Add(uvs[i, j].Homogenize().GetXYZ());
					vertsList.Add(uvs[i, j + 1 + j % 2].Homogenize().GetXYZ());
					vertsList.Add(uvs[i, j + 2 - j % 2].Homogenize().GetXYZ());
				}
			}

            return Mesh.LoadFromVertices(vertsList.ToArray(), vertsList.Select(v1 => Vector2.Zero).ToArray(), vertsList.Select(v1 => Vector3.UnitY).ToArray(), name);
        }

        public static Mesh CreateSphere(string name, int PointRows, int PointsPerRow)
        {
            // Interior rings plus the two poles: PointRows = 5 with PointsPerRow = 8 gives 3 rings
            // of 8, which is 26 points. PointRows must be at least 3, because the bottom cap reads
            // ring PointRows - 3.
            var nPoints = (PointRows - 2) * PointsPerRow + 2;

            Vector3[] Vertices = new Vector3[nPoints];
            
            int i, j;
            float x, y, z, r;

            //intermediate circles
            for (i = 1; i < PointRows - 1; i++)
            {

                for (j = 0; j < PointsPerRow; j++)
                {
                    // Rings are spaced evenly in y, not in angle: for PointRows = 5, rings 1 to 3
                    // sit at y = 0.5, 0 and -0.5. r = sin(acos y) is the ring radius that keeps
                    // each point on the unit sphere.
                    y = 1.0f - (float)i / (PointRows - 1) * 2.0f;
                    r = (float)System.Math.Sin(System.Math.Acos(y));
                    x = r * (float)(System.Math.Sin(((float)j / PointsPerRow) * (float)System.Math.PI * 2));
                    z = r * (float)(System.Math.Cos(((float)j / PointsPerRow) * (float)System.Math.PI * 2));

                    // Ring i is stored from index (i - 1) * PointsPerRow, so stored ring k below
                    // is the k-th interior ring from the top.
                    Vertices[(i - 1) * PointsPerRow + j] = new Vector3(x, y, z);
                }
            }

            //poles of the sphere
            Vertices[(PointRows - 2) * PointsPerRow] = new Vector3(0, 1, 0);
            Vertices[(PointRows - 2) * PointsPerRow + 1] = new Vector3(0, -1, 0);

            List<int> inds = new List<int>();

            // Each pass joins stored ring i - 1 to ring i with two triangles per pair of
            // neighbours; for PointRows = 5 that joins rings 0–1 and then rings 1–2.
            for (i = 1; i < PointRows - 2; i++)
            {

                for (j = 0; j < PointsPerRow - 1; j++)
                {
                    inds.Add((i - 1) * PointsPerRow + j);
                    inds.Add((i - 1) * PointsPerRow + j + 1);
                    inds.Add((i) * PointsPerRow + j);

                    inds.Add((i - 1) * PointsPerRow + j + 1);
                    inds.Add((i) * PointsPerRow + j + 1);
                    inds.Add(i * PointsPerRow + j);
                }

                // The inner loop leaves j at PointsPerRow - 1, so these two triangles close the
                // seam between each ring's last point and its first. Both caps below close their
                // seams with the same leftover j.
                inds.Add((i - 1) * PointsPerRow + PointsPerRow - 1);
                inds.Add((i - 1) * PointsPerRow);
                inds.Add(i * PointsPerRow + j);

                inds.Add((i - 1) * PointsPerRow);
                inds.Add((i) * PointsPerRow);
                inds.Add(i * PointsPerRow + j);
            }

            // The top cap runs against the ring order, so it turns the same way as the bands.
            for (j = 0; j < PointsPerRow - 1; j++)
            {
                inds.Add(j + 1);
                inds.Add(j);
                inds.Add((PointRows - 2) * PointsPerRow);
            }

            inds.Add(0);
            inds.Add(j);
            inds.Add((PointRows - 2) * PointsPerRow);


            // Fans the last ring, stored at (PointRows - 3) * PointsPerRow, to the bottom pole in
            // ring order, the opposite of the top cap.
            for (j = 0; j < PointsPerRow - 1; j++)
            {
                inds.Add((PointRows - 3) * PointsPerRow + j);
                inds.Add((PointRows - 3) * PointsPerRow + j + 1);
                inds.Add((PointRows - 2) * PointsPerRow + 1);
            }

            inds.Add((PointRows - 3) * PointsPerRow + j);
            inds.Add((PointRows - 3) * PointsPerRow);
            inds.Add((PointRows - 2) * PointsPerRow + 1);

            // Expands the indices into points halved to radius 0.5. For 5 rows of 8 that is 32
            // band and 16 cap triangles, 144 points, passed without UVs or normals.
            var verts = inds.Select(idx => Vertices[idx] * 0.5f).ToArray();
            
            return Mesh.LoadFromVertices(verts, name);
        }
        


        public static Mesh CreateCube(string name)
        {
            // Six faces of the cube from 0 to 1, two triangles each, in the order y = 1, y = 0, z
            // = 1, z = 0, x = 1 and x = 0: 36 points.
            Vector3[] cubeVerts = new Vector3[]{
				new Vector3(0, 1, 0),
				new Vector3(0, 1, 1),
				new Vector3(1, 1, 0),
				new Vector3(0, 1, 1),
				new Vector3(1, 1, 1),
				new Vector3(1, 1, 0),
				new Vector3(0, 0, 0),
				new Vector3(1, 0, 0),
				new Vector3(0, 0, 1),
				new Vector3(0, 0, 1),
				new Vector3(1, 0, 0),
				new Vector3(1, 0, 1),
				new Vector3(0, 0, 1),
				new Vector3(0, 1, 1),
				new Vector3(1, 0, 1),
				new Vector3(0, 1, 1),
				new Vector3(1, 1, 1),
				new Vector3(1, 0, 1),
				new Vector3(0, 0, 0),
				new Vector3(1, 0, 0),
				new Vector3(0, 1, 0),
				new Vector3(0, 1, 0),
				new Vector3(1, 0, 0),
				new Vector3(1, 1, 0),
				new Vector3(1, 0, 0),
				new Vector3(1, 0, 1),
				new Vector3(1, 1, 0),
				new Vector3(1, 0, 1),
				new Vector3(1, 1, 1),
				new Vector3(1, 1, 0),
				new Vector3(0, 0, 0),
				new Vector3(0, 1, 0),
				new Vector3(0, 0, 1),
				new Vector3(0, 0, 1),
				new Vector3(0, 1, 0),
				new Vector3(0, 1, 1)
			};


            // Shifting by half a unit centers the cube on the origin, spanning -0.5 to 0.5. Every
            // point gets a zero UV and the same up normal, whatever face it lies on.
            var verts = cubeVerts.Select(v1 => v1 - Vector3.One * 0.5f).ToArray();
            var uvs = cubeVerts.Select(v1 => Vector2.Zero).ToArray();

            var normals = cubeVerts.Select(v1 => Vector3.UnitY).ToArray();

			return Mesh.LoadFromVertices(verts, uvs, normals, name);
        }

		public static Mesh CreateCylindarLikeDoubleCircle(int segments, float d, string name)
		{
			var verts = new List<Vector3>();
			for(int i=0;i<segments;i++)
			{
				// Each wedge adds four triangles. The first is a cap at z = d from rim point i
				// through the center to rim point i+1. The second is the cap at z = -d in reverse
				// order, so it winds the other way. The last two join the two rims into a side
				// quad.
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(new Vector3(1, 0, d)));
				verts.Add(Vector3.UnitZ * d);
				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(new Vector3(1, 0, d)));

				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(new Vector3(1, 0, -d)));
				verts.Add(-Vector3.UnitZ * d);
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(new Vector3(1, 0, -d)));
				

				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(new Vector3(1, 0, d)));
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(new Vector3(1, 0, -d)));
				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(new Vector3(1, 0, d)));

				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(new Vector3(1, 0, d)));
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(new Vector3(1, 0, -d)));
				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(new Vector3(1, 0, -d)));
			}

			// Halving gives a rim radius of 0.5 with the caps at z = ±d/2. UVs come from the
			// unhalved x and y, mapping the rim into 0..1 with the center at (0.5, 0.5), and the
			// side points reuse that mapping.
			return Mesh.LoadFromVertices(verts.Select(v1 => v1 * 0.5f).ToArray(), verts.Select(v1 => (v1.GetXY() + Vector2.One) * 0.5f).ToArray(), verts.Select(v1 => Vector3.UnitY).ToArray(), name);
		}

		public static Mesh CreateDoubleCircle(int segments, string name)
		{
			var verts = new List<Vector3>();
			for(int i=0;i<segments;i++)
			{
				// Each wedge is added twice, once per winding, so the disc in the z = 0 plane
				// faces both ways; segments = 6 gives 12 triangles.
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(Vector3.UnitX));
				verts.Add(Vector3.Zero);
				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(Vector3.UnitX));

				verts.Add(Matrix.RotateZ((i + 1) * TwoPi / segments).Transform(Vector3.UnitX));
				verts.Add(Vector3.Zero);
				verts.Add(Matrix.RotateZ(i * TwoPi / segments).Transform(Vector3.UnitX));
			}

			// Uses the same halving and UV mapping as the cylinder: radius 0.5 and rim UVs within
			// 0..1.
			return Mesh.LoadFromVertices(verts.Select(v1 => v1 * 0.5f).ToArray(), verts.Select(v1 => (v1.GetXY() + Vector2.One) * 0.5f).ToArray(), verts.Select(v1 => Vector3.UnitY).ToArray(), name);
		}
	
		public static Mesh CreateDoubleQuad(string name)
		{
			// A unit square in the z = 0 plane as two triangles, then the same two again in the
			// opposite winding.
			var verts = new[]{
				new Vector3(0, 0, 0),
				new Vector3(0, 1, 0),
				new Vector3(1, 0, 0),

				new Vector3(0, 1, 0),
				new Vector3(1, 1, 0),
				new Vector3(1, 0, 0),

				new Vector3(0, 0, 0),
				new Vector3(1, 0, 0),
				new Vector3(0, 1, 0),

				new Vector3(0, 1, 0),
				new Vector3(1, 0, 0),
				new Vector3(1, 1, 0)
			};
			
			// The shift by (0.5, 0.5, 0) centers the square on the origin, while the UVs use the
			// unshifted x and y and so run from 0 to 1.
			return Mesh.LoadFromVertices(verts.Select(v1 => v1 - (Vector2.One * 0.5f).GetVector3FromXY(0.0f)).ToArray(), verts.Select(v1 => v1.GetXY()).ToArray(), verts.Select(v1 => Vector3.UnitY).ToArray(), name);
		}

		public static Mesh CreateQuad(string name, float size)
		{
			// A unit square in the y = 0 plane with one winding only.
			var verts = new[]{
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 1),
				new Vector3(1, 0, 0),
				
				new Vector3(0, 0, 1),
				new Vector3(1, 0, 1),
				new Vector3(1, 0, 0)
			};

            // Scales about the square's center (0.5, 0, 0.5), not about the origin: size = 2 turns
            // coordinates 0 and 1 into -0.5 and 1.5.
            verts = verts.Select(v1 => (v1 - new Vector3(0.5f, 0.0f, 0.5f)) * size + new Vector3(0.5f, 0.0f, 0.5f)).ToArray();

			// UVs are x and z of the scaled points, so with size = 2 they also run from -0.5 to
			// 1.5.
			return Mesh.LoadFromVertices(verts, verts.Select(v1 => v1.GetXZ()).ToArray(), verts.Select(v1 => Vector3.UnitY).ToArray(), name);
		}
    }
}
