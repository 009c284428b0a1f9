/*
 * Covers scoring: points per kill, the kill multiplier rising on quick kills and falling over
 * time, the splash on every hundredth kill and how long dead enemies stay. Enemies are killed
 * directly through Die with the player's weapon, and time is advanced with Frame and Run.
 */
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class ScoreTests
    {
        // Kills score 10 x the multipliers, quick pairs raise the multiplier, a pause lowers it.
        [Fact]
        public void KillsScoreByTheMultiplierWhichRisesOnQuickKillsAndFallsOnPauses()
        {
            using (var game = new GameRun())
            {
                var pistol = game.Player.WeaponPrimary;
                game.Frame(1);
                game.Frame(0.3);
                game.AddEnemy(Vector3.UnitX * 5).Die(game.Now, pistol);
                // A first kill at multiplier 1 scores the base 10 points.
                Assert.Equal(10, game.Player.Points);
                game.Frame(0.1);
                Assert.Equal(1, game.Player.PointMultiplicator);
                // A single kill just after the multiplier's drop is no pair.
                game.Frame(1);
                game.AddEnemy(Vector3.UnitX * 5).Die(game.Now, pistol);
                game.Frame(0.1);
                Assert.Equal(1, game.Player.PointMultiplicator);

                // Kills 0.1 s apart bring the multiplier up to 5.
                for (int pair = 0; pair < 5; pair++)
                {
                    game.AddEnemy(Vector3.UnitX * 5).Die(game.Now, pistol);
                    game.Frame(0.1);
                }
                Assert.Equal(5, game.Player.PointMultiplicator);
                game.Player.PointMultiplicatorPowerUp = 2;
                long points = game.Player.Points;
                game.AddEnemy(Vector3.UnitX * 5).Die(game.Now, pistol);
                // 70 = 10 × (5 + 2), so the kill multiplier and the power-up multiplier are added
                // rather than multiplied.
                Assert.Equal(points + 70, game.Player.Points);

                // 0.8 s without a kill takes the multiplier down one step, and 3 s more brings it
                // back to 1.
                game.Run(0.8);
                Assert.Equal(4, game.Player.PointMultiplicator);
                game.Run(3);
                Assert.Equal(1, game.Player.PointMultiplicator);
            }
        }

        [Fact]
        public void EveryHundredthKillSaysAwesome()
        {
            using (var game = new GameRun())
            {
                // The next kill makes 200, a multiple of 100.
                game.Player.KillCount = 199;
                game.AddEnemy(Vector3.UnitX * 5).Die(game.Now, game.Player.WeaponPrimary);
                Assert.Equal("Awesome!!", game.SplashText);
            }
        }

        [Fact]
        public void DeadEnemiesShowTheirDyingFor1Point6SecondsThenGo()
        {
            using (var game = new GameRun())
            {
                var enemy = game.AddEnemy(Vector3.UnitX * 5);
                enemy.Die(game.Now, game.Player.WeaponPrimary);
                // The dead shader is applied at the moment of death.
                Assert.Same(GameLogic.Objects.Enemy.StaticShaderDead, enemy.Model.Shader);
                // The enemy is still listed at 1.5 s and disposed by 1.7 s, which brackets the
                // 1.6-second dying time.
                game.Run(1.5);
                Assert.Contains(enemy, game.State.DeadEnemys.Values);
                game.Run(0.2);
                Assert.True(enemy.IsDisposed);
                Assert.Empty(game.State.DeadEnemys);
            }
        }
    }
}
