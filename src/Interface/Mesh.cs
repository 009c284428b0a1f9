/*
 * Wraps a mesh held by the native rendering library behind an integer id. Vertex arrays are packed
 * into a sequential struct of position, normal and texture coordinate and passed to the native
 * loader, which returns the id; loading from a file works the same way by path. Setting the
 * texture forwards its id, or -1 for none. Dispose releases the native mesh once, also when called
 * from the finalizer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Game.Math;

namespace Game.Interface
{
	public class Mesh
	{
		/// <summary>
		/// Sequential layout keeps the field order pos, normal, tex, so the native side can read
		/// the array directly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct Vertex
		{
			public Vector3 pos, normal;
			public Vector2 tex;
		}

		[DllImport("Rendering.dll", EntryPoint="LoadMeshFromFile", CharSet=CharSet.Unicode)]
		extern static int LoadMeshFromFile(string path);

		[DllImport("Rendering.dll", EntryPoint="LoadMeshFromName", CharSet=CharSet.Unicode)]
		extern static int LoadMeshFromName(string name);

		[DllImport("Rendering.dll", EntryPoint="CanLoadMeshFromName", CharSet=CharSet.Unicode)]
		extern static bool CanLoadMeshFromName(string name);

		[DllImport("Rendering.dll", EntryPoint="LoadMeshFromVertices", CharSet=CharSet.Unicode)]
		extern static int LoadMeshFromVertices(Vertex[] position, int count, string name);

		[DllImport("Rendering.dll", EntryPoint="ReleaseMesh", CharSet=CharSet.Unicode)]
		extern static void ReleaseMesh(int meshId);

		[DllImport("Rendering.dll", EntryPoint="SetMeshTexture", CharSet=CharSet.Unicode)]
		extern static void SetMeshTexture(int meshId, int texId);

		int meshId;
		Texture tex;
		bool isDisposed = false;

		public static Mesh LoadFromVertices(Vector3[] position, string name)
		{
			return LoadFromVertices(position, null, name);
		}

		public static Mesh LoadFromVertices(Vector3[] position, Vector2[] texture, string name)
		{
			return LoadFromVertices(position, texture, null, name);
		}

		public static Mesh LoadFromVertices(Vector3[] position, Vector2[] texture, Vector3[] normals, string name)
		{
			// When normals are missing, each vertex's normal is its normalized position, pointing
			// away from the origin; missing texture coordinates become zero. Any optional array
			// that is given must be at least as long as position.
			Vertex[] vertices = Enumerable.Range(0, position.Length).Select(i => new Vertex
			{
				pos = position[i], normal = normals == null ? position[i].Normalize() : normals[i], tex = texture == null ? Vector2.Zero : texture[i]
			}).ToArray();

			return new Mesh(LoadMeshFromVertices(vertices, vertices.Length, name));
		}

		public static Mesh LoadFromFile(string path)
		{
			return new Mesh(LoadMeshFromFile(path));
		}

		public int Id { get { return meshId; } }

		public Texture Texture
		{
			get { return tex; }
			set
			{
				tex = value;
				if (tex == null)
					SetMeshTexture(Id, -1);
				else
					SetMeshTexture(Id, tex.Id);
			}
		}

		public Mesh(int _meshId)
		{
			meshId = _meshId;
		}

		~Mesh()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			// The lock and the flag make the release happen only once, even if an explicit call
			// and the finalizer overlap.
			lock (this)
			{
				if (isDisposed)
					return;

				ReleaseMesh(meshId);
				isDisposed = true;
			}
		}
	}
}
