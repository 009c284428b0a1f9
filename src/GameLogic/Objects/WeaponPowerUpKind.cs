/*
 * Describes a weapon pickup whose name and icon come from the weapon it holds; picking it up swaps
 * the player's current weapon unless an equipped weapon has the same name.
 */
using System;
using Game.GameLogic.Objects;
using System.Drawing;
using Game.Math;

namespace Game.GameLogic.Objects
{
    public class WeaponPowerUpKind : IPowerUpKind
    {
        private PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Red.ToVector4(),
            LightColorDiffuse = Color.Red.ToVector4(),
            TextureRect=new RectangleF(0,0,1,1)
        };

		private Weapon _Weapon;
		public Weapon Weapon {
			get {
				return _Weapon;
			}
			set {
				_Weapon = value;
				// Copies the weapon's icon rectangle into this instance's style, so Weapon must be
				// set before Style.TextureRect is read.
				this.Style.TextureRect = Weapon.TextureRect;
			}
		}

        public double Timeout
        {
            get { return 15.0; }
        }

        public string Name
        {
            get { return Weapon.Name; }
        }

        public PowerUpStyle Style
        {
            get { return this._Style; }
        }

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            if (!player.WeaponPrimary.Name.Equals(this.Weapon.Name) && !player.WeaponSecondary.Name.Equals(this.Weapon.Name))
                player.CurrentWeapon = this.Weapon;
			src.Dispose();
        }
    }
}
