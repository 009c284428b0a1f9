/*
 * Runs the real entry point Program.Main on the test thread. A WinForms timer polls until
 * GameLogic.State exists, records the first splash text and HUD texts, and then sends Escape to
 * the window through its protected OnKeyDown. After Main returns, the test checks the recorded
 * values and clears the static state. UiTestText is also used by other tests to read a UI text by
 * its id.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Game.Engine;
using Game.GameLogic.Objects.Weapons;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        // Main opens the window, runs frames, builds the first game and ends on Esc.
        [Fact]
        public void MainBuildsTheFirstGameAndEndsOnEscape()
        {
            GameLogic.GameLogicState state = null;
            string splash = null, points = null, multiplicator = null;
            // A WinForms Timer ticks on the message loop that Main runs, so the handler runs while
            // Main is still inside its loop.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                state = GameLogic.GameLogic.State;
                // Ticks every 300 ms until the first game state exists.
                if (state == null)
                    return;
                timer.Stop();
                splash = state.Ui.Splash.UiText.Text;
                points = UiTestText(state.Ui, "Points");
                multiplicator = UiTestText(state.Ui, "Multiplicator");
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(GameEngineWindow.Instance, new object[] { new KeyEventArgs(Keys.Escape) });
            };
            timer.Start();

            // Main is non-public, static and takes no parameters; the assertions after this call
            // run only once it has returned.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Assert.False(GameEngineWindow.Instance.Created);
            Assert.IsType<Pistol>(state.Player.WeaponPrimary);
            Assert.IsType<Rifle>(state.Player.WeaponSecondary);
            Assert.Equal("Let's see your skill", splash);
            Assert.Equal("0 Points", points);
            Assert.Equal("x1", multiplicator);
            Assert.NotNull(state.Ground);
            // Disposing the state and clearing the static reference keep later tests from seeing
            // this game.
            state.Dispose();
            GameLogic.GameLogic.State = null;
        }

        /// <summary>
        /// Walks the protected UiTexts dictionary and compares each key by its ToString form, so
        /// callers pass the key's name; returns null when no key matches.
        /// </summary>
        internal static string UiTestText(GameLogic.Ui ui, string id)
        {
            foreach (System.Collections.DictionaryEntry e in GameRun.Protected<System.Collections.IDictionary>(ui, "UiTexts"))
                if (e.Key.ToString() == id)
                    return ((Interface.UiText)e.Value).Text;
            return null;
        }
    }
}
