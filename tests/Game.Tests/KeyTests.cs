/*
 * Drives the engine's key handling through the GameRun harness and checks the log line each
 * function key writes, the static render flags on GameEngineWindow, the flags on the player's
 * model and the help text in the UI. The flags are static and are toggled rather than set, so the
 * test first puts every one of them into a known off state.
 */
using System.Windows.Forms;
using Game.Engine;
using Xunit;

namespace Game.Tests
{
    public class KeyTests
    {
        // Each function key writes its log line and sets its render flag.
        [Fact]
        public void FunctionKeysLogAndToggleTheirRenderModes()
        {
            using (var game = new GameRun())
            {
                // Each press flips its flag, so a flag left on by earlier code would be switched
                // off here and fail the test.
                GameEngineWindow.RenderHelp = GameEngineWindow.RenderModeDebugInfo = GameEngineWindow.RenderModeWireframe = false;
                GameEngineWindow.RenderModeSamplerLow = GameEngineWindow.RenderModeClipFrustum = false;
                GameEngineWindow.RenderOpacity = GameEngineWindow.RenderEdgeGlow = false;
                GameEngineWindow.RenderModeMipMappingQuality = GameEngineWindow.MipMappingQuality.Off;

                // Alt+Return and Alt+1 are sent as single combined key values, with the modifier
                // or-ed into the key code.
                foreach (var key in new[] { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F8, Keys.F9, Keys.Return | Keys.Alt, Keys.D1 | Keys.Alt })
                    game.Press(key);
                // All ten presses come before a single frame, so the checks below see their
                // combined effect.
                game.Frame();

                foreach (var line in new[] { "Show Help = on", "Show debug info = on", "[Wireframe]=on", "[Texturesampling]=Point",
                    "[Mip Mapping-quality]=NearestNeighbour", "Vertex Array Objects!", "[Frustum-culling]=on", "[Render opacity]=on",
                    "Toggle Fullscreen", "[Render edgeglow]=on" })
                    Assert.Contains(line, game.LogText);
                Assert.True(GameEngineWindow.RenderHelp && GameEngineWindow.RenderModeDebugInfo && GameEngineWindow.RenderModeWireframe);
                Assert.True(GameEngineWindow.RenderModeSamplerLow && GameEngineWindow.RenderModeClipFrustum);
                Assert.True(game.Player.Model.RenderOpacity && game.Player.Model.RenderEdgeGlow);
                Assert.StartsWith("For movement use WASD.\nShoot = MOUSECLICK (LEFT)", StartTests.UiTestText(game.State.Ui, "Help"));

                // F5 went from Off to NearestNeighbour above, and two more presses bring it back
                // to Off, so mip-mapping quality cycles through three settings.
                game.Press(Keys.F5);
                game.Press(Keys.F5);
                Assert.Equal(GameEngineWindow.MipMappingQuality.Off, GameEngineWindow.RenderModeMipMappingQuality);
                // A second F1 turns help off, and after a frame the help text reads as an empty
                // string rather than null.
                game.Press(Keys.F1);
                game.Frame();
                Assert.Equal("", StartTests.UiTestText(game.State.Ui, "Help"));
            }
        }
    }
}
