/*
 * A projectile fired from a weapon. The constructor registers its Update and Commit with the
 * shared Resources lists; Update moves it along Direction, retires it past the weapon's range and
 * damages nearby enemies nearest first, and Commit refreshes a point light whose brightness and
 * reach follow the remaining energy. The sound and shader are shared by all bullets and loaded on
 * first use, and the mesh is borrowed from Player. Dispose unregisters the callbacks, frees the
 * model and light and returns the id to the shared IdCache.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using Game.Math;
using Game.Interface;
using Game.Engine;

namespace Game.GameLogic.Objects
{
    public class Bullet
    {
        // Static
        static Random rand = new Random();
        /// <summary>
        /// Shared id pool; an id is taken in the constructor and handed back in Dispose.
        /// </summary>
        static IdCache _IdCache = new IdCache();
        public static IdCache IdCache
        {
            get
            {
                return _IdCache;
            }
        }
        static Sound _StaticSound = null;
        public static Sound StaticSound
        {
            get
            {
                if (_StaticSound == null)
                {
                    _StaticSound = Sound.LoadFromFile("media\\sound_explosion.wav");
                }
                return _StaticSound;
            }
        }
        static Shader _StaticShader = null;
        public static Shader StaticShader
        {
            get
            {
                if (_StaticShader == null)
                {
                    _StaticShader = Shader.Load("shaders\\obj_bullet.fx");
                }
                return _StaticShader;
            }
        }
        /// <summary>
        /// Bullets reuse the player's mesh rather than loading their own.
        /// </summary>
        public static Mesh StaticMesh
        {
            get
            {
                return Player.StaticMesh;
            }
        }

        // Properties
        public ulong Id
        {
            get;
            private set;
        }
        public Model Model
        {
            get;
            set;
        }
        public GameLogicState GameLogicState
        {
            get;
            set;
        }
        public Vector3 Scale
        {
            get
            {
                return Model.Scale;
            }
            set
            {
                Model.Scale = value;
            }
        }
        public Vector3 OldPosition
        {
            get;
            set;
        }
        public Vector3 Position
        {
            get
            {
                // After Dispose the model is null, so the position reads as zero.
                if (Model == null)
                    return Vector3.Zero;
                return Model.Position;
            }
            set
            {
                // Each set keeps the previous position in OldPosition.
                OldPosition = Model.Position;
                Model.Position = value;
            }
        }
        Vector3 _Direction;
        public Vector3 Direction
        {
            get
            {
                return _Direction;
            }
            set
            {
                _Direction = value;
                // Turns the XZ direction into a Y rotation of atan2(1,0) − atan2(Z,X) = π/2 −
                // atan2(Z,X): direction (0,0,1) gives 0 and (1,0,0) gives π/2, so the unrotated
                // model points along +Z.
                Model.Rotation = new Vector3(0, -(float)(System.Math.Atan2(value.Z, value.X) - System.Math.Atan2(1, 0)), 0);
            }
        }
        float _Speed = 1.0f;
        public float Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
            }
        }
        float _DistancePassed;
        public float DistancePassed
        {
            get
            {
                return _DistancePassed;
            }
            set
            {
                _DistancePassed = value;
            }
        }
        float _Energy;
        public float Energy
        {
            get
            {
                return _Energy;
            }
            set
            {
                _Energy = value;
            }
        }
        Weapon _SrcWeapon;
        public Weapon SrcWeapon
        {
            get
            {
                return _SrcWeapon;
            }
            set
            {
                _SrcWeapon = value;
            }
        }

        // Effects
        public Light Light
        {
            get;
            private set;
        }

        // Ctor and Dtor
        public Bullet(GameLogicState _gl, Weapon _w, bool makesound)
        {
            GameLogicState = _gl;
            Id = IdCache.GetNextId();

            Model = new Model() { Mesh = StaticMesh, Shader = StaticShader, Position = Vector3.Zero, Color = Color.Aquamarine };
            Model.SetShaderParam("g_WriteToPpTarget", false);
            OldPosition = Vector3.Zero;

            // Energy both absorbs damage in Hit and scales the light in Commit; 0.5 gives a light
            // range of 5.
            Energy = 0.5f;
            Speed = 1.0f;

            SrcWeapon = _w;

            Light = new Light();

            if (makesound)
                StaticSound.Play();

            // These registrations are what make the bullet move and light up each frame; Dispose
            // removes both.
            Resources.Update.Add(Update);
            Resources.Commit.Add(Commit);
        }
        ~Bullet()
        {
            Dispose();
        }

        // Disposing
        public bool IsDisposed
        {
            get
            {
                return _IsDisposed;
            }
            private set
            {
                _IsDisposed = value;
            }
        }
        bool _IsDisposed = false;
        public void Dispose()
        {
            if (IsDisposed)
                return;

            // Failures while leaving the player's bullet list or the resource lists are swallowed
            // so the rest of the teardown still runs.
            try
            {
                if (GameLogicState != null && GameLogicState.Player != null && GameLogicState.Player.Bullets != null)
                    GameLogicState.Player.Bullets.Remove(Id);
            }
            catch
            { }

            try
            {
                Resources.Update.Remove(Update);
                Resources.Commit.Remove(Commit);
            }
            catch
            { }

            if (Model != null)
            {
                Model.Dispose();
                Model = null;
            }
            if (Light != null)
            {
                Light.Dispose();
                Light = null;
            }

            // Hands the id back to the pool for reuse.
            IdCache.UnuseId(Id);
            IsDisposed = true;
        }

        // Gamelogic
        void Update(double time, double timeElapsed)
        {
            if (IsDisposed)
                return;

            // Movement
            var distance = (Direction * (float)timeElapsed * Speed);
            // Distance accumulates every frame and the range check follows the move, so the last
            // step may pass MaximumRange before the bullet is removed.
            DistancePassed += distance.Length();
            Position += distance;
            if (DistancePassed > SrcWeapon.MaximumRange)
            {
                // Disposing here removes this callback from Resources.Update; GameLogicState
                // iterates a copy, so the running loop is unaffected.
                Dispose();
                return;
            }

            // Distances are measured in the XZ plane only, and every enemy within HitDistance is
            // hit in order of distance until the energy runs out.
            this.GameLogicState.Enemys.Select(e => new { Enemy = e.Value, Distance = (e.Value.Model.Position.GetXZ() - Position.GetXZ()).Length() }).Where(e => e.Distance < SrcWeapon.HitDistance).OrderBy(e => e.Distance).ForEach(e =>
            {
                Hit(time, e.Enemy, SrcWeapon);
            });
        }
        void Hit(double time, Enemy e, Weapon w)
        {
            // Once an earlier hit in the same Update has disposed the bullet, later hits return
            // here.
            if (IsDisposed)
                return;

            // DoDamage receives the remaining energy and returns what is left; zero or less
            // retires the bullet.
            Energy = e.DoDamage(time, Energy, w);
            if (Energy <= 0.0f)
                Dispose();
        }
        void Commit()
        {
            if (IsDisposed)
                return;

            // Light strength tracks energy: Diffuse is the weapon colour times Energy·0.5 and
            // Range is 10·Energy, so a fresh 0.5 bullet lights 5 units at a quarter of the colour,
            // placed 1 unit above the model.
            Light.Data = new Light.LightData()
            {
                Type = Light.LightDataType.PointLight,
                Ambient = SrcWeapon.BulletAmbientColor.ToVector4(),
                Specular = SrcWeapon.BulletSpecularColor.ToVector4(),
                Diffuse = SrcWeapon.BulletDiffuseColor.ToVector4() * Energy * 0.5f,
                Direction = new Vector3(1.0f, 1.0f, 1.0f),
                Position = Model.Position + new Vector3(0, 1.0f, 0),
                Range = 10.0f * Energy,
                Attenuation0 = 0.3f,
                Attenuation1 = 0.7f,
                Attenuation2 = 0.8f,
                CalculateShadowVolumes = false,
            };
            Light.Commit();
        }
    }
}
