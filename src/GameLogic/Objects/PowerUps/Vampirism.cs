/*
 * While attached, every enemy kill heals the player. Attaching subscribes Enemy_Dying to the Dying
 * event of each enemy currently in GameLogic.State.Enemys and records those enemies by key.
 * Detaching unsubscribes from the enemies present at that moment, then disposes the attachment and
 * frees its id in the shared cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Vampirism : IPowerUpKind
    {
        public double Timeout { get { return 15; } }
        public String Name { get { return "Vampirism"; } }

        public PowerUpStyle Style { get { return _Style; } }
        private PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Red.ToVector4(), LightColorDiffuse = Color.OrangeRed.ToVector4(),
            TextureRect = new RectangleF(4, 3, 1, 1)
        };

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            player.AttachPowerUp(new Attachment(player, this));

            src.Dispose();
        }

        public class Attachment : IAttachedPowerUp
        {
            /// <summary>
            /// Filled by key at attach, with one entry for each enemy subscribed.
            /// </summary>
            IDictionary<ulong, Enemy> OnDyingRegisteredEnemies = new SortedDictionary<ulong, Enemy>();

            public Attachment(Player player, IPowerUpKind kind)
            {
                Player = player;

                Kind = kind;
                IsDisposed = false;
                // Lasts fifteen time units, five more than the other pickups' attachments.
                DecayTime = Time.GetCurrentTime() + 15;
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
                Id = default(ulong);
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
                
                // Enemies that spawn after this point are not subscribed, so killing them gives no
                // health.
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
                {
                    // Removing a handler that an enemy already dropped in Enemy_Dying has no
                    // effect, so enemies that were killed need no special case.
                    e.Value.Dying -= Enemy_Dying;
                });

                Dispose();
            }

            void Enemy_Dying(double time, object killingItem, Enemy self)
            {
                // Each kill adds 0.01 health, capped at 1: at 0.995, a kill gives 1, not 1.005.
                Player.Health = System.Math.Min(1, Player.Health + 0.01f);

                // The handler removes itself, so one enemy heals the player at most once per
                // subscription.
                self.Dying -= Enemy_Dying;
            }
        }
    }
}
