/*
 * Wraps one model object in the native rendering library, identified by the handle CreateModel
 * returns. Every setter stores the value on the managed side and pushes it to the native model at
 * once. Position, Rotation and Scale rebuild the world matrix, and Position also re-centres the
 * culling sphere and raises PositionChanged. Dispose releases the native handle once, moving the
 * call onto the engine window's thread when it is invoked from another thread, such as the
 * finalizer's.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Game.Math;

namespace Game.Interface
{
    public class Model
    {
        [DllImport("Rendering.dll")]
        private static extern int CreateModel();

        [DllImport("Rendering.dll")]
        private static extern void ReleaseModel(int objId);

        [DllImport("Rendering.dll")]
        private static extern void SetModelTransform(int objId, Matrix pos);
        [DllImport("Rendering.dll")]
        private static extern void SetModelMesh(int objId, int meshId);
        [DllImport("Rendering.dll")]
        private static extern void SetModelShadowMesh(int objId, int meshId);
        [DllImport("Rendering.dll")]
        private static extern void SetModelShader(int objId, int shaderId);
        [DllImport("Rendering.dll", CharSet = CharSet.Ansi)]
        private static extern void SetModelShaderParamF(int objId, string paramname, float value);
        [DllImport("Rendering.dll", CharSet = CharSet.Ansi)]
        private static extern void SetModelShaderParam4F(int objId, string paramname, float v1, float v2, float v3, float v4);
        [DllImport("Rendering.dll", CharSet = CharSet.Ansi)]
        private static extern void SetModelShaderParamTexture(int objId, string paramname, int texId);
        [DllImport("Rendering.dll", CharSet = CharSet.Ansi)]
        private static extern void SetModelShaderParamBool(int objId, string paramname, bool b);
        [DllImport("Rendering.dll")]
        private static extern void SetModelCullingBoundingSphere(int objId, ref Vector3 pos, float rad);
        [DllImport("Rendering.dll")]
        private static extern void SetModelCalculateShadow(int objId, bool shadow);
        [DllImport("Rendering.dll")]
        private static extern void SetModelRenderOpacity(int objId, bool v);

        public int Id
        {
            get { return objId; }
        }
        private int objId;
        /// <summary>
        /// These defaults, like those for colour, opacity, shadow, edge glow and the culling
        /// sphere, are only managed values. Nothing is sent to the native model for them until
        /// their setters run.
        /// </summary>
        private float _Speed = 1.0f;
        public float Speed
        {
            get { return _Speed; }
            set { _Speed = value; SetModelShaderParamF(this.Id, "Speed", this.Speed); }
        }
        private bool _RenderOpacity;
        public bool RenderOpacity
        {
            get { return _RenderOpacity; }
            set { _RenderOpacity = value; SetModelRenderOpacity(this.Id, this.RenderOpacity); }
        }
        private bool _RenderEdgeGlow;
        public bool RenderEdgeGlow
        {
            get { return _RenderEdgeGlow; }
            set
            {
                _RenderEdgeGlow = value;
                // Edge glow is driven by the shader's g_WriteToPpTarget flag.
                this.SetShaderParam("g_WriteToPpTarget", this.RenderEdgeGlow);
            }
        }

        public struct BoundingSphere
        {
            public Vector3 Position;
            public float Radius;

            public BoundingSphere(Vector3 pos, float rad)
            {
                this.Position = pos;
                this.Radius = rad;
            }
        }
        private BoundingSphere _CullingBoundingSphere = new BoundingSphere(Vector3.Zero, 1.0f);
        /// <summary>
        /// Changes only the radius; the current centre is kept and the whole sphere is resent to
        /// the native side.
        /// </summary>
        public float CullingBoundingSphereRadius
        {
            get
            {
                return this.CullingBoundingSphere.Radius;
            }
            set
            {
                this.CullingBoundingSphere = new BoundingSphere(this.CullingBoundingSphere.Position, value);
            }
        }
        public BoundingSphere CullingBoundingSphere
        {
            get
            {
                return this._CullingBoundingSphere;
            }
            set
            {
                this._CullingBoundingSphere = value;
                // Copied to a local because the native call takes the position by reference, which
                // a property value cannot supply.
                Vector3 p = this.CullingBoundingSphere.Position; 
                SetModelCullingBoundingSphere(this.Id, ref p, this.CullingBoundingSphere.Radius);
            }
        }
        private Color _Color = Color.Green;
        public Color Color
        {
            get { return _Color; }
            set { _Color = value;
                // Sent as four separate floats taken from the colour's vector components.
                var c = _Color.ToVector4();
                SetModelShaderParam4F(this.Id, "Color", c.R, c.G, c.B, c.A);
            }
        }
        private Vector3 _Position = Vector3.Zero;
        public Vector3 Position
        {
            get { return _Position; }
            // The matrix is already updated when PositionChanged fires, but the culling sphere
            // still has the old centre at that moment.
            set {
                var oldpos = _Position;
                _Position = value;
                this.RecalculateMatrix();
                this.OnPositionChanged(oldpos, _Position);
                CullingBoundingSphere = new BoundingSphere(Position, CullingBoundingSphere.Radius);
            }
        }
        /// <summary>
        /// Handlers receive the old position first, then the new one.
        /// </summary>
        public event Action<Vector3, Vector3> PositionChanged;
        protected void OnPositionChanged(Vector3 oldpos, Vector3 newpos)
        {
            if (PositionChanged != null)
                PositionChanged(oldpos, newpos);
        }
        private Vector3 _Rotation = Vector3.Zero;
        public Vector3 Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; this.RecalculateMatrix(); }
        }
        bool _CalculateShadow;
        public bool CalculateShadow
        {
            get { return _CalculateShadow; }
            set
            {
                _CalculateShadow = value;
                SetModelCalculateShadow(this.Id, this.CalculateShadow);
            }
        }
        private Vector3 _Scale = Vector3.One;
        public Vector3 Scale
        {
            get { return _Scale; }
            set { _Scale = value; this.RecalculateMatrix(); }
        }
        public Matrix WorldMatrix { get; protected set; }
        
        private void RecalculateMatrix()
        {
            // Computed as Translate times Rotate times Scale. The stored WorldMatrix stays in this
            // form; only the copy sent to the native model is transposed.
            WorldMatrix = Matrix.Translate(Position) * Matrix.Rotate(Rotation) * Matrix.Scale(Scale);
            SetModelTransform(this.objId, this.WorldMatrix.Transpose());
        }
        Mesh _ShadowMesh;
        public Mesh ShadowMesh
        {
            get { return _ShadowMesh; }
            set
            {
                _ShadowMesh = value;
                // Here and in the Mesh and Shader setters, assigning null only clears the managed
                // field; the native model keeps what it had.
                if (this.ShadowMesh != null)
                    SetModelShadowMesh(this.objId, this.ShadowMesh.Id);
            }
        }
        Mesh _Mesh;
        public Mesh Mesh
        {
            get { return _Mesh; }
            set
            {
                _Mesh = value;
                if (this.Mesh != null)
                    SetModelMesh(this.objId, this.Mesh.Id);
            }
        }
        Shader _Shader;
        public Shader Shader
        {
            get { return _Shader; }
            set
            {
                _Shader = value;
                if (this.Shader != null)
                    SetModelShader(this.objId, this.Shader.Id);
            }
        }

        public Model()
        {
            // The native handle is created first, then the transform is sent from the default zero
            // position, zero rotation and unit scale.
            this.objId = CreateModel();
            this.RecalculateMatrix();
        }

        ~Model()
        {
            this.Dispose();
        }
        bool isDisposed;
        public void Dispose()
        {
            // When called off the window thread while the window handle exists, the call is
            // re-queued on that thread and returns at once. Without a handle, it runs on the
            // calling thread.
            if (Engine.GameEngineWindow.Instance.InvokeRequired && Engine.GameEngineWindow.Instance.IsHandleCreated)
            {
                Engine.GameEngineWindow.Instance.BeginInvoke(new Action(Dispose));
                return;
            }
            // The lock and flag make the native release happen at most once, even if Dispose runs
            // from several places.
            lock (this)
            {
                if (isDisposed)
                    return;

                ReleaseModel(objId);
                isDisposed = true;
            }
        }

        public void SetTexture(string name, Texture texture)
        {
            // Needs a non-null texture, since its Id is read.
            SetModelShaderParamTexture(this.Id, name, texture.Id);
        }

        public void SetShaderParam(string name, float value)
        {
            SetModelShaderParamF(this.Id, name, value);
        }
        public void SetShaderParam(string name, bool b)
        {
            SetModelShaderParamBool(this.Id, name, b);
        }
    }
}
