/*
 * Defines a short-range spread weapon: each shot emits seven pellets fanned around the aim, with a
 * 7.5 maximum range and a 0.6 timeout.
 */
using System.Collections.Generic;
using Game.Math;
using Game.Interface;
using Game.Engine;
using System.Drawing;

namespace Game.GameLogic.Objects.Weapons
{
    public class Shotgun : Weapon
    {
        public Shotgun(GameLogicState gl)
            : base(gl.Player,gl)
        {
        }
        public Shotgun(Player player,GameLogicState gl)
            : base(player,gl)
        {
        }
        public override float MaximumRange
        {
            get {
                return 7.5f;
            }
        }
        public override double ShotTimeout { get { return 0.6; } }
        public override float ShotEnergyNeeded
        {
            get { return .02f; }
        }
        
        public override string Name { get { return "Shotgun"; } }

        public override RectangleF TextureRect
        {
            get
            {
                return new RectangleF(549, 290, 223, 131);
            }
        }


        public override IEnumerable<BulletData> CalculateBullets(Vector3 aimDirection)
        {
            List<BulletData> ret = new List<BulletData>();
            // Integer division makes maxbullets / 2 equal 3, so the base angles run from -0.15 to
            // 0.15 radians in steps of 0.05; the added jitter of 0 to 0.1 shifts the whole fan to
            // one side.
            int maxbullets = 7;
            // Each pellet deals 0.7 times the multiplier plus up to 0.4 and travels at speed 25.
            for (int i = 0; i < maxbullets; i++)
                ret.Add(new BulletData
                {
                    Speed = 25,
                    Energy = Player.DamageDealMultiplicator * .7f + (float)rand.NextDouble() * .4f,
                    Direction = Matrix.RotateY(.05f * (i - maxbullets / 2) + (float)rand.NextDouble() * .1f).Transform(aimDirection),
                    Scale = new Vector3(.22f, .22f, .4f)
                });

            return ret;
        }
    }
}
