/*
 * A pickup that, on collision, attaches a timed effect to the player and disposes itself. The
 * attachment takes an id from the shared AttachedPowerUp.IdCache. On attach it raises the global
 * GameLogic.State.BulletTime counter and halves player and enemy speeds on the first attach. On
 * detach it lowers the counter, doubles speeds back once IsBulletTime is false, and then disposes
 * itself.
 */
using System;
using System.Drawing;
using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
    public class BulletTime : IPowerUpKind
    {
        public double Timeout { get { return 15; } }
        public String Name { get { return "Bullet Time"; } }

        public PowerUpStyle Style { get { return _Style; } }
        private PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Red.ToVector4(), LightColorDiffuse = Color.OrangeRed.ToVector4(),
            TextureRect = new RectangleF(4, 0, 1, 1)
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
                // The decay point is ten time units after creation, as read from
                // Time.GetCurrentTime.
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

                // The id goes back to the shared cache only once: the IsDisposed guard blocks a
                // second release, and every other member does nothing after disposal.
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

                GameLogic.State.BulletTime++;

                // The counter lets overlapping attachments share one slowdown. The first attach
                // raises it to 1 and halves speeds (4 becomes 2), while a second attach only
                // raises it to 2.
                if (GameLogic.State.IsBulletTime && (GameLogic.State.BulletTime == 1))
                {
                    Player.Model.Speed /= 2;

                    GameLogic.State.Enemys.ForEach(e =>
                    {
                        e.Value.Model.Speed /= 2;
                    });
                }			
            }

            public void OnDetached()
            {
                if (IsDisposed)
                    return;

                GameLogic.State.BulletTime--;

                if (!GameLogic.State.IsBulletTime)
                {
                    Player.Model.Speed *= 2;

                    GameLogic.State.Enemys.ForEach(e =>
                    {
                        e.Value.Model.Speed *= 2;
                    });
                }

                // Disposing last makes a repeated OnDetached call return early instead of lowering
                // the counter again.
                this.Dispose();
            }
        }
    }
}
