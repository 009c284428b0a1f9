/*
 * Wraps a texture id from the native Rendering.dll. Load passes a Unicode path to LoadTexture, and
 * Dispose hands the id to ReleaseTexture.
 */
using System;
using System.Runtime.InteropServices;

namespace Game.Interface
{
    public class Texture
    {
        [DllImport("Rendering.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 LoadTexture(String path);

        [DllImport("Rendering.dll", CharSet = CharSet.Unicode)]
        private static extern void ReleaseTexture(Int32 texId);

        public static Texture Load(String path)
        {
            return new Texture(LoadTexture(path));
        }

        public Int32 Id
        {
            get
            {
                return texId;
            }
        }

        private Int32 texId;
        private Boolean isDisposed = false;

        public Texture(Int32 _texId)
        {
            texId = _texId;
        }
        ~Texture()
        {
            // The finalizer releases the texture if Dispose was never called.
            Dispose();
        }
        public void Dispose()
        {
            lock (this)
            {
                // The flag is checked under the lock, so ReleaseTexture runs only once even if
                // both Dispose and the finalizer call it.
                if (isDisposed)
                    return;

                ReleaseTexture(texId);
                isDisposed = true;
            }
        }
    }
}
