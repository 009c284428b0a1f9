/*
 * Power-up kind that tops up the player's energy on pickup and removes the pickup; its style uses
 * blue lights and the texture cell at column 1.
 */
using System;
using System.Drawing;
using System.Linq;

using Game.Engine;
using Game.Math;

namespace Game.GameLogic.Objects.PowerUps
{
	public class Energy : IPowerUpKind
	{
		private PowerUpStyle _Style = new PowerUpStyle
		{
			LightColorSpecular = System.Drawing.Color.Blue.ToVector4(),
			LightColorDiffuse = System.Drawing.Color.Blue.ToVector4(),
			TextureRect = new RectangleF(1, 0, 1, 1)
		};

		public double Timeout
		{
			get { return 15.0; }
		}

		public string Name
		{
			get { return "Energy"; }
		}

		public PowerUpStyle Style
		{
			get { return _Style; }
		}

		public void Collision(PowerUp src, Player player, GameLogicState gl)
		{
			// Adds 0.8 capped at 1.0; for example, 0.5 becomes 1.0 and 0.1 becomes 0.9.
			player.Energy = System.Math.Min(1.0f, player.Energy + 0.8f);
			src.Dispose();
		}
	}
}
