using System;
using System.Reflection;
using System.Windows.Forms;
using Game.Engine;
using Game.GameLogic;
using Game.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as Program.Main joins it: the window, then frames of input, window messages
    /// and GameLogic.Update, here with the frame times given instead of the clock's.
    /// </summary>
    sealed class GameRun : IDisposable
    {
        public GameEngineWindow Window { get; private set; }
        public double Now { get; private set; }

        public GameRun()
        {
            Keyboard.State = new Keyboard.KeyboardState();
            Mouse.State = new Mouse.MouseButtonState();
            Time.Reset();
            Window = new GameEngineWindow();
            Window.Show();
            Now = Time.GetCurrentTime();
            Frame(0);
        }

        public GameLogicState State { get { return GameLogic.GameLogic.State; } }

        public void Frame(double elapsed = 1 / 30.0)
        {
            InputHandling.Update();
            Application.DoEvents();
            Now += elapsed;
            GameLogic.GameLogic.Update(Now, elapsed);
        }

        public void Run(double seconds, double elapsed = 1 / 30.0)
        {
            for (double t = 0; t < seconds; t += elapsed)
                Frame(elapsed);
        }

        /// <summary>
        /// Runs frames until the first wave has spawned.
        /// </summary>
        public void StartWave()
        {
            while (State.Enemys.Count == 0)
                Frame();
        }

        void Call(string name, EventArgs e)
        {
            typeof(GameEngineWindow).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(Window, new object[] { e });
        }

        public void KeyDown(Keys key) { Call("OnKeyDown", new KeyEventArgs(key)); }
        public void KeyUp(Keys key) { Call("OnKeyUp", new KeyEventArgs(key)); }
        public void Press(Keys key) { KeyDown(key); KeyUp(key); }
        public void MouseMove(int x, int y) { Call("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void MouseDown(MouseButtons b) { Call("OnMouseDown", new MouseEventArgs(b, 1, 0, 0, 0)); }
        public void MouseUp(MouseButtons b) { Call("OnMouseUp", new MouseEventArgs(b, 1, 0, 0, 0)); }
        public void Wheel(int delta) { Call("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }

        public void Dispose()
        {
            if (State != null)
                State.Dispose();
            GameLogic.GameLogic.State = null;
            if (Window.Created)
                Window.Close();
            Window.Dispose();
            Application.DoEvents();
        }
    }
}
