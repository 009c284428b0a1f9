/*
 * Power-up kind whose attachment grants invincibility while attached. It raises the player's
 * Invincible counter on attach and lowers it on detach, so overlapping pickups stack. The
 * attachment takes an id from the shared id cache, sets a decay time ten seconds ahead and does
 * nothing per update. Detaching also disposes it, which returns its id.
 */
using System.Drawing;

using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
	public class Invincible : IPowerUpKind
	{
		public class Attachment : IAttachedPowerUp
		{
			public Attachment(Player player, IPowerUpKind kind)
			{
				Player = player;
				Kind = kind;
				IsDisposed = false;
				DecayTime = Time.GetCurrentTime() + 10;
				Id = AttachedPowerUp.IdCache.GetNextId();
			}

			public Player Player { get; private set; }
			public ulong Id { get; set; }
			public bool IsDisposed { get; private set; }

			public void Dispose()
			{
				if (IsDisposed)
					return;

				AttachedPowerUp.IdCache.UnuseId(Id);
				Id = 0;
				IsDisposed = true;
			}

			public void Update(double time, double dtime)
			{
				if (IsDisposed)
					return;
			}

			public double DecayTime { get; private set; }
			public IPowerUpKind Kind { get; private set; }

			public void OnAttached()
			{
				if (IsDisposed)
					return;

				Player.Invincible++;
			}

			public void OnDetached()
			{
				if (IsDisposed)
					return;

				// Decrements without going below zero; with two attachments active, one detach
				// leaves the counter at 1.
				Player.Invincible = (Player.Invincible == 0) ? 0 : Player.Invincible - 1;
				Dispose();
			}
		}

		private PowerUpStyle _Style = new PowerUpStyle
		{
			LightColorSpecular = System.Drawing.Color.Red.ToVector4(),
			LightColorDiffuse = System.Drawing.Color.OrangeRed.ToVector4(),
			TextureRect = new RectangleF(3, 0, 1, 1)
		};

		public double Timeout
		{
			get { return 15.0; }
		}

		public string Name
		{
			get { return "Godmode"; }
		}

		public PowerUpStyle Style
		{
			get { return _Style; }
		}

		public void Collision(PowerUp src, Player player, GameLogicState gl)
		{
			player.AttachPowerUp(new Attachment(player, this));
			src.Dispose();
		}
	}
}
