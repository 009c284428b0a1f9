/*
 * Grants a timed power-up that, once attached to a player, subscribes to the Dying event of every
 * enemy present at that moment and adds a small amount of energy to the player for each of those
 * enemies that dies. Collision creates the attachment and disposes the picked-up item. The
 * attachment hooks its handler in OnAttached. OnDetached removes the handler from the enemies
 * currently in the state, then disposes the attachment and returns its id.
 */
using Game.Math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Game.GameLogic.Objects.PowerUps
{
    public class EnergyLeech : IPowerUpKind
    {
        public class Attachment : IAttachedPowerUp
        {
            /// <summary>
            /// Records each enemy the handler was attached to, keyed by the same key the game
            /// state's enemy collection uses.
            /// </summary>
            IDictionary<ulong, Enemy> OnDyingRegisteredEnemies = new SortedDictionary<ulong, Enemy>();
            public Attachment(Player player, IPowerUpKind kind)
            {
                this.Player = player;
                this.Kind = kind;
                this.IsDisposed = false;
                // Expires 15 seconds after creation, the same span as the kind's Timeout.
                this.DecayTime = Engine.Time.GetCurrentTime() + 15.0;
                this.Id = AttachedPowerUp.IdCache.GetNextId();
            }

            #region IAttachedPowerUp Members

            public Player Player
            {
                get;
                private set;
            }

            public ulong Id
            {
                get;
                set;
            }

            public bool IsDisposed
            {
                get;
                private set;
            }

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

            public double DecayTime
            {
                get;
                private set;
            }

            public IPowerUpKind Kind
            {
                get;
                private set;
            }

            public void OnAttached()
            {
                if (IsDisposed)
                    return;

                // Only enemies in the state at this moment are hooked; enemies added later never
                // feed energy to this player.
                GameLogic.State.Enemys.ForEach(e =>
                {
                    e.Value.Dying += Enemy_Dying;
                    OnDyingRegisteredEnemies.Add(e.Key, e.Value);
                });
            }

            public void OnDetached()
            {
                if (IsDisposed)
                    return;

                GameLogic.State.Enemys.ForEach(e =>
                    e.Value.Dying -= Enemy_Dying);
                Dispose();
            }

            #endregion

            /// <summary>
            /// Adds 0.01 energy, capped at 1: at 0.995 the sum 1.005 is clamped to 1. Unsubscribing
            /// from the dying enemy makes each enemy pay this attachment at most once.
            /// </summary>
            void Enemy_Dying(double time, object killingItem, Enemy self)
            {
                this.Player.Energy = System.Math.Min(1f, this.Player.Energy + 0.01f);
                self.Dying -= Enemy_Dying;
            }
        }

        public double Timeout
        {
            get { return 15.0; }
        }

        public string Name
        {
            get { return "EnergyLeech"; }
        }

        PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Red.ToVector4(),
            LightColorDiffuse = Color.OrangeRed.ToVector4(),
            TextureRect = new RectangleF(5, 0, 1, 1)
        };

        public PowerUpStyle Style
        {
            get { return _Style; }
        }

        #region IPowerUpKind Members
        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            player.AttachPowerUp(new Attachment(player, this));
            src.Dispose();
        }

        #endregion
    }
}
