using Game.Interface;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
    /// <summary>
    /// Represents a powerup that confers xp
    /// </summary>
    public class Points : IPowerUpKind
    {
        private int _XP = 500;
        private PowerUpStyle _Style;

        /// <summary>
        /// Gets or sets the amount of xp conferred by the powerup
        /// </summary>
        public int XP
        {
            get { return _XP; }
            set
            {
                _XP = value;
                // Texture rectangle in tile units: row 2, column 0 for 500, moving one column per
                // tier, so 5000 uses (3, 2).
                var tr = new System.Drawing.RectangleF(0, 2, 1, 1);
                switch (_XP)
                {
                    case 500:
                        break;
                    case 1000:
                        tr = new System.Drawing.RectangleF(1, 2, 1, 1);
                        break;
                    case 3000:
                        tr = new System.Drawing.RectangleF(2, 2, 1, 1);
                        break;
                    case 5000:
                        tr = new System.Drawing.RectangleF(3, 2, 1, 1);
                        break;
                    default:
                        // Any value other than 500, 1000, 3000 or 5000 is stored as 500, so XP =
                        // 2000 reads back as 500 and keeps the first tile.
                        _XP = 500;
                        break;
                }
                // Style is rebuilt only when XP is set, so it stays null until the setter has run
                // at least once.
                _Style = new PowerUpStyle()
                {
                    LightColorSpecular = System.Drawing.Color.Red.ToVector4(),
                    LightColorDiffuse = System.Drawing.Color.OrangeRed.ToVector4(),
                    TextureRect = tr
                };
            }
        }
        /// <summary>
        /// Gets how long the power up will be active
        /// </summary>
        public double Timeout { get { return 15; } }
        /// <summary>
        /// Gets the name of the power up for the client
        /// </summary>
        public string Name { get { return $"{XP} Points"; } }
        /// <summary>
        /// Gets the style of the powerup to pass to the GameRenderer
        /// </summary>
        public PowerUpStyle Style { get { return _Style; } }
        
        /// <summary>
        /// Called to handle when a player collides with a power up
        /// </summary>
        /// <param name="src">The power up that was collided with.</param>
        /// <param name="player">The player that collided with the power up.</param>
        /// <param name="gl">The current game logic state.</param>
        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            // Awards the current XP, then disposes the power-up so it cannot be collected twice.
            player.Points += XP;
            src.Dispose();
        }

    }
}
