/*
 * A collectible pickup that spins in place, glows with a pulsing blue point light and expires
 * after its kind's timeout. The constructor draws a kind at random from a weighted table, takes an
 * id from a shared cache, builds a model on lazily loaded shared mesh, shader and texture, and
 * registers Update and Commit with the engine's per-frame lists. Update drives rotation, blinking,
 * expiry and the pickup test, handing the effect to the kind's Collision when the player comes
 * within reach. Commit rebuilds the light each frame, and Dispose undoes each registration and
 * returns the id, with later calls doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Game.Interface;
using Game.Math;
using Game.Engine;
using Game.Geometry;
using Game.GameLogic.Objects.PowerUps;

namespace Game.GameLogic.Objects
{
    public class PowerUp
    {
        #region statics

        /// <summary>
        /// Shared by all power-ups: an id is taken in the constructor and handed back in Dispose,
        /// and the same id is the key used to remove the power-up from GameLogicState.PowerUps.
        /// </summary>
        static IdCache _IdCache = new IdCache();
        static Shader _StaticShader = null;
        static Mesh _StaticMesh = null;
        static Texture _StaticTexture = null;

        public static IdCache IdCache
        {
            get { return _IdCache; }
        }

        public static Shader StaticShader
        {
            get
            {
                // Loaded on first access and then reused, so every power-up model shares one
                // shader, and likewise one mesh and one texture below.
                if (_StaticShader == null)
                    _StaticShader = Shader.Load("shaders\\obj_powerup.fx");
                return _StaticShader;
            }
        }

        public static Mesh StaticMesh
        {

            get
            {
                if (_StaticMesh == null)
                    _StaticMesh = Meshes.CreateDoubleCircle(30, "mesh.doublecircle(30)");
                return _StaticMesh;
            }

        }

        public static Texture StaticTexture
        {
            get
            {
                if (_StaticTexture == null)
                    _StaticTexture = Texture.Load("media\\obj_powerups.png");
                return _StaticTexture;
            }
        }


        #endregion

        #region probability static

        static Random rand = new Random();
        /// <summary>
        /// Pairs a kind with an integer weight; the weight becomes the number of slots the kind
        /// fills in the draw table.
        /// </summary>
        protected class PowerUpKindOccurrence
        {
            #region staticdata

            static IPowerUpKind[] _Variety;
            protected static IPowerUpKind[] Variety
            {
                get
                {
                    if(_Variety == null)
                    {
                        // The weights sum to 140, so a weight-10 kind such as Health is drawn with
                        // chance 10/140 (about 7.1%), and a weight-1 kind such as the 5000-XP
                        // Points or the x5 multiplier with 1/140. Each Kind object is created once
                        // here and shared by every power-up that draws it, so any state kept
                        // inside a kind is shared too.
                        PowerUpKindOccurrence[] varieties = new PowerUpKindOccurrence[]{
                            new PowerUpKindOccurrence{Kind = new Invincible(), Probability = 10}, //shield
                            new PowerUpKindOccurrence{Kind = new Firebolt(), Probability = 10}, //firebolt
                            new PowerUpKindOccurrence{Kind = new Energy(), Probability = 10}, //energy
                            new PowerUpKindOccurrence{Kind = new Health(), Probability = 10}, //health
                            new PowerUpKindOccurrence{Kind = new PowerUps.Nuke(){Type = PowerUps.Nuke.NukeType.MiniNuke}, Probability = 3}, //mini nuke
                            new PowerUpKindOccurrence{Kind = new PowerUps.Nuke(){Type = PowerUps.Nuke.NukeType.Nuke}, Probability = 5}, //nuke
                            new PowerUpKindOccurrence{Kind = new PowerUps.Nuke(){Type = PowerUps.Nuke.NukeType.BigNuke}, Probability = 2}, //big nuke
                            new PowerUpKindOccurrence{Kind = new Freeze(), Probability = 10}, //freeze
                            new PowerUpKindOccurrence{Kind = new Points(){XP = 500}, Probability = 4}, //minixp
                            new PowerUpKindOccurrence{Kind = new Points(){XP = 1000}, Probability = 3}, //xp
                            new PowerUpKindOccurrence{Kind = new Points(){XP = 3000}, Probability = 2}, //megaxp
                            new PowerUpKindOccurrence{Kind = new Points(){XP = 5000}, Probability = 1}, //gigaxp
                            new PowerUpKindOccurrence{Kind = new PointsMultiplier(){Multiplier = 2}, Probability = 4}, //x2
                            new PowerUpKindOccurrence{Kind = new PointsMultiplier(){Multiplier = 3}, Probability = 3}, //x3
                            new PowerUpKindOccurrence{Kind = new PointsMultiplier(){Multiplier = 4}, Probability = 2}, //x4
                            new PowerUpKindOccurrence{Kind = new PointsMultiplier(){Multiplier = 5}, Probability = 1}, //x5
                            new PowerUpKindOccurrence{Kind = new Inflames(), Probability = 10}, //inflames
                            new PowerUpKindOccurrence{Kind = new BulletTime(), Probability = 10}, //bullettime
                            new PowerUpKindOccurrence{Kind = new Slowdown(), Probability = 10}, //slowdown
                            new PowerUpKindOccurrence{Kind = new Speed(), Probability = 10}, //speed
                            new PowerUpKindOccurrence{Kind = new Vampirism(), Probability = 10}, //vamp
                            new PowerUpKindOccurrence{Kind = new EnergyLeech(), Probability = 10}, //leech
                        };
                        // The table is built on the first call only; later calls return the cached
                        // array.
                        _Variety = ComputedVaritey(varieties);
                    }
                    return _Variety;
                }
            }

            /// <summary>
            /// Expands weights into a flat array where each kind appears Probability times in list
            /// order, e.g. weights 3 and 2 give [A, A, A, B, B]. A zero weight leaves the kind out,
            /// and an empty or all-zero list yields an empty array.
            /// </summary>
            protected static IPowerUpKind[] ComputedVaritey(PowerUpKindOccurrence[] l)
            {
                IPowerUpKind[] v = new IPowerUpKind[l.Select(v1 => v1.Probability).Sum()];
                int offset = 0;
                for (int i = 0; i < l.Length; i++)
                {
                    for (int j = 0; j < l[i].Probability; j++)
                    {
                        v[offset] = l[i].Kind;
                        offset += 1;
                    }
                }
                return v;
            }

            #endregion

            public static IPowerUpKind GetPowerUp()
            {
                // Random.Next() is never negative, so the modulo gives an index from 0 to Length -
                // 1, with each slot standing for one unit of weight.
                return Variety[rand.Next() % Variety.Length];
            }

            public IPowerUpKind Kind { get; set; }
            public int Probability { get; set; }
        }

        #endregion

        ulong _Id;
        Model _Model;
        IPowerUpKind _Kind;
        Light _Light;
        Vector3 _Direction;
        /// <summary>
        /// Creation time; together with Kind.Timeout it fixes when the power-up starts blinking and
        /// when it expires.
        /// </summary>
        double _StartTime;
        bool _IsDisposed;

        #region properties

        public ulong Id { get { return _Id; } private set { _Id = value; } }
        public Model Model { get { return _Model; } set { _Model = value; } }
        public GameLogicState GameLogicState { get; set; }
        public IPowerUpKind Kind { get { return _Kind; } set { _Kind = value; } }
        public Light Light { get { return _Light; } private set { _Light = value; } }
        /// <summary>
        /// Scale and Position forward to the model, so they are only usable before Dispose sets
        /// Model to null.
        /// </summary>
        public Vector3 Scale { get { return Model.Scale; } set { Model.Scale = value; } }
        public Vector3 Position { get { return Model.Position; } set { Model.Position = value; } }
        public Vector3 Direction { get { return _Direction; } set { _Direction = value; } }
        public double StartTime { get { return _StartTime; } private set { _StartTime = value; } }

        #endregion

        #region ctor/dtor

        public PowerUp(GameLogicState _gl)
        {
            GameLogicState = _gl;
            Id = IdCache.GetNextId();
            Model = new Model
            {
                Mesh = StaticMesh,
                Shader = StaticShader,
                Position = Vector3.Zero,
                Scale = Vector3.One * 1.5f,
                Color = Color.Pink,
            };
            // The same start time feeds the shader's death time below and the expiry test in
            // Update.
            StartTime = Time.GetCurrentTime();
            Light = new Light();
            // Kind has to be set before the shader parameters below, which read its style and
            // timeout.
            Kind = PowerUpKindOccurrence.GetPowerUp();

            Model.SetTexture("g_Texture", StaticTexture);
            // The style's texture rect is given in whole cells and divided by 8 into shader units,
            // so Health's cell (0, 1, 1, 1) becomes X 0, Y 0.125, W 0.125, H 0.125.
            Model.SetShaderParam("g_TextureRectX", Kind.Style.TextureRect.X / 8.0f);
            Model.SetShaderParam("g_TextureRectY", Kind.Style.TextureRect.Y / 8.0f);
            Model.SetShaderParam("g_TextureRectW", Kind.Style.TextureRect.Width / 8.0f);
            Model.SetShaderParam("g_TextureRectH", Kind.Style.TextureRect.Height / 8.0f);
            // Absolute expiry time, e.g. StartTime 100 with a timeout of 15 gives 115; blinking
            // stays off until Update turns it on.
            Model.SetShaderParam("g_DeathTime", (float)(StartTime + Kind.Timeout));
            Model.SetShaderParam("g_BlinkingActive", false);

            // From here the engine calls Update and Commit every frame until Dispose removes them.
            Resources.Update.Add(Update);
            Resources.Commit.Add(Commit);
        }

        ~PowerUp()
        {
            // Runs Dispose when the object is collected without an explicit call; the IsDisposed
            // guard turns a second call into a no-op.
            Dispose();
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _IsDisposed; }
            private set { _IsDisposed = value; }
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            try
            {
                // Any exception while leaving the game's table or unregistering is swallowed, so
                // the model, light and id are still released.
                if (GameLogicState != null && GameLogicState.PowerUps != null)
                    GameLogicState.PowerUps.Remove(Id);
            }
            catch { }

            try
            {
                Resources.Update.Remove(Update);
                Resources.Commit.Remove(Commit);
            }
            catch { }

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

            // The id goes back to the cache after the table entry keyed by it is gone, and
            // IsDisposed is set last.
            IdCache.UnuseId(Id);
            IsDisposed = true;
        }

        #endregion

        #region timed procedures

        protected virtual void Update(double time, double timeElapsed)
        {
            // Returns early once disposed, since Model and Light are null by then.
            if (IsDisposed)
                return;

            // Spins about Y at 0.4 and about X at 0.7 per unit of elapsed time, so the spin rate
            // does not depend on the frame rate.
            Model.Rotation += Vector3.UnitY * 0.4f * (float)timeElapsed;
            Model.Rotation += Vector3.UnitX * 0.7f * (float)timeElapsed;

            // The remaining time is StartTime + Timeout - time: with StartTime 100 and timeout 15,
            // at time 111 it is 4, so blinking starts, and past 115 it is negative, so the
            // power-up disposes itself and skips the pickup test.
            if (StartTime + Kind.Timeout - time < 0)
            {
                Dispose();
                return;
            }
            else if (StartTime + Kind.Timeout - time < 5)
                Model.SetShaderParam("g_BlinkingActive", true);

            // The pickup test ignores Y and needs a distance below 0.7. Collision decides the
            // effect; the kinds shown also dispose the power-up there, so later Update calls
            // return early, while Kind stays readable for the messages below.
            if ((GameLogicState.Player.Position.GetXZ() - Position.GetXZ()).Length() < 0.7f)
            {
                Kind.Collision(this, GameLogicState.Player, GameLogicState);
                GameLogicState.Ui.Splash.Show(1.5, "Powerup: '" + Kind.Name + "'", Color.Violet);
                GameLogicState.Ui.Log.Show("Picked up Powerup( " + Kind.Name + " )");
            }
        }

        protected virtual void Commit()
        {
            if (IsDisposed)
                return;

            // Oscillates between 0.5 and 1.0 with the current time, and is 0.75 when the sine is
            // 0.
            float pulseFactor = 0.5f + 0.25f * ((float)System.Math.Sin(Time.GetCurrentTime()) + 1);
            // The light sits 3 above the model; its range scales with the pulse (10 to 20) and
            // each attenuation term is divided by it, so at pulse 0.5 the constant term doubles
            // from 0.1 to 0.2.
            Light.Data = new Light.LightData
            {
                Type = Light.LightDataType.PointLight,
                Ambient = Vector4.Zero,
                Specular = Color.LightBlue.ToVector4(),
                Diffuse = Color.Blue.ToVector4() * pulseFactor,
                Direction = new Vector3(1, 1, 1),
                Position = Model.Position + new Vector3(0.0f, 3.0f, 0.0f),
                Range = 20.0f * pulseFactor,
                Attenuation0 = 0.1f / pulseFactor,
                Attenuation1 = 0.15f / pulseFactor,
                Attenuation2 = 0.080000006f / pulseFactor,
            };
            // Pushes the rebuilt light data to the engine each frame.
            Light.Commit();
        }

        #endregion
    }
}
