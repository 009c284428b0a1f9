/*
 * Covers the wave cycle through the GameRun harness: the countdown with weapons locked, spawning
 * the wave in rings around the player, the finished splash once the field is cleared, the energy
 * refill and bonus before the next wave, and the countdown dropping attached power-ups. StartWave
 * and ClearEnemies on the harness move the game between these phases.
 */
using System.Linq;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class WaveTests
    {
        // Countdown, locked weapons, the wave in rings, the cleared wave and the bonus.
        [Fact]
        public void WavesCountDownSpawnRingsAndPayTheBonus()
        {
            using (var game = new GameRun())
            {
                double start = game.Now;
                // At 4.5 s there are still no enemies and the splash reads "2 seconds", and the
                // wave starts at about 6 s.
                game.Run(4.5);
                Assert.Empty(game.State.Enemys);
                Assert.Equal("Round 1 starts in 2 seconds..", game.SplashText);
                Assert.False(game.Player.CurrentWeapon.CanShoot);

                game.StartWave();
                Assert.InRange(game.Now - start, 6.0, 6.1);
                // 105 = 50 + 55, the rings of radius 10 and 11, using the same per-ring counts as
                // the later test.
                Assert.Equal(105, game.State.Enemys.Count);
                Assert.Equal("Kill 'em!", game.SplashText);
                Assert.True(game.Player.WeaponPrimary.CanShoot && game.Player.WeaponSecondary.CanShoot);
                // Rings at distances 10 to 30 and 10 to 32 around the player.
                Assert.All(game.State.Enemys.Values, e => Assert.InRange((e.Position - game.Player.Position).Length(), 9.9f, 32.1f));
                game.Frame();
                Assert.Contains("Wave 1 started", game.LogText);

                game.ClearEnemies();
                game.Player.Energy = 0.2f;
                // One second after the field is cleared, the finished splash is shown.
                game.Run(1);
                Assert.Equal("Round 1 finished!", game.SplashText);
                // By 2.5 s after clearing, the next countdown is running and energy has been
                // refilled from 0.2 to 1.
                game.Run(1.5);
                Assert.Equal("Round 2 starts in 2 seconds..", game.SplashText);
                Assert.Equal(1f, game.Player.Energy);
                game.StartWave();
                Assert.Equal(2, game.State.Wave);
                // 2200 is the expected total once wave 1 has been cleared and wave 2 has begun,
                // bonus included.
                Assert.Equal(2200, game.Player.Points);
            }
        }

        [Fact]
        public void LaterWavesCountDownFourSecondsAndAddARingEverySevenWaves()
        {
            using (var game = new GameRun())
            {
                game.StartWave();
                // Setting the wave to 6 makes the next wave number 7, the first one with a third
                // ring.
                game.State.Wave = 6;
                game.ClearEnemies();
                double cleared = game.Now;
                game.StartWave();
                // Later countdowns last about 4 s, against about 6 s for the first wave.
                Assert.InRange(game.Now - cleared, 4.0, 4.1);
                Assert.Equal(7, game.State.Wave);
                // Rings of radius 10, 11 and 12: 50 + 55 + 60.
                Assert.Equal(165, game.State.Enemys.Count);
                // The first 7 of them drop a power-up.
                Assert.Equal(7, game.State.Enemys.Values.Count(e => e.SpawnPowerUp));
            }
        }

        [Fact]
        public void TheCountdownDropsAttachedPowerUps()
        {
            using (var game = new GameRun())
            {
                game.StartWave();
                // The attachment is built and attached directly, without a pickup.
                game.Player.AttachPowerUp(new GameLogic.Objects.PowerUps.Speed.Attachment(game.Player, new GameLogic.Objects.PowerUps.Speed()));
                game.ClearEnemies();
                // 2.5 s after clearing, the countdown is under way and has already dropped the
                // attachment.
                game.Run(2.5);
                Assert.Empty(game.Player.AttachedPowerUps);
                Assert.Equal(3f, game.Player.MovementSpeed);
            }
        }
    }
}
