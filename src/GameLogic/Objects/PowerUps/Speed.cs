/*
 * A pickup kind that attaches a speed boost to the player. Collision attaches an Attachment and
 * disposes the power-up. The attachment counts active boosts in Player.SpeedUp and scales movement
 * speed by 1.5 only when the count changes between none and one, so overlapping pickups do not
 * compound.
 */
using Game.Math;
using Game.Interface;
using System.Drawing;
using Game.Engine;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Speed : IPowerUpKind
    {
        public double Timeout { get { return 15.0f; } }
        public string Name { get { return "Speed-Up"; } }

        PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Blue.ToVector4(),
            LightColorDiffuse = Color.Blue.ToVector4(),
            TextureRect = new RectangleF(4, 2, 1, 1),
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
                // The id comes from the attached power-up cache and is returned in Dispose.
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

                // Only the first active boost changes speed, and only when Player.IsSpeedUp also
                // holds: a speed of 4 becomes 6, while a second overlapping pickup raises the
                // count to 2 without multiplying again.
                Player.SpeedUp = Player.SpeedUp + 1;
                if (Player.IsSpeedUp && Player.SpeedUp == 1)
                    Player.MovementSpeed = Player.Model.Speed = Player.MovementSpeed * 1.5f;
            }

            public void OnDetached()
            {
                if (IsDisposed)
                    return;

                // Dividing by the same 1.5 restores the earlier value once Player.IsSpeedUp is
                // false, e.g. 6 back to 4. The later Dispose makes a repeated OnDetached return
                // early.
                Player.SpeedUp = Player.SpeedUp - 1;
                if (!Player.IsSpeedUp)
                    Player.MovementSpeed = Player.Model.Speed = Player.MovementSpeed / 1.5f;

                Dispose();
            }
        }
    }
}
