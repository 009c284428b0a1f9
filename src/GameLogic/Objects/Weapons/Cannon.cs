/*
 * Defines a slow, heavy weapon that fires one straight shot, at most one every 1.5 time units,
 * with a 0.9 hit distance.
 */
using System.Collections.Generic;
using Game.Math;
using Game.Interface;
using Game.Engine;
using System.Drawing;

namespace Game.GameLogic.Objects.Weapons
{
    public class Cannon : Weapon
    {
        /// <summary>
        /// The one-argument form arms the game state's own player.
        /// </summary>
        public Cannon(GameLogicState gl)
            : base(gl.Player,gl)
        {
        }
        public Cannon(Player player,GameLogicState gl)
            : base(player,gl)
        {
        }
        public override float HitDistance
        {
            get { return .9f; }
        }

        public override double ShotTimeout { get { return 1.5; } }

        /// <summary>
        /// Costs .30 per shot, thirty times the Pistol's .01.
        /// </summary>
        public override float ShotEnergyNeeded
        {
            get { return .30f; }
        }
        public override string Name { get { return "Cannon"; } }

        public override RectangleF TextureRect
        {
            get
            {
                return new RectangleF(794, 290, 223, 131);
            }
        }


        public override IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection)
        {
            // One bullet with no spread at speed 10; damage is 17 times the player's multiplier
            // plus up to 5, and the scale works out to (0.8, 0.8, 1.0).
            return new BulletData[] { new BulletData { Speed = 10, Energy = Player.DamageDealMultiplicator * 17 + (float)rand.NextDouble() * 5,
				Direction = aimDirection,
                        Scale = new Vector3(.4f,.4f,.5f)*2
            }
            };
        }
    }
}
