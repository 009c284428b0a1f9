/*
 * Grants a timed points multiplier to a player by attaching a power-up. The attachment writes the
 * kind's Multiplier into the player's multiplier field and bumps a shared count of active
 * multiplier attachments. On detach the count is decremented, and the multiplier is cleared only
 * when no attachment remains, so overlapping pickups keep the bonus until the last one ends. The
 * kind's Multiplier setter also picks the texture tile shown for the item.
 */
using Game.Interface;
using System.Drawing;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
    public class PointsMultiplier : IPowerUpKind
    {
        public class Attachment : IAttachedPowerUp
        {
            public Attachment(Player player, IPowerUpKind kind)
            {
                this.Player = player;
                this.Kind = kind;
                this.IsDisposed = false;
                // Expires 15 seconds after creation, matching Timeout.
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

            /// <summary>
            /// The id is returned and reset to 0, and IsDisposed is set, so the attached and
            /// detached handlers do nothing after this.
            /// </summary>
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
                this.Player.PointMultiplicatorPowerUpCount += 1;
                // The newest attachment overwrites the value. With an x2 active and an x5 picked
                // up, the player is at x5 until both have ended. Kind must be a PointsMultiplier,
                // or the cast yields null and reading Multiplier throws.
                this.Player.PointMultiplicatorPowerUp = (this.Kind as PointsMultiplier).Multiplier;
            }

            public void OnDetached()
            {
                if (IsDisposed)
                    return;
                this.Player.PointMultiplicatorPowerUpCount -= 1;
                // Two attachments give a count of 2. The first detach leaves 1 and keeps the
                // multiplier; the second reaches 0 and resets it to 0.
                if (this.Player.PointMultiplicatorPowerUpCount == 0)
                    this.Player.PointMultiplicatorPowerUp = 0;
                Dispose();
            }

            #endregion
        }

        public double Timeout
        {
            get { return 15.0; }
        }

        public string Name
        {
            get { return string.Format("x{0} Points", Multiplier); }
        }

        int _Multiplier = 2;
        public int Multiplier
        {
            get { return _Multiplier; }
            set
            {
                _Multiplier = value;
                RectangleF rect;
                // Values 2 to 5 select tiles 0 to 3 in row 3 of the texture. Anything else is
                // replaced by 2, so setting 7 stores 2 and uses tile (0, 3).
                switch (_Multiplier)
                {
                    case 2: rect = new RectangleF(0, 3, 1, 1);
                        break;
                    case 3: rect = new RectangleF(1, 3, 1, 1);
                        break;
                    case 4: rect = new RectangleF(2, 3, 1, 1);
                        break;
                    case 5: rect = new RectangleF(3, 3, 1, 1);
                        break;
                    default: _Multiplier = 2;
                        rect = new RectangleF(0, 3, 1, 1);
                        break;
                }
                _Style = new PowerUpStyle
                {
                    LightColorSpecular = Color.Red.ToVector4(),
                    LightColorDiffuse = Color.OrangeRed.ToVector4(),
                    TextureRect = rect
                };
            }
        }

        /// <summary>
        /// Assigned only by the Multiplier setter.
        /// </summary>
        PowerUpStyle _Style;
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
