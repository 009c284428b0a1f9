using System.Runtime.InteropServices;
using System.Windows.Forms;
using Game.Engine;
using Game.Math;
using Game.Interface;

namespace Game.Interface
{
    /// <summary>
    /// Shader Class
    /// </summary>
    public class Shader
    {
        int shaderId ;
        bool isDisposed = false;
        [DllImport("Rendering.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadShader(string path);
        [DllImport("Rendering.dll", CharSet = CharSet.Unicode)]
        private static extern void ReleaseShader(int shaderId);

        /// <summary>
        /// Loads a Shader from a file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Shader Load(string path)
        {
            // The renderer returns an id; no check is made on it here.
            return new Shader(LoadShader(path));
        }
        /// <summary>
        /// Gets the shaders internal id.
        /// </summary>
        /// <value>The shaders internal id.</value>
        public int Id
        {
            get { return shaderId; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Shader"/> class.
        /// </summary>
        /// <param name="_shaderId">The shader id.</param>
        public Shader(int _shaderId)
        {
            this.shaderId = _shaderId;
        }
        /// <summary>
        /// The finalizer releases the native shader if Dispose was never called.
        /// </summary>
        ~Shader()
        {
            Dispose();
        }

        /// <summary>
        /// Frees resources.
        /// </summary>
        public void Dispose()
        {
            // The lock and flag make sure the native release happens once even if Dispose and the
            // finalizer both run.
            lock (this)
            {
                if (isDisposed)
                    return;
                ReleaseShader(shaderId);
                isDisposed = true;
            }
        }
    }
}
