/*
 * The constructor resets static input state, camera settings and the Time clock before building
 * the window, because every GameRun shares them; the assembly attribute keeps tests from running
 * at once for the same reason. Now starts at the real clock and then moves only by each frame's
 * elapsed value. Input reaches the window's protected handlers through reflection, and Dispose
 * clears GameLogic.State and closes the window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Game.Engine;
using Game.GameLogic;
using Game.GameLogic.Objects;
using Game.Input;
using Game.Math;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as Program.Main joins it: the window, then frames of input, window messages
    /// and GameLogic.Update, here with the frame times given instead of the clock's. Input goes
    /// through the window's own handlers, as the window feeds it.
    /// </summary>
    sealed class GameRun : IDisposable
    {
        public GameEngineWindow Window { get; private set; }
        public double Now { get; private set; }

        public GameRun()
        {
            Keyboard.State = new Keyboard.KeyboardState();
            Mouse.State = new Mouse.MouseButtonState();
            PlayerViewingCamera.Rotation = new Vector2(0.5f, 0f);
            PlayerViewingCamera.Offset = 20f;
            Time.Reset();
            Window = new GameEngineWindow();
            Window.Show();
            Now = Time.GetCurrentTime();
            // A zero-length first frame lets the game update once before any time passes.
            Frame(0);
        }

        public GameLogicState State { get { return GameLogic.GameLogic.State; } }
        public Player Player { get { return State.Player; } }

        public void Frame(double elapsed = 1 / 30.0)
        {
            // Queued input is read first, then pending window messages run, and only then is game
            // time advanced and the logic updated.
            InputHandling.Update();
            Application.DoEvents();
            Now += elapsed;
            GameLogic.GameLogic.Update(Now, elapsed);
        }

        public void Run(double seconds, double elapsed = 1 / 30.0)
        {
            // The frame count is rounded: Run(1) gives 30 frames, Run(0.1) 3 and Run(1.5) 45.
            for (int i = (int)System.Math.Round(seconds / elapsed); i > 0; i--)
                Frame(elapsed);
        }

        /// <summary>
        /// Runs frames until the next wave has spawned.
        /// </summary>
        public void StartWave()
        {
            int wave = State.Wave;
            while (State.Wave == wave)
                Frame();
        }

        public void ClearEnemies()
        {
            // The values are copied first, so the loop does not enumerate Enemys while enemies are
            // being disposed.
            foreach (var e in State.Enemys.Values.ToArray())
                e.Dispose();
        }

        /// <summary>
        /// Puts an enemy into play the way a wave does.
        /// </summary>
        public Enemy AddEnemy(Vector3 position, bool frozen = false)
        {
            var enemy = new Enemy(State);
            enemy.Model.Position = position;
            enemy.Freeze = frozen ? 1u : 0u;
            // The enemy is registered under its Id before IsSpawned is set.
            State.Enemys.Add(enemy.Id, enemy);
            enemy.IsSpawned = true;
            return enemy;
        }

        public string LogText { get { return State.Ui.Log.UiText.Text; } }
        public string SplashText { get { return State.Ui.Splash.UiText.Text; } }

        void Call(string name, EventArgs e)
        {
            // The method is found by name and by the argument's exact type, so each handler
            // resolves to the overload taking that event type.
            typeof(GameEngineWindow).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(Window, new object[] { e });
        }

        public void KeyDown(Keys key) { Call("OnKeyDown", new KeyEventArgs(key)); }
        public void KeyUp(Keys key) { Call("OnKeyUp", new KeyEventArgs(key)); }
        /// <summary>
        /// Masking with Keys.KeyCode strips modifier bits, so Press(Keys.A | Keys.Shift) releases
        /// plain A.
        /// </summary>
        public void Press(Keys key) { KeyDown(key); KeyUp(key & Keys.KeyCode); }
        public void MouseMove(int x, int y) { Call("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void MouseDown(MouseButtons b) { Call("OnMouseDown", new MouseEventArgs(b, 1, 0, 0, 0)); }
        public void MouseUp(MouseButtons b) { Call("OnMouseUp", new MouseEventArgs(b, 1, 0, 0, 0)); }
        public void Wheel(int delta) { Call("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }

        /// <summary>
        /// Reads a protected member of the game's classes.
        /// </summary>
        public static T Protected<T>(object owner, string name)
        {
            return (T)owner.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public void Dispose()
        {
            if (State != null)
                State.Dispose();
            GameLogic.GameLogic.State = null;
            // Close applies only to a window whose handle exists; DoEvents then lets the closing
            // messages run before the next test builds its window.
            if (Window.Created)
                Window.Close();
            Window.Dispose();
            Application.DoEvents();
        }
    }
}
