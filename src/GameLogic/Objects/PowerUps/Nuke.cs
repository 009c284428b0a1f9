/*
 * Kills every enemy within a type-dependent radius of a picked-up nuke item, measured on the XZ
 * plane, and spawns a short-lived explosion effect there. The explosion plays a shared sound and
 * registers its Update and Commit callbacks with the engine's resource lists. Commit drives a
 * point light that fades out over 4 seconds. Update removes the callbacks and frees the light once
 * 4 seconds of frame time have passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Game.Math;
using Game.Interface;

namespace Game.GameLogic.Objects.PowerUps
{
    public class Nuke : IPowerUpKind
    {
        public class NukeExplosion
        {
            bool _IsDisposed;
            public GameLogicState GameLogicState { get; set; }
            public Light Light { get; private set; }
            public double StartTime { get; set; }
            public Vector3 Position { get; set; }
            public float Range { get; set; }


            /// <summary>
            /// Loaded from disk on first access and then shared by every explosion.
            /// </summary>
            static Sound _StaticSound;
            public static Sound StaticSound
            {
                get
                {
                    if (_StaticSound == null)
                        _StaticSound = Sound.LoadFromFile("media\\sound_nuke.wav");
                    return _StaticSound;
                }
            }

            public NukeExplosion(GameLogicState _gl, Vector3 pos, double starttime, float rng)
            {
                this.Range = rng;
                this.Position = pos;
                this.StartTime = starttime;
                this.GameLogicState = _gl;
                Light = new Light();

                StaticSound.Play();

                Resources.Update.Add(Update);
                Resources.Commit.Add(Commit);
            }

            ~NukeExplosion()
            {
                Dispose();
            }

            public bool IsDisposed
            {
                get { return _IsDisposed; }
                private set { _IsDisposed = value; }
            }

            /// <summary>
            /// Any exception from unregistering the callbacks is ignored, so the light is still
            /// released and the flag still set; the finalizer runs this same path.
            /// </summary>
            void Dispose()
            {
                if (IsDisposed)
                    return;

                try
                {
                    Resources.Update.Remove(Update);
                    Resources.Commit.Remove(Commit);
                }
                catch { }
                if (Light != null)
                {
                    Light.Dispose();
                    Light = null;
                }
                IsDisposed = true;
            }

            void Update(double time, double timeElapsed)
            {
                if (IsDisposed)
                    return;
                if (time - StartTime > 4)
                    Dispose();
            }

            private void Commit()
            {
                // The clock read here can pass the 4 seconds before Update, on frame time, disposes.
                if (IsDisposed || Engine.Time.GetCurrentTime() - StartTime >= 4)
                    return;
                // The fade factor is 1 minus elapsed/4. At 1 second it is 0.75, so the diffuse
                // colour is LightYellow scaled by 0.75. With Range 10, Attenuation0 is 0.05 / 7.5,
                // about 0.0067. The early return at 4 seconds keeps the factor above zero, so
                // these divisions never divide by zero.
                Light.Data = new Light.LightData
                {
                    Type = Light.LightDataType.PointLight,
                    Ambient = Vector4.Zero,
                    Specular = Color.White.ToVector4(),
                    Diffuse = (Color.LightYellow.ToVector4() * (float)(1.0 - (Engine.Time.GetCurrentTime() - StartTime) / 4.0)),
                    Direction = new Vector3(1, 1, 1),
                    Position = this.Position + new Vector3(0, 1, 0),
                    Range = Range,
                    Attenuation0 = 0.05f / (Range * (float)(1.0 - (Engine.Time.GetCurrentTime() - StartTime) / 4.0)),
                    Attenuation1 = 0.01f / (Range * (float)(1.0 - (Engine.Time.GetCurrentTime() - StartTime) / 4.0)),
                    Attenuation2 = 0.001f / (Range * (float)(1.0 - (Engine.Time.GetCurrentTime() - StartTime) / 4.0)),
                };
                Light.Commit();
            }
        }

        public enum NukeType
        {
            MiniNuke,
            Nuke,
            BigNuke
        }
        public double Timeout
        {
            get { return 15.0; }
        }

        public string Name
        {
            get
            {
                switch (Type)
                {
                    case NukeType.MiniNuke: return "Mini Nuke";
                    case NukeType.Nuke: return "Nuke";
                    case NukeType.BigNuke: return "Nuclear Genocide";
                    default: return string.Empty;
                }
            }
        }

        public NukeType Type
        {
            get;
            set;
        }

        PowerUpStyle _Style = new PowerUpStyle
        {
            LightColorSpecular = Color.Yellow.ToVector4(),
            LightColorDiffuse = Color.Yellow.ToVector4(),
            TextureRect = new RectangleF(2, 1, 1, 1),
        };
        public PowerUpStyle Style
        {
            get { return _Style; }
        }

        /// <summary>
        /// Kill radius and light range: 5 for MiniNuke, 10 for Nuke, 25 for BigNuke, and 1 for any
        /// other value.
        /// </summary>
        public float Range
        {
            get
            {
                switch (Type)
                {
                    case NukeType.MiniNuke: return 5;
                    case NukeType.Nuke: return 10;
                    case NukeType.BigNuke: return 25;
                    default: return 1;
                }
            }
        }


        #region IPowerUpKind Members

        public void Collision(PowerUp src, Player player, GameLogicState gl)
        {
            // Works on a snapshot array of the enemies rather than the live collection. Only
            // enemies strictly closer than Range die, and the power-up's kind is passed as what
            // killed them. Height is ignored: an enemy 4 units away in X and 3 in Z has distance
            // 5, so a MiniNuke does not kill it.
            gl.Enemys.ToArray().Select(e => new { Enemy = e, Distance = (src.Position.GetXZ() - e.Value.Model.Position.GetXZ()).Length() })
                .Where(e => e.Distance < Range)
                .ForEach(a => a.Enemy.Value.Die(Engine.Time.GetCurrentTime(), src.Kind));
            // The explosion is not stored here; it runs through the callbacks its constructor
            // registers.
            new NukeExplosion(gl, src.Position, Engine.Time.GetCurrentTime(), this.Range);
            src.Dispose();
            
        }

        #endregion
    }
}
