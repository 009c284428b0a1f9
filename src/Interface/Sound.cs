using System;
using System.Linq;
using System.Runtime.InteropServices;
using Game.Engine;

namespace Game.Interface
{
    /// <summary>
    /// Represents a sound resource
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Id}")]
    public class Sound
    {
        // Private fields
        private int objId;
        private bool isDisposed = false;

        // Windows DLL functions
        [DllImport("Rendering.dll", EntryPoint = "CreateEngineSoundFromFile", CharSet = CharSet.Unicode)]
        private static extern int CreateEngineSoundFromFile(string path);
        [DllImport("Rendering.dll", EntryPoint = "ReleaseEngineSound")]
        private static extern void ReleaseEngineSound(int objId);
        [DllImport("Rendering.dll", EntryPoint = "PlayEngineSound")]
        private static extern void PlayEngineSound(int objId, bool repeating);

        // Public accessors
        /// <summary>
        /// Gets the reference id of the underlying engine sound
        /// </summary>
        public int Id { get { return objId; } }
                
        // Constructors
        /// <summary>
        /// Constructs a new instance from an existing reference id of an underlying engine sound
        /// </summary>
        /// <param name="id">The reference id of the engine sound.</param>
        public Sound(int id)
        {
            this.objId = id;
        }
        /// <summary>
        /// Finalizes an instance of a sound
        /// </summary>
        ~Sound()
        {
            // A sound never disposed explicitly is still released when collected, by way of the UI
            // thread.
            this.Dispose();
        }

        // Public Methods
        /// <summary>
        /// Plays the sound once.
        /// </summary>
        public void Play()
        {
            Play(false);
        }
        /// <summary>
        /// Plays the sound, optionally repeating it.
        /// </summary>
        /// <param name="repeating">Whether the sound should repeat.</param>
        public void Play(bool repeating)
        {
            // Passes the engine id straight through; playing after Dispose is not guarded here.
            PlayEngineSound(this.Id, repeating);
        }
        /// <summary>
        /// Load a sound from the specified file
        /// </summary>
        /// <param name="path">The path of the sound file.</param>
        /// <returns>The loaded sound.</returns>
        public static Sound LoadFromFile(string path)
        {
            // The id returned by the engine is wrapped without a check, so a failed load still
            // yields a Sound.
            return new Sound(CreateEngineSoundFromFile(path));
        }

        /// <summary>
        /// Release the underlying engine sound resources
        /// </summary>
        public void Dispose()
        {
            // Finalizers run on the finalizer thread, so the release is posted to the window's UI
            // thread and this call returns at once; once the window is gone it is released here.
            if (GameEngineWindow.Instance.InvokeRequired && GameEngineWindow.Instance.IsHandleCreated)
            {
                GameEngineWindow.Instance.BeginInvoke(new System.Action(this.Dispose));
                return;
            }
            // Dispose can be reached from a user call, the finalizer and the posted invoke, so the
            // flag check and release are done under the lock.
            lock (this)
            {
                // A second call returns here, so the engine sound is released only once per
                // instance.
                if (isDisposed)
                {
                    return;
                }
                ReleaseEngineSound(objId);
                isDisposed = true;
            }
        }
    }
}
