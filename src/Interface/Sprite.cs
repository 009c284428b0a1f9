/*
 * Wraps a screen-space sprite owned by a native rendering library and addressed by the integer
 * handle that CreateSprite returns. Each property setter stores its value and pushes it to the
 * native sprite. The position rectangle, given in window pixels, becomes a transform that is
 * recomputed whenever the rectangle or the window's client size changes. Dispose detaches the
 * resize handler and releases the handle once, and the finalizer calls it as well.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using Game.Math;
using Game.Engine;

namespace Game.Interface
{
    public class Sprite
    {
        #region p/invoke
        
        /// <summary>
        /// Every call but the creation and back-buffer queries takes the handle from CreateSprite;
        /// the matrix is passed by value and the vectors by reference.
        /// </summary>
        [DllImport("Rendering.dll")]
        private static extern int CreateSprite();
        [DllImport("Rendering.dll")]
        private static extern void ReleaseSprite(int spriteId);
        [DllImport("Rendering.dll")]
        private static extern void SetSpriteTransform(int spriteId, Matrix pos);
        [DllImport("Rendering.dll")]
        private static extern void SetSpriteColor(int spriteId, ref Vector4 color);
        [DllImport("Rendering.dll")]
        private static extern void SetSpriteTexture(int spriteId, int texId);
        [DllImport("Rendering.dll")]
        private static extern void SetSpriteTextureRect(int spriteId, ref Vector2 location, ref Vector2 size);

        [DllImport("Rendering.dll")]
        public static extern long GetBackBufferWidth();
        [DllImport("Rendering.dll")]
        public static extern long GetBackBufferHeight();
        
        #endregion

        #region Properties

        private int spriteId;
        public int Id { get { return spriteId; } }

        /// <summary>
        /// The handler is stored so that the same delegate instance can be removed later, since a
        /// newly built lambda would not match it.
        /// </summary>
        private EventHandler GameWindow_ClientSizeChanged { get; set; }

        /// <summary>
        /// Defaults are opaque white, the full texture (0, 0, 1, 1) and a 32 by 32 pixel rectangle
        /// at the top-left. The constructor sends only the transform to the native side, so the
        /// other defaults reach it only when the matching setter runs.
        /// </summary>
        private Vector4 _Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        private RectangleF _TextureRect = new RectangleF(0, 0, 1, 1);
        private RectangleF _Rectangle = new RectangleF(0, 0, 32, 32);
        private Texture _Texture;
        private bool isDisposed = false;

        #endregion

        #region Ctor/Dtor

        public Sprite()
        {
            spriteId = CreateSprite();
            GameWindow_ClientSizeChanged = new EventHandler((object s, EventArgs e) => { RecalculateMatrix(); });
            // The matrix is computed once at construction and again on every client size change.
            GameEngineWindow.Instance.ClientSizeChanged += GameWindow_ClientSizeChanged;
            RecalculateMatrix();
        }

        ~Sprite()
        {
            GameEngineWindow.Instance.ClientSizeChanged -= GameWindow_ClientSizeChanged;
            Dispose();
        }

        #endregion

        #region World

        public Matrix WorldMatrix { get; protected set; }

        /// <summary>
        /// Maps the pixel rectangle to normalized device coordinates: a Left of 0 gives x -1 and a
        /// Left equal to the width gives 1, while a Top of 0 gives y 1. In an 800 by 600 window the
        /// default rectangle gives a corner of (-1, 1) and a scale of (0.08, about 0.107). A zero
        /// client width or height makes these float divisions yield infinities or NaN.
        /// </summary>
        private void RecalculateMatrix()
        {
            System.Drawing.Size size = Game.Engine.GameEngineWindow.Instance.ClientSize;
            WorldMatrix = 
                Matrix.Translate(new Vector3(-1.0f + 2.0f * Rectangle.Left / size.Width,
                                              1.0f - 2.0f * Rectangle.Top / size.Height, 0)) *
                Matrix.Scale( new Vector3(2.0f * Rectangle.Width / size.Width, 
                                           2.0f * Rectangle.Height / size.Height, 0)) *
                Matrix.Translate(new Vector3(0.5f, -0.5f, 0));

            // The native side receives the transposed matrix, while WorldMatrix keeps the
            // untransposed form.
            SetSpriteTransform(spriteId, WorldMatrix.Transpose());
        }

        #endregion

        #region Visuals

        public Vector4 Color { 
            get
            {
                return _Color;
            }
            set
            {
                _Color = value;
                // The stored copy is what the getter returns; the native call gets the value by
                // reference.
                SetSpriteColor(Id, ref value);
            }
        }

        public RectangleF TextureRect
        {
            get
            {
                return _TextureRect;
            }
            set
            {
                _TextureRect = value;
                Vector2 l,s;
                // Location and size are sent as two vectors, read back from the rectangle just
                // stored.
                l = TextureRect.Location.ToVector2();
                s = TextureRect.Size.ToVector2();
                SetSpriteTextureRect(Id, ref l, ref s);
            }
        }

        public RectangleF Rectangle
        {
            get
            {
                return _Rectangle;
            }
            set
            {
                _Rectangle = value;
                RecalculateMatrix();
            }
        }

        public Texture Texture
        {
            get
            {
                return _Texture;
            }
            set
            {
                _Texture = value;
                // A null texture is stored but not sent, so the native sprite keeps the texture it
                // had.
                if (this.Texture != null)
                    SetSpriteTexture(spriteId, Texture.Id);
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The lock makes concurrent Dispose calls release the native sprite only once. The resize
        /// handler goes with it, so the window no longer holds the sprite.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (isDisposed)
                    return;

                GameEngineWindow.Instance.ClientSizeChanged -= GameWindow_ClientSizeChanged;
                Sprite.ReleaseSprite(spriteId);

                isDisposed = true;
            }
        }

        #endregion
    }
}
