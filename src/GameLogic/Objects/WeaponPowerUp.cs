/*
 * Spawns a floating pickup that offers one randomly chosen weapon. The constructor picks a weapon
 * factory, wraps its result in a WeaponPowerUpKind, and passes that weapon's icon rectangle, given
 * in pixels of the HUD texture, to the shader as fractions. Each Update spins the model. Once the
 * player comes within 0.7 horizontally, Update hands the pickup to the kind's Collision, which
 * disposes it, and announces the weapon.
 */
using System;
using Game.Engine;
using Game.Interface;
using Game.Math;
using System.Drawing;
using Game.Geometry;
using Game.GameLogic.Objects.PowerUps;

namespace Game.GameLogic.Objects
{
    public class WeaponPowerUp : PowerUp
    {
        private static Mesh _StaticMesh = null;
        public static Mesh StaticMesh
        {
            // The mesh and the texture are created on first access and shared by all weapon
            // pickups.
            get { return _StaticMesh == null ? _StaticMesh = Meshes.CreateDoubleQuad("mesh.doublequad") : _StaticMesh; }
        }
        private static Texture _StaticTexture = null;
        public static Texture StaticTexture 
        { 
            get { 
                return _StaticTexture == null ? _StaticTexture = Texture.Load("media\\ui_hud.png") : _StaticTexture; } 
        }
        private static Func<GameLogicState, Weapon>[] _WeaponVariation = null;
        public static Func<GameLogicState, Weapon>[] WeaponVariation { 
            get {
                // These are factories, not weapons, so each pickup gets a fresh weapon bound to
                // the given state's player.
                if (_WeaponVariation == null)
                    _WeaponVariation = new Func<GameLogicState, Weapon>[]{
                            gl=>{return new Game.GameLogic.Objects.Weapons.Pistol(gl);},
                            gl=>{return new Game.GameLogic.Objects.Weapons.Rifle(gl);},
                            gl=>{return new Game.GameLogic.Objects.Weapons.Shotgun(gl);},
                            gl=>{return new Game.GameLogic.Objects.Weapons.Cannon(gl);},
                        };
                return _WeaponVariation;
            } 
        }
        public WeaponPowerUp(GameLogicState _gl)
            : base(_gl)
        {

            this.Model.Mesh = StaticMesh;
            // NextDouble is below 1, so the index is 0 to 3; the modulo keeps it in range anyway.
            this.Kind = new WeaponPowerUpKind { Weapon = WeaponVariation[(int)(rand.NextDouble() * WeaponVariation.Length)%WeaponVariation.Length](_gl) };
            this.Model.SetTexture("g_Texture", StaticTexture);

            // Pixel values are divided by 1024, so the Cannon's rectangle (794, 290, 223, 131)
            // becomes about (0.775, 0.283, 0.218, 0.128).
            this.Model.SetShaderParam("g_TextureRectX", this.Kind.Style.TextureRect.X / 1024);
            this.Model.SetShaderParam("g_TextureRectY", this.Kind.Style.TextureRect.Y / 1024);
            this.Model.SetShaderParam("g_TextureRectW", this.Kind.Style.TextureRect.Width / 1024);
            this.Model.SetShaderParam("g_TextureRectH", this.Kind.Style.TextureRect.Height / 1024);
        }

        ~WeaponPowerUp()
        {
            this.Dispose();
        }

        static Random rand = new Random();
        protected override void Update(double time, double timeElapsed)
        {
            // After Collision disposes the pickup, this check stops later frames from picking it
            // up again.
            if (this.IsDisposed)
                return;
            this.Model.Rotation += Vector3.UnitY * .4f * (float)timeElapsed;
            this.Model.Rotation += Vector3.UnitX * .7f * (float)timeElapsed;
            if (((this.GameLogicState.Player.Position.GetXZ() - this.Position.GetXZ()).Length() < .7f))
            {
                this.Kind.Collision(this, this.GameLogicState.Player, this.GameLogicState);
                this.GameLogicState.Ui.Splash.Show(1.5, "Weapon: '" + this.Kind.Name + "'", Color.Violet);
                this.GameLogicState.Ui.Log.Show("Picked up Weapon( " + this.Kind.Name + " )");
            }

        }
    }
}
