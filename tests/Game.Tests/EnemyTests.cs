/*
 * Each test opens a GameRun, places enemies with AddEnemy, some of them frozen, and advances fixed
 * 1/30 s frames. It then checks chasing, colour and speed at lower health, contact damage, game
 * over and restart, how many leaves the quadtree has as enemies gather and leave, and that of two
 * overlapping enemies only one halts.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Game.GameLogic.Objects;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests
    {
        // Enemies chase, redden and slow as they lose health, and touching them drains health.
        [Fact]
        public void EnemiesChaseTheirContactDrainsHealthAndResetsTheMultiplier()
        {
            using (var game = new GameRun())
            {
                var chaser = game.AddEnemy(new Vector3(0, 0, 8));
                // Run(1) is 30 frames; from Z = 8 the enemy is expected to close 0.7 to 1.6 units
                // along Z without drifting sideways.
                game.Run(1);
                Assert.InRange(chaser.Position.Z, 6.4f, 7.3f);
                Assert.Equal(0f, chaser.Position.X, 3);

                chaser.Health = 0.5f;
                // One frame is enough for half health to show: colour (127, 127, 50) and three
                // quarters of MaxSpeed.
                game.Frame();
                Assert.Equal(Color.FromArgb(127, 127, 50).ToArgb(), chaser.Model.Color.ToArgb());
                Assert.Equal(chaser.MaxSpeed * 0.75f, chaser.Speed, 4);

                game.AddEnemy(new Vector3(0.3f, 0, 0), frozen: true);
                game.Player.PointMultiplicator = 3;
                // A frozen enemy 0.3 units away stays in contact for 30 frames; the test expects
                // 0.14 health drained and the multiplier of 3 reset to 1.
                game.Run(1);
                Assert.Equal(0.86f, game.Player.Health, 2);
                Assert.Equal(1, game.Player.PointMultiplicator);
            }
        }

        [Fact]
        public void AtZeroHealthTheGameIsOverAndANewOnePlaysLikeTheFirst()
        {
            using (var game = new GameRun())
            {
                var old = game.State;
                var splash = old.Ui.Splash.UiText;
                game.AddEnemy(Vector3.Zero, frozen: true);
                game.Player.Health = 0.001f;
                // Near-zero health beside a frozen enemy ends the game within one frame, disposing
                // the old state and putting a new one in its place.
                game.Frame();
                Assert.Equal("You got caught!", splash.Text);
                Assert.True(old.IsDisposed);
                Assert.NotSame(old, game.State);
                game.Frame();
                Assert.Equal("Let's see your skill", game.SplashText);
                Assert.Equal(1f, game.Player.Health);

                // The camera turns as far as before, and a resize reaches no disposed HUD.
                game.MouseMove(0, 0);
                game.Frame();
                // Dragging 100 pixels with the right button held is expected to turn Y from the 0
                // that GameRun set to 1.
                game.MouseDown(MouseButtons.Right);
                game.MouseMove(100, 0);
                game.MouseUp(MouseButtons.Right);
                Assert.Equal(1f, PlayerViewingCamera.Rotation.Y, 4);
                game.Window.ClientSize = new Size(500, 400);

                game.StartWave();
                Assert.Equal(1, game.State.Wave);
                Assert.Equal(105, game.State.Enemys.Count);
            }
        }

        [Fact]
        public void TheQuadTreeSplitsOverTwentyEnemiesAndMergesBack()
        {
            using (var game = new GameRun())
            {
                var grid = (from x in Enumerable.Range(-2, 5) from z in Enumerable.Range(-2, 5)
                            select game.AddEnemy(new Vector3(x * 1.5f, 0, z * 1.5f + 0.5f), frozen: true)).ToArray();
                game.Run(0.1);
                Assert.Equal(4, game.State.Quadtree.Count);
                // The column on x = 0 lies on the border of two leaves and counts in both.
                grid.Where(e => e.Position.X == 0).ToArray().ForEach(e => e.Dispose());
                game.Run(0.5);
                Assert.Equal(4, game.State.Quadtree.Count);
                game.Run(1);
                Assert.Equal(1, game.State.Quadtree.Count);
            }
        }

        [Fact]
        public void ALeafThatSplitsKeepsItsParentSplit()
        {
            using (var game = new GameRun())
            {
                // Thirty frozen enemies in one quadrant; 7 fits four quadrants with one split
                // again (4 − 1 + 4).
                for (int x = 0; x < 6; x++)
                    for (int z = 0; z < 5; z++)
                        game.AddEnemy(new Vector3(2 + 1.2f * x, 0, 2 + 1.2f * z), frozen: true);
                game.Run(1.5);
                Assert.Equal(7, game.State.Quadtree.Count);
                game.Run(1.5);
                Assert.Equal(7, game.State.Quadtree.Count);
            }
        }

        [Fact]
        public void OfTwoTouchingEnemiesOnlyOneStops()
        {
            using (var game = new GameRun())
            {
                var a = game.AddEnemy(new Vector3(5, 0, 0));
                var b = game.AddEnemy(new Vector3(5, 0, 0.5f));
                // The XOR requires exactly one zero moving direction after one frame.
                game.Frame();
                Assert.True(a.CurrentMovingDirection.Equals(Vector3.Zero) ^ b.CurrentMovingDirection.Equals(Vector3.Zero));
            }
        }
    }
}
