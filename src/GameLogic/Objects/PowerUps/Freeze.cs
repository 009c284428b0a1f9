/*
 * Defines a pickup that freezes every enemy alive at pickup time. Collision attaches an Attachment
 * to the player and disposes the pickup. When attached, the Attachment raises each current enemy's
 * Freeze counter; on detach it lowers the counters of those same enemies and disposes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Math;
using Game.Interface;
using Game.Engine;
using System.Drawing;
using Game.GameLogic.Objects;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Freeze : IPowerUpKind
    {
        /// <summary>
        /// Light colors and texture region for the pickup's look; each instance owns its own style
        /// object.
        /// </summary>
        private PowerUpStyle _Style = new PowerUpStyle
        {
			LightColorSpecular = Color.White.ToVector4(),
            LightColorDiffuse = Color.LightBlue.ToVector4(),
            TextureRect=new RectangleF(1,1,1,1)
        };

        public double Timeout
        {
            get { return 15.0; }
        }

        public string Name
        {
            get { return "Freezing those Bitches"; }
        }

        public PowerUpStyle Style
        {
            get { return this._Style; }
        }

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            player.AttachPowerUp(new Attachment(player, this));
			src.Dispose();
        }

		public class Attachment : IAttachedPowerUp
		{
			public Attachment(Player player,IPowerUpKind kind)
			{
                this.Player = player;
                this.Kind = kind;
				this.IsDisposed = false;
				// Decay is set 12 time units after attachment, separately from the 15 returned by
				// Timeout.
				this.DecayTime = Time.GetCurrentTime() + 12;
				// Ids come from the cache shared with other attached power-ups; Dispose returns
				// the Id and sets it to 0.
				this.Id = AttachedPowerUp.IdCache.GetNextId();
			}

            public Player Player
            {
				get;private set;
            }


            public ulong Id
            {
				get;set;
            }

            public bool IsDisposed
            {
				get;private set;
            }

            public void Dispose()
            {
				if (this.IsDisposed)
					return;
				AttachedPowerUp.IdCache.UnuseId(this.Id);
				this.Id = 0;
				this.IsDisposed = true;
            }

            public void Update(double time, double dtime)
            {
				if (IsDisposed)
					return;
            }

            public double DecayTime
            {
				get;private set;
            }

            public IPowerUpKind Kind
            {
				get;private set;
            }

            public IEnumerable<Enemy> FrozenEnemies
            {
				get;set;
            }

            public void OnAttached()
            {
				if(this.IsDisposed)
					return;
				// Taken as a copy, so OnDetached thaws the enemies frozen here, not those alive then.
				this.FrozenEnemies = this.Player.GameLogicState.Enemys.Select(e => { return e.Value; }).ToArray();
				// Enemies spawned later are never frozen by this attachment.
				FrozenEnemies.ForEach((Enemy a) => { a.Freeze++; });
            }

            public void OnDetached()
            {
				if(this.IsDisposed)
					return;
				if (this.FrozenEnemies != null)
				{
                    // Decrement never goes below zero.
                    FrozenEnemies.ForEach((Enemy a) => { a.Freeze = (a.Freeze == 0 ? 0 : a.Freeze - 1); });
				}
                // Disposing after thawing returns the Id, and the IsDisposed checks make repeated
                // detaches do nothing.
                this.Dispose();
            }
        }
    }
}
