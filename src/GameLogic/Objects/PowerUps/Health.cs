/*
 * A pickup kind that restores health at once and then consumes the power-up.
 */
using System;
using System.Linq;
using Game.Math;
using Game.Interface;
using System.Drawing;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Health : IPowerUpKind
    {
        public double Timeout { get { return 15.0f; } }
        public string Name { get { return "Health"; } }
        PowerUpStyle _Style = new PowerUpStyle{
                LightColorSpecular = Color.Red.ToVector4(),
                LightColorDiffuse = Color.OrangeRed.ToVector4(),
                TextureRect = new RectangleF(0, 1, 1, 1),
            };
        public PowerUpStyle Style { get { return _Style; } }

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            // Adds 0.4 capped at 1.0, so a health of 0.8 becomes 1.0 rather than 1.2.
            player.Health = System.Math.Min(1.0f, player.Health + 0.4f);
            src.Dispose();
        }
    }
}
