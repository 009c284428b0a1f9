/*
 * Defines a rapid-fire weapon with a 0.1 timeout and the lowest per-shot cost of the weapons,
 * .004.
 */
using System.Collections.Generic;
using Game.Math;
using Game.Engine;
using Game.Interface;
using System.Drawing;

namespace Game.GameLogic.Objects.Weapons
{
    public class Rifle : Weapon
    {
        /// <summary>
        /// The one-argument form arms the game state's own player.
        /// </summary>
        public Rifle(GameLogicState gl)
            : base(gl.Player,gl)
        {
        }
        public Rifle(Player player,GameLogicState gl)
            : base(player,gl)
        {
        }
        
        public override double ShotTimeout { get { return 0.1; } }

        public override float ShotEnergyNeeded
        {
            get { return .004f; }
        }
        
        public override string Name { get { return "Rifle"; } }

        public override RectangleF TextureRect
        {
            get
            {
                return new RectangleF(794, 149, 223, 131);
            }
        }


        public override IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection)
        {
            // Same bullet as the Pistol but weaker: 0.3 times the multiplier plus up to 0.4, so
            // with multiplier 1 the damage is 0.3 to 0.7.
            return new BulletData[] { new BulletData { Speed = 30, Energy = Player.DamageDealMultiplicator * .3f + (float)rand.NextDouble() * .4f,
                        Direction = Matrix.RotateY((float)rand.NextDouble() * .02f).Transform(aimDirection),
                        Scale = new Vector3(.12f, .12f, .4f)
            }
            };
        }
    }
}
