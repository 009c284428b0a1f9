/*
 * A pickup kind that attaches an effect to the player instead of acting at once. Collision
 * attaches an Attachment and disposes the power-up. The attachment raises the player's InFlames
 * counter when attached, and when detached it lowers the counter, disposes itself and returns its
 * id.
 */
using Game.Math;
using Game.Interface;
using System.Drawing;
using Game.Engine;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Inflames : IPowerUpKind
    {
        public double Timeout { get { return 15.0f; } }
        public string Name { get { return "In Flames"; } }

        PowerUpStyle _Style = new PowerUpStyle()
        {
            LightColorSpecular = Color.Red.ToVector4(),
            LightColorDiffuse = Color.OrangeRed.ToVector4(),
            TextureRect = new RectangleF(3, 1, 1, 1),
        };
        public PowerUpStyle Style { get { return _Style; } }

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
                DecayTime = Time.GetCurrentTime() + 10;
                // The id comes from the cache shared by attached power-ups, not the one PowerUp
                // uses, and goes back in Dispose.
                Id = AttachedPowerUp.IdCache.GetNextId();
            }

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
                // The id is returned and zeroed once; repeated calls do nothing.
                if (IsDisposed) return;

                AttachedPowerUp.IdCache.UnuseId(Id);
                Id = 0;
                IsDisposed = true;
            }
            
            public void Update(double time, double dtime)
            {
                // Has no per-frame behaviour beyond the disposed check.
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

                // A counter rather than a flag, so overlapping attachments stack: two pickups give
                // 2, and the player stays at 1 after the first detaches.
                Player.InFlames = Player.InFlames + 1;
            }

            public void OnDetached()
            {
                if (IsDisposed)
                    return;
                
                // Clamped at 0 so the count never goes negative; the Dispose that follows makes a
                // second OnDetached return early without decrementing again.
                Player.InFlames = (Player.InFlames == 0) ? 0 : Player.InFlames - 1;
                Dispose();
            }
        }
    }
}
