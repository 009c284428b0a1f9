/*
 * Power-up kind that, on pickup, attaches a weapon to the player and removes the pickup. The
 * attachment fires on every update, and TryShoot throttles it to one volley per 0.9 seconds.
 * Because it needs no energy, each volley is a ring of 15 bullets starting half a unit above the
 * player. It takes an id from the shared attached power-up id cache and returns it on disposal,
 * which detaching triggers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
	public class Firebolt : IPowerUpKind
	{
		public class Attachment : Weapon, IAttachedPowerUp
		{
			/// <summary>
			/// Convenience overload that targets gl.Player.
			/// </summary>
			public Attachment(IPowerUpKind basePowerUpKind, GameLogicState gl) : this(basePowerUpKind, gl.Player, gl) { }

			public Attachment(IPowerUpKind basePowerUpKind, Player player, GameLogicState gl) : base(player, gl)
			{
				// The decay time is set ten seconds after creation, in engine time.
				this.DecayTime = Time.GetCurrentTime() + 10;
				this.Id = AttachedPowerUp.IdCache.GetNextId();
				Kind = basePowerUpKind;
			}

			~Attachment() { Dispose(); }

			public override double ShotTimeout { get { return 0.9; } }
			public override float ShotEnergyNeeded { get { return 0.0f; } }
			public override string Name { get { return "Firebolt"; } }
			public override RectangleF TextureRect { get { return default(RectangleF); } }

			public double DecayTime { get; private set; }
			public IPowerUpKind Kind { get; private set; }
			public ulong Id { get; set; }
			public bool IsDisposed
			{
				get { return _IsDisposed; }
				private set { _IsDisposed = value; }
			}
			bool _IsDisposed = false;

			public void Dispose()
			{
				if (IsDisposed)
					return;

				AttachedPowerUp.IdCache.UnuseId(Id);
				IsDisposed = true;
			}

			public void Update(double time, double dtime)
			{
				if (IsDisposed)
					return;

				// Passes a fixed energy of 1.0 and a zero aim, since CalculateBullets ignores the
				// aim direction; the returned energy is discarded.
				TryShoot(1.0f, this.Player.Position + Vector3.UnitY * 0.5f, Vector3.Zero, time);
			}

			public override IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection)
			{
				List<BulletData> bullets = new List<BulletData>();

				// Fifteen bullets spaced 2π/15 radians (24 degrees) apart around the Y axis, each
				// rotated from +X. Energy is randomized in [0.7, 1.1) using the weapon base's
				// shared Random.
				int n = 15;
				for (int i = 0; i < n; i++)
				{
					Matrix transform = Matrix.RotateY(2 * (float)System.Math.PI / n * i);
					bullets.Add(new BulletData
					{
						Speed = 25.0f,
						Energy = 0.7f + (float)(rand.NextDouble() * 0.40),
						Direction = transform.Transform(Vector3.UnitX),
						Scale = new Vector3(0.22f, 0.4f, 0.4f)
					});
				}

				return bullets;
			}

			public void OnAttached() { }
			public void OnDetached() { Dispose(); }
		}

		private PowerUpStyle _Style = new PowerUpStyle
		{
			LightColorSpecular = System.Drawing.Color.Red.ToVector4(),
			LightColorDiffuse = System.Drawing.Color.OrangeRed.ToVector4(),
			TextureRect = new RectangleF(2, 0, 1, 1)
		};

		public PowerUpStyle Style
		{
			get { return _Style; }
		}

		public double Timeout
		{
			get { return 15.0; }
		}

		public string Name
		{
			get { return "Firebolt"; }
		}

		public float Range = 10.0f;

		public void Collision(PowerUp src, Player player, GameLogicState gl)
		{
			player.AttachPowerUp(new Attachment(this, gl));
			src.Dispose();
		}
	}
}
