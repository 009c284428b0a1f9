/*
 * Holds one shared static IdCache for attached power-ups, and a style that pairs a texture
 * rectangle with diffuse and specular light colors, defaulting to the whole 0..1 texture and blue
 * tones.
 */
using Game.Math;
using Game.Interface;
using System.Drawing;
using Game.Engine;
using System.Xml.Serialization;
using Game.Geometry;

namespace Game.GameLogic.Objects
{
    public static class AttachedPowerUp
    {
        public static IdCache IdCache = new IdCache();
    }
	
    public class PowerUpStyle
    {
		public RectangleF TextureRect { get; set; }
		public Vector4 LightColorDiffuse { get; set; }
		public Vector4 LightColorSpecular { get; set; }

        public PowerUpStyle()
        {
            TextureRect = new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);
            LightColorDiffuse = Color.Blue.ToVector4();
            LightColorSpecular = Color.LightBlue.ToVector4();
        }
    }
}
