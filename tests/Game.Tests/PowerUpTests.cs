/*
 * Follows power-ups from drop to expiry. Drop places a PowerUp relative to the player and
 * registers it in the state. PickUp drops one within reach, runs a frame and checks that it was
 * consumed and announced. HudIcons counts the icons on the power-up HUD through reflection. The
 * tests cover pickup reach, the ground timeout, one-time values, nukes, attached effects and their
 * removal, firebolt rings, weapon pickups and how often wave enemies drop power-ups.
 */
using System;
using System.Collections;
using System.Linq;
using Game.GameLogic.Objects;
using Game.GameLogic.Objects.PowerUps;
using Game.GameLogic.Objects.Weapons;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class PowerUpTests
    {
        /// <summary>
        /// Adds the power-up directly to State.PowerUps under its Id, so the next frame handles it;
        /// the offset is measured from the player's current position.
        /// </summary>
        static PowerUp Drop(GameRun game, IPowerUpKind kind, Vector3 offset)
        {
            var powerUp = new PowerUp(game.State) { Kind = kind, Position = game.Player.Position + offset };
            game.State.PowerUps.Add(powerUp.Id, powerUp);
            return powerUp;
        }

        static void PickUp(GameRun game, IPowerUpKind kind)
        {
            // The offset (0.5, 0.7, 0) is within pickup reach, while (0.8, 0.7, 0) in the first
            // test is not, so the reach lies between those two distances.
            var powerUp = Drop(game, kind, new Vector3(0.5f, 0.7f, 0));
            game.Frame();
            Assert.True(powerUp.IsDisposed);
            // The splash text must be set within that single frame.
            Assert.Equal("Powerup: '" + kind.Name + "'", game.SplashText);
        }

        static int HudIcons(GameRun game)
        {
            // Counts the entries of the HUD's non-public UiSprites collection, so the HUD is
            // checked separately from the player's attached list.
            return GameRun.Protected<ICollection>(game.State.Ui.PowerUpSprites, "UiSprites").Count;
        }

        // A pickup shows its name, an attached one sits on the HUD, blinks and ends.
        [Fact]
        public void APickedUpPowerUpShowsItsNameActsOnTheHudAndEnds()
        {
            using (var game = new GameRun())
            {
                // An enemy in play keeps the wave countdown, which drops attached power-ups, away.
                game.AddEnemy(new Vector3(50, 0, 50), frozen: true);
                // At 0.8 on X this one stays just out of reach.
                var far = Drop(game, new Speed(), new Vector3(0.8f, 0.7f, 0));
                game.Frame();
                Assert.False(far.IsDisposed);
                // Disposed so that it takes no further part in the test.
                far.Dispose();

                PickUp(game, new Speed());
                game.Frame();
                Assert.Contains("Picked up Powerup( Speed-Up )", game.LogText);
                var attachment = game.Player.AttachedPowerUps.Values.Single();
                // Speed raises MovementSpeed from 3 to 4.5, a factor of 1.5.
                Assert.Equal(4.5f, game.Player.MovementSpeed);
                Assert.Equal(1, HudIcons(game));

                // Runs to one second before DecayTime, where the icon's alpha is expected to drop
                // below 1.
                game.Run(attachment.DecayTime - game.Now - 1);
                // The icon's type is not referenced here, so its public Sprite property is read by
                // reflection.
                var icon = GameRun.Protected<IDictionary>(game.State.Ui.PowerUpSprites, "UiSprites").Values.Cast<object>().Single();
                var sprite = (Interface.Sprite)icon.GetType().GetProperty("Sprite").GetValue(icon);
                Assert.InRange(sprite.Color.A, 0f, 0.99f);
                // Running 1.1 s more passes DecayTime by 0.1 s, and by then the attachment, its
                // icon and the speed bonus must all be gone.
                game.Run(1.1);
                Assert.Empty(game.Player.AttachedPowerUps);
                Assert.Equal(0, HudIcons(game));
                Assert.Equal(3f, game.Player.MovementSpeed);

                // The icon's sprite is gone and no longer follows the window.
                var matrix = sprite.WorldMatrix;
                game.Window.ClientSize = new System.Drawing.Size(400, 300);
                Assert.Equal(matrix, sprite.WorldMatrix);
            }
        }

        [Fact]
        public void AGroundPowerUpVanishesAfterFifteenSeconds()
        {
            using (var game = new GameRun())
            {
                // As in the first test, a distant frozen enemy holds off the countdown, so the
                // power-up can only be removed by its own timeout.
                game.AddEnemy(new Vector3(50, 0, 50), frozen: true);
                var powerUp = Drop(game, new Health(), new Vector3(5, 0.7f, 5));
                // Still present at 14.8 s and gone at 15.2 s, which brackets a 15-second lifetime.
                game.Run(14.8);
                Assert.False(powerUp.IsDisposed);
                game.Run(0.4);
                Assert.True(powerUp.IsDisposed);
                Assert.Empty(game.State.PowerUps);
            }
        }

        [Fact]
        public void OneTimeKindsGiveTheirValue()
        {
            using (var game = new GameRun())
            {
                // Energy goes from 0.1 to about 0.9, so the Energy kind adds 0.8; the range allows
                // for float error.
                game.Player.Energy = 0.1f;
                PickUp(game, new Energy());
                Assert.InRange(game.Player.Energy, 0.9f, 0.91f);
                // Starting below 1 means a pickup that did nothing would fail the check.
                game.Player.Health = 0.8f;
                PickUp(game, new Health());
                Assert.Equal(1f, game.Player.Health);
                foreach (var xp in new[] { 500, 1000, 3000, 5000 })
                {
                    // Each amount is compared with the points from just before its own pickup, so
                    // earlier pickups do not affect the check.
                    long before = game.Player.Points;
                    PickUp(game, new Points { XP = xp });
                    Assert.Equal(before + xp, game.Player.Points);
                }
            }
        }

        [Fact]
        public void NukesKillTheEnemiesWithinTheirRangeForHalfPoints()
        {
            foreach (var nuke in new[] { Nuke.NukeType.MiniNuke, Nuke.NukeType.Nuke, Nuke.NukeType.BigNuke })
                using (var game = new GameRun())
                {
                    // The range is read from the kind itself, so the two enemies at range - 1 and
                    // range + 1 test the edge for every nuke size.
                    var kind = new Nuke { Type = nuke };
                    var inside = game.AddEnemy(new Vector3(kind.Range - 1, 0, 0), frozen: true);
                    var outside = game.AddEnemy(new Vector3(kind.Range + 1, 0, 0), frozen: true);
                    PickUp(game, kind);
                    Assert.True(inside.IsDead);
                    Assert.False(outside.IsDead);
                    // The single kill gives 5 points, half of the 10 that a normal kill scores in
                    // ScoreTests.
                    Assert.Equal(5, game.Player.Points);
                }
        }

        [Fact]
        public void AttachedKindsActUntilTheyAreDetached()
        {
            using (var game = new GameRun())
            {
                // This enemy is not frozen, so Freeze can be seen to stop it.
                var enemy = game.AddEnemy(new Vector3(0, 0, 8));
                float enemySpeed = enemy.MaxSpeed;
                float playerModelSpeed = game.Player.Model.Speed;

                foreach (var multiplier in new[] { 2, 3, 4, 5 })
                {
                    PickUp(game, new PointsMultiplier { Multiplier = multiplier });
                    // After each pickup, PointMultiplicatorPowerUp holds the value from the latest
                    // pickup.
                    Assert.Equal(multiplier, game.Player.PointMultiplicatorPowerUp);
                }
                PickUp(game, new Invincible());
                PickUp(game, new Inflames());
                PickUp(game, new Freeze());
                PickUp(game, new BulletTime());
                PickUp(game, new Slowdown());
                PickUp(game, new Vampirism());
                PickUp(game, new EnergyLeech());
                // Four multiplier pickups plus seven others make 11 icons, so each multiplier
                // pickup keeps its own icon.
                Assert.Equal(11, HudIcons(game));
                Assert.True(game.Player.IsInvincible && game.Player.IsInFlames);
                Assert.True(enemy.IsFrozen);
                Assert.True(game.State.IsBulletTime);
                // Together these pickups halve the player model's speed and divide the enemy's
                // MaxSpeed by 1.5.
                Assert.Equal(playerModelSpeed / 2, game.Player.Model.Speed);
                Assert.Equal(enemySpeed / 1.5f, enemy.MaxSpeed, 4);

                var attachments = game.Player.AttachedPowerUps.Values.ToArray();
                var z = enemy.Position.Z;
                game.Run(1);
                Assert.Equal(z, enemy.Position.Z);

                // Vampirism and the leech feed on a kill; in flames, a touch kills.
                game.Player.Health = 0.5f;
                game.Player.Energy = 0.5f;
                // At 0.3 units away this enemy touches the player, and with the player in flames
                // the touch kills it.
                var touching = game.AddEnemy(new Vector3(0.3f, 0, 0), frozen: true);
                game.Frame();
                Assert.True(touching.IsDead);
                Assert.Equal(0.5f, game.Player.Health);
                // Energy is reset before the weapon kill so that only that kill's gain is
                // measured.
                game.Player.Energy = 0.5f;
                enemy.Die(game.Now, game.Player.WeaponPrimary);
                // The kill adds 0.01 to both: 0.5 → 0.51 for health and for energy.
                Assert.Equal(0.51f, game.Player.Health, 3);
                Assert.Equal(0.51f, game.Player.Energy, 3);

                // 15.1 s outlasts every attachment; IsDisposed is read by reflection because the
                // attachment types are not known here.
                game.Run(15.1);
                Assert.Empty(game.Player.AttachedPowerUps);
                Assert.All(attachments, a => Assert.True((bool)a.GetType().GetProperty("IsDisposed").GetValue(a)));
                Assert.Equal(0, HudIcons(game));
                Assert.Equal(0, game.Player.PointMultiplicatorPowerUp);
                Assert.False(game.Player.IsInvincible || game.Player.IsInFlames || game.State.IsBulletTime);
                Assert.Equal(playerModelSpeed, game.Player.Model.Speed);
            }
        }

        [Fact]
        public void FreezingAndSlowDownLetGoOfTheEnemiesAgain()
        {
            using (var game = new GameRun())
            {
                var enemy = game.AddEnemy(new Vector3(0, 0, 20));
                float speed = enemy.MaxSpeed;
                PickUp(game, new Freeze());
                PickUp(game, new Slowdown());
                // This enemy is added after both pickups, and once they end it must not be left
                // slowed down.
                var late = game.AddEnemy(new Vector3(0, 0, -40));
                // 12.1 s outlasts both Freeze and Slowdown.
                game.Run(12.1);
                Assert.False(enemy.IsFrozen);
                Assert.Equal(speed, enemy.MaxSpeed, 4);
                Assert.False(late.IsSlowedDown);
            }
        }

        [Fact]
        public void FireboltFiresFifteenBoltsEvenlyAroundThePlayer()
        {
            using (var game = new GameRun())
            {
                PickUp(game, new Firebolt());
                game.Frame();
                // Turns each bolt's direction into an angle from 0 to 360 degrees in the XZ plane
                // and sorts the angles; 15 even bolts sit 360 / 15 = 24° apart, starting at 0.
                var angles = game.Player.Bullets.Values
                    .Select(b => System.Math.Atan2(b.Direction.Z, b.Direction.X) * 180 / System.Math.PI)
                    .Select(a => (a + 360) % 360).OrderBy(a => a).ToArray();
                Assert.Equal(15, angles.Length);
                for (int i = 0; i < 15; i++)
                    Assert.Equal(i * 24.0, angles[i], 1);
                // The next ring follows 0.9 s later, when the first is past its range.
                game.Run(0.85);
                Assert.Empty(game.Player.Bullets);
                game.Run(0.1);
                Assert.Equal(15, game.Player.Bullets.Count);
            }
        }

        [Fact]
        public void AWeaponPickupReplacesTheCurrentWeapon()
        {
            using (var game = new GameRun())
            {
                // The position is absolute, not an offset from the player.
                var pickup = new WeaponPowerUp(game.State) { Position = new Vector3(0.5f, 0.7f, 0) };
                var shotgun = new Shotgun(game.State);
                ((WeaponPowerUpKind)pickup.Kind).Weapon = shotgun;
                game.State.PowerUps.Add(pickup.Id, pickup);
                game.Frame();
                Assert.True(pickup.IsDisposed);
                Assert.Equal("Weapon: 'Shotgun'", game.SplashText);
                Assert.Same(shotgun, game.Player.WeaponPrimary);
                Assert.Same(shotgun, game.State.Ui.WeaponPrimary);
                // The secondary slot keeps its Rifle, so only the primary weapon is replaced.
                Assert.IsType<Rifle>(game.Player.WeaponSecondary);
            }
        }

        [Fact]
        public void TheFirstEnemiesOfAWaveDropAPowerUpAtMostEveryFiveSeconds()
        {
            using (var game = new GameRun())
            {
                game.StartWave();
                var droppers = game.State.Enemys.Values.Where(e => e.SpawnPowerUp).ToArray();
                // Wave 1 is expected to spawn exactly one enemy marked to drop a power-up.
                Assert.Single(droppers);
                var plain = game.State.Enemys.Values.First(e => !e.SpawnPowerUp);
                plain.Die(game.Now, game.Player.WeaponPrimary);
                Assert.Empty(game.State.PowerUps);
                droppers[0].Die(game.Now, game.Player.WeaponPrimary);
                Assert.Single(game.State.PowerUps);
                var second = game.AddEnemy(new Vector3(5, 0, 5));
                second.SpawnPowerUp = true;
                // A second dropper dies only 1 s after the first drop, so no new power-up appears.
                second.Die(game.Now + 1, game.Player.WeaponPrimary);
                Assert.Single(game.State.PowerUps);
            }
        }
    }
}
