/*
 * Like the other pickups, a collision attaches an effect to the player and disposes the pickup.
 * The effect uses a per-enemy SlowDown counter rather than a global one. Each enemy present at
 * attach is counted up, and only its first count divides its speed by 1.5. At detach each slowed
 * enemy is counted down and sped back up once IsSlowedDown turns false. The attachment holds a
 * shared-cache id until it disposes itself.
 */
using System;
using System.Drawing;
using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Slowdown : IPowerUpKind
    {
        public double Timeout { get { return 15; } }
        public String Name { get { return "Slow-Down Invasion"; } }

        public PowerUpStyle Style { get { return _Style; } }
        private PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Blue.ToVector4(), LightColorDiffuse = Color.Blue.ToVector4(),
            TextureRect = new RectangleF(4, 1, 1, 1)
        };

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            player.AttachPowerUp(new Attachment(player, this));

            src.Dispose();
        }

        public class Attachment : IAttachedPowerUp
        {
            public Attachment(Player player, IPowerUpKind kind)
            {
                Player = player;

                Kind = kind;
                IsDisposed = false;
                // The effect decays ten time units after creation.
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
                
                GameLogic.State.Enemys.ForEach(e =>
                {
                    e.Value.SlowDown++;

                    // Speed, MaxSpeed and the model speed are set together from the current Speed,
                    // so 3 becomes 2; later attachments only raise the counter.
                    if (e.Value.IsSlowedDown && (e.Value.SlowDown == 1))
                        e.Value.Speed = e.Value.MaxSpeed = e.Value.Model.Speed = e.Value.Speed / 1.5f;
                });
            }
            public void OnDetached()
            {
                if (IsDisposed)
                    return;
                
                GameLogic.State.Enemys.ForEach(e =>
                {
                    // Only slowed enemies are touched, so one spawned after attach keeps its
                    // counter at zero.
                    if (!e.Value.IsSlowedDown)
                        return;
                    e.Value.SlowDown--;

                    if (!e.Value.IsSlowedDown)
                        e.Value.Speed = e.Value.MaxSpeed = e.Value.Model.Speed = e.Value.Speed * 1.5f;
                });

                // Disposing after the loop makes a second OnDetached call do nothing.
                Dispose();
            }
        }
    }
}
