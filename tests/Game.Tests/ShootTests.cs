/*
 * Covers shooting: bullets aimed from the mouse position, the rifle's fire rate and energy cost
 * through TryShoot, energy regeneration that speeds up while no shots are fired, overkill returned
 * by DoDamage and bullets that pass through several enemies. Weapons are fired either through
 * mouse input on the GameRun harness or by calling TryShoot directly with a time.
 */
using System.Linq;
using System.Windows.Forms;
using Game.GameLogic.Objects;
using Game.GameLogic.Objects.Weapons;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class ShootTests
    {
        // The left button fires toward the point under the mouse; bullets kill and end.
        [Fact]
        public void TheLeftButtonShootsTowardTheMouseUntilTheEnemyDies()
        {
            using (var game = new GameRun())
            {
                game.StartWave();
                game.ClearEnemies();
                var enemy = game.AddEnemy(new Vector3(0, 0, 3), frozen: true);
                // The point under (512, 200) is expected to lie straight along +Z from the player,
                // so the bullet heads along (0, ·, 1).
                game.MouseMove(512, 200);
                game.MouseDown(MouseButtons.Left);
                // A 5 ms frame with the button held fires exactly one bullet.
                game.Frame(0.005);
                var bullet = game.Player.Bullets.Values.Single();
                Assert.Equal(0f, bullet.Direction.X, 1);
                Assert.Equal(1f, bullet.Direction.Z, 2);
                // One pistol shot costs 0.01 energy, starting from 1.
                Assert.Equal(0.99f, game.Player.Energy, 4);

                game.Run(1.5, 0.005);
                game.MouseUp(MouseButtons.Left);
                Assert.True(enemy.IsDead);
                Assert.Equal(10, game.Player.Points);
                float energy = game.Player.Energy;
                Assert.InRange(energy, 0.97f, 0.99f);
                game.Run(1, 0.005);
                Assert.Empty(game.Player.Bullets);
                // After the button is released, 1 s restores 0.03, the same first-second rate as
                // in the regeneration test.
                Assert.Equal(energy + 0.03f, game.Player.Energy, 3);
            }
        }

        [Fact]
        public void AWeaponFiresAtItsRateForItsEnergy()
        {
            using (var game = new GameRun())
            {
                var rifle = game.Player.WeaponSecondary;
                // CanShoot is forced on because weapons stay locked during the wave countdown, as
                // WaveTests shows.
                rifle.CanShoot = true;
                double t = game.Now;
                // TryShoot returns the energy left after the shot: 1 - 0.004 = 0.996 for one rifle
                // shot.
                Assert.Equal(0.996f, rifle.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, t), 5);
                // 0.05 s after a shot the energy comes back unchanged, so the rifle's interval is
                // longer than 0.05 s and at most 0.1 s.
                Assert.Equal(1f, rifle.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, t + 0.05));
                Assert.Equal(0.996f, rifle.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, t + 0.1), 5);
                // With 0.003 left, which is below the 0.004 cost, no shot is fired and the energy
                // is returned as it was.
                Assert.Equal(0.003f, rifle.TryShoot(0.003f, Vector3.Zero, Vector3.UnitZ, t + 0.2));
                game.Player.EnergyUsageMultiplicator = 2;
                // A usage multiplier of 2 doubles the cost: 1 - 2 × 0.004 = 0.992.
                Assert.Equal(0.992f, rifle.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, t + 0.2), 5);
                rifle.CanShoot = false;
                Assert.Equal(1f, rifle.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, t + 1));
                // Three shots were fired, at t, t + 0.1 and the second call at t + 0.2.
                Assert.Equal(3, game.Player.Bullets.Count);
            }
        }

        [Fact]
        public void EnergyRegeneratesFasterTheLongerNoShotWasFired()
        {
            using (var game = new GameRun())
            {
                // An enemy in play keeps the wave countdown, which refills energy, from running.
                game.AddEnemy(new Vector3(50, 0, 50), frozen: true);
                // Counting from a shot at the current time, energy regained is 0.03 over seconds
                // 0–1, 0.045 over seconds 3–4 and 0.06 over seconds 6–7.
                game.Player.LastShotTime = game.Now;
                game.Player.Energy = 0;
                game.Run(1);
                Assert.Equal(0.03f, game.Player.Energy, 3);
                game.Run(2);
                game.Player.Energy = 0;
                game.Run(1);
                Assert.Equal(0.045f, game.Player.Energy, 3);
                game.Run(2);
                game.Player.Energy = 0;
                game.Run(1);
                Assert.Equal(0.06f, game.Player.Energy, 3);
            }
        }

        [Fact]
        public void DamageBeyondHealthIsOverkillAndOnlyBelowZeroKills()
        {
            using (var game = new GameRun())
            {
                var a = game.AddEnemy(Vector3.UnitX * 5, frozen: true);
                // A negative return means the hit did not use up the enemy's health; a positive
                // return is the overkill left over.
                Assert.Equal(-0.7f, a.DoDamage(game.Now, 0.5f, game.Player.CurrentWeapon), 4);
                Assert.False(a.IsDead);
                Assert.Equal(-0.1f, a.DoDamage(game.Now, 0.5f, game.Player.CurrentWeapon), 4);
                Assert.Equal(0f, a.Health);
                // Health reaching exactly 0 does not kill; only the positive overkill on b does.
                Assert.False(a.IsDead);
                var b = game.AddEnemy(Vector3.UnitX * 6, frozen: true);
                Assert.Equal(0.8f, b.DoDamage(game.Now, 2f, game.Player.CurrentWeapon), 4);
                Assert.True(b.IsDead);
                Assert.Contains(b, game.State.DeadEnemys.Values);
            }
        }

        [Fact]
        public void ABulletHitsTheNearestEnemiesUntilItsEnergyIsSpent()
        {
            using (var game = new GameRun())
            {
                // The cannon fires forward along the row of three, while the pistol fires backward
                // at the two enemies behind.
                var cannon = new Cannon(game.Player, game.State);
                var pistol = game.Player.WeaponPrimary;
                var row = new[] { 2, 3, 4 }.Select(z => game.AddEnemy(new Vector3(0, 0, z), frozen: true)).ToArray();
                var other = new[] { -2, -3 }.Select(z => game.AddEnemy(new Vector3(0, 0, z), frozen: true)).ToArray();
                // This enemy is set to 0.5 health so the pistol kills it with damage to spare.
                other[0].Health = 0.5f;
                cannon.TryShoot(1f, Vector3.Zero, Vector3.UnitZ, game.Now);
                pistol.CanShoot = true;
                pistol.TryShoot(1f, Vector3.Zero, -Vector3.UnitZ, game.Now);
                // 5 ms frames over 0.5 s give the bullets time to reach every enemy in their path.
                game.Run(0.5, 0.005);
                Assert.All(row, e => Assert.True(e.IsDead));
                // The pistol's 0.8 to 1.2 kills the first, and what is left over wounds the second.
                Assert.True(other[0].IsDead);
                Assert.False(other[1].IsDead);
                Assert.InRange(other[1].Health, 0.3f, 0.99f);
            }
        }
    }
}
