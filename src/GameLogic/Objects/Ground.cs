/*
 * Represents the ground as one model built from a shared quad mesh, shader and two textures. Each
 * of these is loaded on first access through a lazy static property and then reused by every
 * instance. The constructor puts those shared assets into a new model at the origin, with an
 * infinite culling radius and no shadow, and binds the color and normal textures to named slots. A
 * separate helper can build a random height-field mesh from a grid of random values. Dispose
 * releases the model once, whether it is called directly or from the finalizer.
 */
using System;

using Game.Interface;
using Game.Geometry;
using Game.Math;

namespace Game.GameLogic.Objects
{
	public class Ground
	{
		static Shader _StaticShader = null;
		public static Shader StaticShader
		{
			get
			{
				// Loaded on first access and cached in the static field for all later callers.
				if(_StaticShader == null)
					_StaticShader = Shader.Load(@"shaders\obj_ground.fx");

				return _StaticShader;
			}
		}

		static Mesh _StaticMesh = null;
		public static Mesh StaticMesh
		{
			get
			{
				if (_StaticMesh == null)
					_StaticMesh = Meshes.CreateQuad("meshes.quad", 3);

				return _StaticMesh;
			}
		}

		static Texture _StaticTextureColor = null;
		public static Texture StaticTextureColor
		{
			get
			{
				if (_StaticTextureColor == null)
					_StaticTextureColor = Texture.Load(@"media\obj_ground_color.jpg");

				return _StaticTextureColor;
			}
		}

		static Texture _StaticTextureNormal = null;
		public static Texture StaticTextureNormal
		{
			get
			{
				if (_StaticTextureNormal == null)
					_StaticTextureNormal = Texture.Load(@"media\obj_ground_normal.jpg");

				return _StaticTextureNormal;
			}
		}

		bool _IsDisposed = false;

		static Random rand = new Random((int)DateTime.Now.Ticks);

		/// <summary>
		/// Fills a width-by-height grid with values in [0, 1) from Random.NextDouble, seeded from
		/// the current tick count.
		/// </summary>
		static double[,] CreateRandomMap(int width, int height)
		{
			Random r = new Random((int)DateTime.Now.Ticks);
			double[,] result = new double[width, height];
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++)
					result[x, y] = r.NextDouble();

			return result;
		}

		/// <summary>
		/// Builds a triangle list over the grid. Each of the (width-1)*(height-1) cells yields two
		/// triangles of three vertices, so 6 vertices per cell; for example, width = height = 3
		/// gives 4 cells and 24 vertices. With a width or height of 1 the arrays are empty and no
		/// cells are produced.
		/// </summary>
		static Mesh CreateRandomMapMesh(int width, int height, Vector3 scale, string name)
		{
			double[,] map = CreateRandomMap(width, height);

			Vector3[] pos = new Vector3[(width - 1) * (height - 1) * 2 * 3];
			Vector2[] tex = new Vector2[(width - 1) * (height - 1) * 2 * 3];
			Vector3[] normals = new Vector3[(width - 1) * (height - 1) * 2 * 3];

			for(int x = 0; x < width - 1; x++)
				for (int y = 0; y < height - 1; y++)
				{
					// The slot of the first triangle is the cell index x + y*(width-1) times 6.
					// Positions are centered by subtracting width/2 and adding 0.5, so for width
					// 3, x=0 maps to -1 and x+1=2 maps to 1, times scale.X. Height is the map
					// value shifted by -0.5, giving a range of [-0.5, 0.5) times scale.Y.
					pos[(x + y * (width - 1)) * 2 * 3 + 0] = new Vector3(scale.X * (x - width / 2f + 0.5f), scale.Y * (float)(map[x, y] - 0.5), scale.Z * (y - height / 2f + 0.5f));
					pos[(x + y * (width - 1)) * 2 * 3 + 1] = new Vector3(scale.X * (x - width / 2f + 0.5f), scale.Y * (float)(map[x, y + 1] - 0.5), scale.Z * (y + 1 - height / 2f + 0.5f));
					pos[(x + y * (width - 1)) * 2 * 3 + 2] = new Vector3(scale.X * (x + 1 - width / 2f + 0.5f), scale.Y * (float)(map[x + 1, y] - 0.5), scale.Z * (y - height / 2f + 0.5f));

					// The second triangle's slot is (cell*2+1)*3. It shares the (x, y+1) and (x+1,
					// y) corners with the first triangle and covers the other half of the cell
					// through (x+1, y+1).
					pos[((x + y * (width - 1)) * 2 + 1) * 3 + 0] = new Vector3(scale.X * (x - width / 2f + 0.5f), scale.Y * (float)(map[x, y + 1] - 0.5), scale.Z * (y + 1 - height / 2f + 0.5f));
					pos[((x + y * (width - 1)) * 2 + 1) * 3 + 1] = new Vector3(scale.X * (x + 1 - width / 2f + 0.5f), scale.Y * (float)(map[x + 1, y + 1] - 0.5), scale.Z * (y + 1 - height / 2f + 0.5f));
					pos[((x + y * (width - 1)) * 2 + 1) * 3 + 2] = new Vector3(scale.X * (x + 1 - width / 2f + 0.5f), scale.Y * (float)(map[x + 1, y] - 0.5), scale.Z * (y - height / 2f + 0.5f));

					// Texture coordinates come from the world-space X and Z scaled by 0.1, so the
					// texture repeats every 10 units regardless of grid size.
					tex[(x + y * (width - 1)) * 2 * 3 + 0] = pos[(x + y * (width - 1)) * 2 * 3 + 0].GetXZ() * 0.1f;
					tex[(x + y * (width - 1)) * 2 * 3 + 1] = pos[(x + y * (width - 1)) * 2 * 3 + 1].GetXZ() * 0.1f;
					tex[(x + y * (width - 1)) * 2 * 3 + 2] = pos[(x + y * (width - 1)) * 2 * 3 + 2].GetXZ() * 0.1f;

					tex[((x + y * (width - 1)) * 2 + 1) * 3 + 0] = pos[((x + y * (width - 1)) * 2 + 1) * 3 + 0].GetXZ() * 0.1f;
					tex[((x + y * (width - 1)) * 2 + 1) * 3 + 1] = pos[((x + y * (width - 1)) * 2 + 1) * 3 + 1].GetXZ() * 0.1f;
					tex[((x + y * (width - 1)) * 2 + 1) * 3 + 2] = pos[((x + y * (width - 1)) * 2 + 1) * 3 + 2].GetXZ() * 0.1f;

					// Every normal points straight up and does not follow the random heights.
					normals[(x + y * (width - 1)) * 2 * 3 + 0] =
					normals[(x + y * (width - 1)) * 2 * 3 + 1] =
					normals[(x + y * (width - 1)) * 2 * 3 + 2] =
					normals[((x + y * (width - 1)) * 2 + 1) * 3 + 0] =
					normals[((x + y * (width - 1)) * 2 + 1) * 3 + 1] =
					normals[((x + y * (width - 1)) * 2 + 1) * 3 + 2] = new Vector3(0, 1, 0);
				}

			return Mesh.LoadFromVertices(pos, tex, normals, name);
		}

		public Model Model { get; private set; }
		public GameLogicState GameLogicState { get; private set; }

		public Ground(GameLogicState _gl)
		{
			this.GameLogicState = _gl;

			// An infinite radius means bounding-sphere culling never drops the ground; shadow
			// calculation is turned off for it.
			this.Model = new Model
			{
				Mesh = Ground.StaticMesh,
				Shader = Ground.StaticShader,
				Position = new Vector3(0, 0, 0),
				CullingBoundingSphereRadius = float.PositiveInfinity,
				CalculateShadow = false
			};

			this.Model.SetTexture("g_TextureColor", Ground.StaticTextureColor);
			this.Model.SetTexture("g_TextureNormal", Ground.StaticTextureNormal);
		}

		/// <summary>
		/// The finalizer goes through Dispose so the model is released even if no caller disposed
		/// the ground.
		/// </summary>
		~Ground()
		{
			Dispose();
		}

		public bool IsDisposed
		{
			get { return _IsDisposed; }
			private set { _IsDisposed = value; }
		}

		/// <summary>
		/// Repeated calls, including the finalizer's after an explicit call, return early on the
		/// flag. The model reference is cleared once it has been disposed.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
				return;

			if (this.Model != null)
			{
				this.Model.Dispose();
				this.Model = null;
			}

			IsDisposed = true;
		}
	}
}
