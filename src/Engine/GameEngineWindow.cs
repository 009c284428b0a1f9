/*
 * Hosts a native renderer from Rendering.dll inside a Windows Forms window. The constructor starts
 * the native engine, and the device is built only when WM_CREATE arrives. Once that happens,
 * chosen window messages go to the native message handler, and every message still reaches the
 * base WndProc afterwards. Function keys flip static render switches, push some of them to the
 * native library, and report the change through the game UI log. Key presses, key releases and
 * mouse move, wheel and button events are also passed on to the static Keyboard and Mouse classes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Game.Input;
using Game.Math;
using Game.GameLogic;
using Game.Interface;

namespace Game.Engine
{
    /// <summary>
    /// The constructor stores each new window in the static Instance, so the last window built is
    /// the one reachable there.
    /// </summary>
    public class GameEngineWindow : Form
    {
        IContainer components;


        // External calls
        [DllImport("Rendering.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr DXUTStaticWndProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("Rendering.dll")]
        private static extern IntPtr DXUTCreateWindow(IntPtr hWnd, string strWindowTitle, IntPtr hInstance, IntPtr hIcon, IntPtr hMenu, int x, int y);
        [DllImport("Rendering.dll")]
        private static extern IntPtr DXUTCreateDevice(bool bWindowed, int nSuggestedWidth, int nSuggestedHeight);
        [DllImport("Rendering.dll")]
        private static extern void DXUTCleanup3DEnvironment(bool releaseSettings);
        [DllImport("Rendering.dll")]
        private static extern bool InitializeEngine();
        [DllImport("Rendering.dll")]
        private static extern void ShutdownEngine();
        [DllImport("Rendering.dll")]
        private static extern void InitializeResources();
        [DllImport("Rendering.dll")]
        private static extern void SetRenderModeWireframe(bool on);
        [DllImport("Rendering.dll")]
        private static extern void SetRenderModeSamplerLow(bool on);
        [DllImport("Rendering.dll")]
        private static extern void SetRenderModeClipFrustum(bool on);
        [DllImport("Rendering.dll")]
        private static extern void SetRenderModeMipMappingQuality(int quality);
        [DllImport("Rendering.dll")]
        private static extern IntPtr DXUTToggleFullScreen();


        /// <summary>
        /// These switches are static so other code can read them without a window reference.
        /// Wireframe, sampler, frustum clipping and mip quality are sent to the native library,
        /// debug info goes to UiText, and help, opacity and edge glow are only stored here.
        /// </summary>
        public static bool RenderModeWireframe = false;
        public static bool RenderModeSamplerLow = false;
        public static bool RenderModeDebugInfo = false;
        public static bool RenderHelp;
        public static bool RenderModeClipFrustum;
        public static bool RenderOpacity;
        public static bool RenderEdgeGlow;
        /// <summary>
        /// As an enum field with no initializer it starts at zero, which is Off.
        /// </summary>
        public static MipMappingQuality RenderModeMipMappingQuality;

        /// <summary>
        /// Stays false until WM_CREATE, and it gates which messages the native handler receives.
        /// </summary>
        bool IsEngineInitialized = false;
        public static GameEngineWindow Instance { get; set; }


        /// <summary>
        /// The native engine is shut down after the managed components and base form are disposed,
        /// which pairs with InitializeEngine in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            ShutdownEngine();
        }


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GameEngineWindow));
            this.SuspendLayout();
            // 
            // GameEngineWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GameEngineWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Blobby Invasion";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The engine starts before the form's handle exists, because device creation waits for
        /// WM_CREATE.
        /// </summary>
        public GameEngineWindow()
        {
            Instance = this;
            InitializeEngine();
            InitializeComponent();
        }


        /// <summary>
        /// Runs once right after the device is created, so flag values set earlier take effect on
        /// the new device.
        /// </summary>
        private void UpdateRenderModes()
        {
            UiText.SetEngineRenderDebugInfo(RenderModeDebugInfo);
            SetRenderModeWireframe(RenderModeWireframe);
            SetRenderModeSamplerLow(RenderModeSamplerLow);
        }



        /// <summary>
        /// The message is shown only when the game state, its UI and its log all exist, so toggles
        /// made before the game state is built are not reported.
        /// </summary>
        void Log(string msg)
        {
            if (GameLogic.GameLogic.State != null && GameLogic.GameLogic.State.Ui != null &&
                GameLogic.GameLogic.State.Ui.Log != null)
                    GameLogic.GameLogic.State.Ui.Log.Show(msg, 4d);
        }

        /// <summary>
        /// The toggles run first, and the key is still passed to Keyboard afterwards, so game input
        /// also sees function keys and Escape.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1:
                    RenderHelp = !RenderHelp;
                    Log(string.Format("Show Help = {0}", RenderHelp ? "on" : "off"));
                    break;

                case Keys.F2:
                    RenderModeDebugInfo = !RenderModeDebugInfo;
                    UiText.SetEngineRenderDebugInfo(RenderModeDebugInfo);
                    Log(string.Format("Show debug info = {0}", RenderModeDebugInfo ? "on" : "off"));
                    break;
                
                case Keys.F3:
                    RenderModeWireframe = !RenderModeWireframe;
                    SetRenderModeWireframe(RenderModeWireframe);
                    Log(string.Format("Changed rendermode:  [Wireframe]={0}", RenderModeWireframe ? "on" : "off"));
                    break;

                case Keys.F4:
                    RenderModeSamplerLow = !RenderModeSamplerLow;
                    SetRenderModeSamplerLow(RenderModeSamplerLow);
                    Log(string.Format("Changed rendermode:  [Texturesampling]={0}",
                        RenderModeSamplerLow ? "Point" : "Linear"));
                    break;

                case Keys.F5:
                    RenderModeMipMappingQuality++;
                    // Cycles Off, NearestNeighbour, Linear and back to Off: from Linear the
                    // increment gives Max, and Max % Max is 0, so Max is never sent.
                    RenderModeMipMappingQuality = (MipMappingQuality)((int)RenderModeMipMappingQuality % (int)MipMappingQuality.Max);
                    SetRenderModeMipMappingQuality((int)RenderModeMipMappingQuality);
                    Log(string.Format("Changed rendermode:  [Mip Mapping-quality]={0}", 
                        RenderModeMipMappingQuality.ToString().Replace('_', ' ')));
                    break;

                case Keys.F6:
                    Log("In Direct3D 10(.1), there are now Vertex Array Objects!");
                    break;

                case Keys.F8:
                    RenderModeClipFrustum = !RenderModeClipFrustum;
                    SetRenderModeClipFrustum(RenderModeClipFrustum);
                    Log(string.Format("Changed rendermode:  [Frustum-culling]={0}", RenderModeClipFrustum ? "on" : "off"));
                    break;

                case Keys.F9:
                    RenderOpacity = !RenderOpacity;
                    Log(string.Format("Changed rendermode:  [Render opacity]={0}", RenderOpacity ? "on" : "off"));
                    break;

                // Only Alt+Enter toggles fullscreen, and a plain Enter just reaches Keyboard.
                case Keys.Return:
                    if (e.Alt)
                    {
                        DXUTToggleFullScreen();
                        Log("Toggle Fullscreen");
                    }
                    break;

                // Alt+1 toggles edge glow, and a plain 1 is only passed to Keyboard.
                case Keys.D1:
                    if (e.Alt)
                    {
                        RenderEdgeGlow = !RenderEdgeGlow;
                        Log(string.Format("Changed rendermode:  [Render edgeglow]={0}", RenderEdgeGlow ? "on" : "off"));
                    }
                    break;

                // Close raises OnClosing, which cleans up the native 3D environment, and the
                // Escape key state is still passed to Keyboard after this.
                case Keys.Escape:
                    Close();
                    break;
            }
            Keyboard.OnKeyStateChanged(e.KeyCode, true);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Keyboard.OnKeyStateChanged(e.KeyCode, false);
            base.OnKeyUp(e);
        }


        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel delta is scaled by 0.01, so one standard notch of 120 becomes 1.2.
            Mouse.OnMouseWheel(0.01f * e.Delta);
            base.OnMouseWheel(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The point is taken in the form's client coordinates, as MouseEventArgs reports it.
            Mouse.OnMouseMove(new Vector2(e.Location.X, e.Location.Y));
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Left, middle and right are each tested as a separate flag of Button, so any
            // combination can be reported in a single call.
            Mouse.OnMouseDown((e.Button & MouseButtons.Left) == MouseButtons.Left,
                (e.Button & MouseButtons.Middle) == MouseButtons.Middle,
                (e.Button & MouseButtons.Right) == MouseButtons.Right);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Mouse.OnMouseUp((e.Button & MouseButtons.Left) == MouseButtons.Left,
                (e.Button & MouseButtons.Middle) == MouseButtons.Middle,
                (e.Button & MouseButtons.Right) == MouseButtons.Right);
            base.OnMouseUp(e);
        }


        /// <summary>
        /// The native cleanup runs before base.OnClosing raises the Closing event.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            DXUTCleanup3DEnvironment(true);
            base.OnClosing(e);
        }


        /// <summary>
        /// Known messages go to the native handler first, and base.WndProc runs for every message
        /// afterwards, so Forms still raises its key and mouse events.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // All messages go through here
            try
            {
                switch ((COM.WindowMessages)m.Msg)
                {
                    case COM.WindowMessages.WM_CREATE:
                        // The flag is set before the native calls, so messages sent while the
                        // window and device are being created are already passed on.
                        IsEngineInitialized = true;
                        DXUTCreateWindow(Handle, "Test", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 1, 1);
                        // The device is created windowed at a suggested 1024x768 and then
                        // maximized. That resize arrives as WM_SIZE, which the native handler now
                        // receives.
                        DXUTCreateDevice(true, 1024, 768);

                        UpdateRenderModes();

                        WindowState = FormWindowState.Maximized;

                        // Resources are loaded last, after the device exists and the render modes
                        // have been applied.
                        InitializeResources();
                        break;

                    case COM.WindowMessages.WM_SIZE:
                    case COM.WindowMessages.WM_PAINT:
                    case COM.WindowMessages.WM_ACTIVATEAPP:
                    case COM.WindowMessages.WM_GETMINMAXINFO:
                    case COM.WindowMessages.WM_NCHITTEST:
                    case COM.WindowMessages.WM_KEYFIRST:
                    case COM.WindowMessages.WM_SYSKEYDOWN:
                    case COM.WindowMessages.WM_SYSCOMMAND:
                    case COM.WindowMessages.WM_MENUCHAR:
                    case COM.WindowMessages.WM_ENTERMENULOOP:
                    case COM.WindowMessages.WM_EXITMENULOOP:
                    case COM.WindowMessages.WM_POWERBROADCAST:
                    case COM.WindowMessages.WM_ENTERSIZEMOVE:
                    case COM.WindowMessages.WM_EXITSIZEMOVE:
                        if (!IsEngineInitialized)
                            break;
                        DXUTStaticWndProc(m.HWnd, (uint)m.Msg, m.WParam, m.LParam);
                        break;
                    // Only for this message is the native return value copied into m.Result, while
                    // the other forwarded messages ignore it.
                    case COM.WindowMessages.WM_SETCURSOR:
                        if (!IsEngineInitialized)
                            break;
                        m.Result = DXUTStaticWndProc(m.HWnd, (uint)m.Msg, m.WParam, m.LParam);
                        break;

                }
            }
            catch
            {
                // Don't crash on ANY exception
                System.Diagnostics.Trace.WriteLine(string.Format("{0}\t{1}\t{2}", (COM.WindowMessages)m.Msg, m.WParam, m.LParam));
            }
            // This runs even when a native call throws, because the catch only traces the message
            // id and its parameters.
            base.WndProc(ref m);
        }


        /// <summary>
        /// Values 0 to 2 are sent to the native library as ints. Max only counts the modes and
        /// serves as the modulus in the F5 cycle.
        /// </summary>
        public enum MipMappingQuality
        {
            Off = 0,
            NearestNeighbour,
            Linear,
            Max
        }
    }
}
