/*
 * Holds one projectile's launch settings; the defaults give energy 0.5, speed 1, zero direction
 * and unit scale until a weapon sets them.
 */
using Game.Math;

namespace Game.GameLogic.Objects
{
    public class BulletData
    {
        public BulletData()
        {
            this.Energy = 0.5f;
            this.Speed = 1f;
            this.Direction = Vector3.Zero;
            this.Scale = Vector3.One;
        }
        public Vector3 Direction { get; set; }
        public float Energy { get; set; }
        public float Speed { get; set; }
        public Vector3 Scale { get; set; }
    }
}
