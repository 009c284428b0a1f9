using System.Runtime.InteropServices;
using Game.Math;

namespace Game.Interface
{
    /// <summary>
    /// Camera Class
    /// </summary>
    public class Camera
    {
        private static bool updating = false;
        private static Vector3 _Position = new Vector3(0f, 2f, 0f);
        private static Vector3 _LookAt = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// Native entry point that hands eye and look-at positions to the renderer; the struct
        /// layout of Vector3 must match what the native side expects.
        /// </summary>
        [DllImport("Rendering.dll", EntryPoint = "SetCamera")]
        private static extern void SetCamera(ref Vector3 eye, ref Vector3 lookAt);

        /// <summary>
        /// Wrapper so callers can pass values; the copies are what get passed by reference to
        /// native code.
        /// </summary>
        private static void SetCamera(Vector3 eye, Vector3 lookAt)
        {
            SetCamera(ref eye, ref lookAt);
        }

        /// <summary>
        /// Suspends passing camera changes to the renderer.
        /// </summary>
        public static void BeginUpdate()
        {
            updating = true;
        }

        /// <summary>
        /// Resumes passing camera changes and applies the current values.
        /// </summary>
        public static void EndUpdate()
        {
            // Cleared before applying so later property sets go straight to the renderer again;
            // the single call here pushes every change made since BeginUpdate.
            updating = false;
            SetCamera(Position, LookAt);
        }

        /// <summary>
        /// Gets or sets the camera position.
        /// </summary>
        public static Vector3 Position
        {
            get { return _Position; }
            // Each set sends both vectors, so setting Position and LookAt separately without
            // BeginUpdate makes two native calls.
            set
            {
                _Position = value;
                if (!updating)
                    SetCamera(Position, LookAt);
            }
        }

        /// <summary>
        /// Gets or sets the point the camera looks at.
        /// </summary>
        public static Vector3 LookAt
        {
            get { return _LookAt; }
            // Uses the stored Position, so during an update block the latest pending position is
            // sent together with this value.
            set
            {
                _LookAt = value;
                if (!updating)
                    SetCamera(Position, LookAt);
            }
        }

        public Camera()
        {
        }
    }
}
