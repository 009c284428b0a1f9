/*
 * Defines a single-shot weapon with a 0.6 timeout and a light bullet whose direction is jittered
 * slightly.
 */
using System.Collections.Generic;
using Game.Math;
using Game.Engine;
using Game.Interface;
using System.Drawing;

namespace Game.GameLogic.Objects.Weapons
{
    public class Pistol : Weapon
    {
        /// <summary>
        /// The one-argument form, used by the pickup factories, binds the game state's current
        /// player.
        /// </summary>
        public Pistol(GameLogicState gl)
            : base(gl.Player,gl)
        {
        }
        public Pistol(Player player,GameLogicState gl)
            : base(player,gl)
        {
        }

        public override double ShotTimeout
        {
            get { return 0.6; }
        }

        public override float ShotEnergyNeeded
        {
            get { return .01f; }
        }
        
        public override string Name
        {
            get { return "Pistol"; }
        }

        public override RectangleF TextureRect
        {
            get
            {
                return new RectangleF(549, 149, 223, 131);
            }
        }


        public override IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection)
        {
            // Damage is 0.8 times the multiplier plus up to 0.4; the yaw jitter is 0 to 0.02
            // radians, to one side only, and the speed is 30.
            return new BulletData[] { new BulletData { Speed = 30, Energy = Player.DamageDealMultiplicator * .8f + (float)rand.NextDouble() * .4f,
                        Direction = Matrix.RotateY((float)rand.NextDouble() * .02f).Transform(aimDirection),
                        Scale = new Vector3(.12f, .12f, .4f)
            }
            };
        }
    }
}
