/*
 * Base class for weapons: subclasses supply the fire rate, energy cost and bullet pattern.
 * TryShoot turns that pattern into bullets added to the owning player's bullet table. Firing is
 * throttled against the start of the current burst: a burst begins on the first shot after
 * StopShooting, and each shot pushes the next allowed time forward. Each weapon takes a sequential
 * ID from a static counter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects
{
	public abstract class Weapon
	{
		protected static Random rand = new Random();
		protected static int maxId = 0;

		public int ID { get; set; }

		public Player Player { get; protected set; }
		public GameLogicState GameLogicState { get; protected set; }

		public Weapon(Player player, GameLogicState gl)
		{
			this.StartTime = 0;
			this.BulletCount = 0;
			this.CanShoot = true;
			this.IsShooting = false;
			this.Player = player;
			this.GameLogicState = gl;
			ID = maxId++;
		}

		public abstract double ShotTimeout { get; }
		public abstract float ShotEnergyNeeded { get; }
		public abstract string Name { get; }
		public abstract RectangleF TextureRect { get; }
		public abstract IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection);

		public double StartTime { get; protected set; }
		public int BulletCount { get; protected set; }
		public bool CanShoot { get; set; }
		public bool IsShooting { get; protected set; }
		public virtual float HitDistance { get { return 0.3f; } }
		public virtual float MaximumRange { get { return 20f; } }

		public virtual Color BulletAmbientColor { get { return Color.Black; } }
		public virtual Color BulletDiffuseColor { get { return Color.Red; } }
		public virtual Color BulletSpecularColor { get { return Color.OrangeRed; } }

		public float TryShoot(float playerEnergy, Vector3 weaponPosition, Vector3 aimDirection, double time)
		{
			if (Time.isStopped)
				return playerEnergy;

			if (!CanShoot)
				return playerEnergy;

			// The next allowed time is StartTime + BulletCount * ShotTimeout; for example, a burst
			// starting at 10.0 with 3 shots and a 0.9 timeout allows the next shot from 12.7.
			if (time - (StartTime + BulletCount * ShotTimeout) < 0)
				return playerEnergy;

			if (playerEnergy < ShotEnergyNeeded)
				return playerEnergy;

			{
				GameLogicState.Player.LastShotTime = time;

				int bulletId = 0;
				// The third Bullet argument is true only for the first five bullets of a volley.
				// ToList forces the lazy Select, so every bullet is built before any is added,
				// keyed by its Id.
				CalculateBullets(aimDirection).Select(b => new Bullet(this.GameLogicState, this, bulletId++ < 5)
				{
					Direction = b.Direction.Normalize(),
					Energy = b.Energy,
					Speed = b.Speed,
					Position = weaponPosition,
					Scale = b.Scale
				}).ToList().ForEach(b => { Player.Bullets.Add(b.Id, b); });

				// A new burst resets the timing base to this shot; the gate above has already been
				// checked against the previous burst's schedule.
				if (!IsShooting)
				{
					this.StartTime = time;
					this.BulletCount = 0;
				}

				this.BulletCount++;
				this.IsShooting = true;
			}

			// Energy is deducted only when a shot fired, scaled by the owner's usage multiplier.
			return playerEnergy - ShotEnergyNeeded * Player.EnergyUsageMultiplicator;
		}

		public void StopShooting()
		{
			this.IsShooting = false;
		}
	}
}
