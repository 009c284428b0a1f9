/*
 * Implements an enemy that chases the player, takes damage, dies with rewards and removes itself
 * from the shared game state. Once IsSpawned is set, Update applies the step chosen on the
 * previous frame and computes a new smoothed heading, HandleCollision can cancel that pending
 * step, and Commit rescales speed and color from health. DoDamage calls Die when health drops
 * below zero, and Die moves the enemy from Enemys to DeadEnemys, credits points and may drop
 * power-ups. After 1.6 time units dead, Update calls Dispose, which unregisters everything and
 * returns the Id to the shared IdCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Math;
using Game.Interface;
using Game.Engine;
using Game.GameLogic.Objects;
using System.Drawing;

namespace Game.GameLogic.Objects
{
    public class Enemy : ICollidableObject, IComparable, IComparable<Enemy>
    {
        /// <summary>
        /// Shared by all enemies; Dispose hands each Id back to it through UnuseId.
        /// </summary>
        private static IdCache _IdCache = new IdCache();
        public static IdCache IdCache { get { return _IdCache; } }
        private static Shader _StaticShader = null;
        public static Shader StaticShader
        {
            // Loaded on first access and then shared by every enemy; the dying variant below works
            // the same way and is swapped in by Die.
            get {
                if (_StaticShader == null)
                    _StaticShader = Shader.Load("shaders\\obj_blob.fx");
                return _StaticShader; 
            }
        }
        private static Shader _StaticShaderDead = null;
        public static Shader StaticShaderDead
        {
            get
            {
                if (_StaticShaderDead == null)
                    _StaticShaderDead = Shader.Load("shaders\\obj_blob_die.fx");
                return _StaticShaderDead;
            }
        }

        /// <summary>
        /// Enemies reuse the player's meshes instead of loading their own.
        /// </summary>
        public static Mesh StaticMesh { get { return Player.StaticMesh; } }
        public static Mesh StaticShadowMesh { get { return Player.StaticShadowMesh; } }

        /// <summary>
        /// Gets a unique identitifier for this instance
        /// </summary>
        /// <value>An int value which is unique for each instance.</value>
        public ulong Id { get; private set; }

        /// <summary>
        /// The Model to display this instance with.
        /// </summary>
        /// <value>The instances 3d Model.</value>
        public Model Model { get; private set; }

        public GameLogicState GameLogicState { get; private set; }
        public float Speed { get; set; }
        public float MaxSpeed { get; set; }
        public float Health { get; set; }
        public float MaxHealth { get; set; }
        public int Points { get; set; }
        /// <summary>
        /// Until this is set, Update and Commit return at once, so an unspawned enemy neither moves
        /// nor changes color.
        /// </summary>
        public bool IsSpawned { get; set; }
        /// <summary>
        /// Position on prev frame
        /// </summary>
        public Vector3 OldPosition {get; set;}
        /// <summary>
        /// Position on current frame
        /// </summary>
        public Vector3 Position
        {
            get
            {
                // Model is null after Dispose, so reads then yield the origin instead of throwing.
                if (Model == null)
                    return Vector3.Zero;
                return Model.Position; 
            }
            set
            {
                this.Model.Position = value;
                // OldPosition is set to the new position, so a direct placement leaves no
                // difference from the previous frame.
                this.OldPosition = Model.Position;
            }
        }


        //Object self collision handling
        public SortedDictionary<ICollidableObject, bool> CollidingObjects { get; set; }
        public bool IsCollisionHandled { get; set; }
        /// <summary>
        /// Step length applied at the start of the next Update; Update recomputes it as Speed * 1.5
        /// * timeElapsed.
        /// </summary>
        private float _CurrentMovingDistance = 1.0f;
        public float CurrentMovingDistance { get { return _CurrentMovingDistance; } set { _CurrentMovingDistance = value; } }
        private Vector3 _CurrentMovingDirection = Vector3.Zero;
        public Vector3 CurrentMovingDirection { get { return _CurrentMovingDirection; } set { _CurrentMovingDirection = value; } }

        /// <summary>
        /// A counter rather than a flag, so overlapping freeze effects stack: two increments need
        /// two decrements before IsFrozen turns false.
        /// </summary>
        private uint _Freeze = 0;
        public uint Freeze
        {
            get
            {
                return this._Freeze;
            }
            set
            {
                this._Freeze = value;
            }
        }
        public bool IsFrozen
        {
            get
            {
                return this.Freeze != 0;
            }
        }
        private uint _SlowDown = 0;
        public uint SlowDown
        {
            get
            {
                return this._SlowDown;
            }
            set
            {
                this._SlowDown = value;
            }
        }
        public bool IsSlowedDown
        {
            get
            {
                return this._SlowDown != 0;
            }
        }
        /// <summary>
        /// One generator shared by all enemies, used for the starting speed and for the positions
        /// and choices of power-up drops.
        /// </summary>
        static Random rand = new Random();
        public bool SpawnPowerUp { get; set; }

        public bool IsDead { get; set; }
        public double DieTime { get; set; }
        public Enemy(GameLogicState _gl)
        {
            this.IsDead = false;
            this.SpawnPowerUp = false;
            MaxHealth = Health = 1;
            this.GameLogicState = _gl;
            this.Id = Enemy.IdCache.GetNextId();
            // Gives a speed in [0.5, 1.0); MaxSpeed keeps it so that Commit can scale Speed down
            // by health.
            this.MaxSpeed = this.Speed = 0.5f + 0.5f*(float)rand.NextDouble();
            Points = 10;
            IsSpawned = false;
            // Model.Speed starts at four times Speed, but once the enemy is spawned Commit
            // overwrites it with Speed every frame.
            Model = new Model
            {
                Mesh = Enemy.StaticMesh,
                ShadowMesh = Enemy.StaticShadowMesh,
                Shader = Enemy.StaticShader,
                Position = Vector3.Zero,
                Color = Color.Green,
                Speed = this.Speed * 4,
                CalculateShadow = true,
                RenderEdgeGlow = false
            };
            this.CollidingObjects = new SortedDictionary<ICollidableObject, bool>();
            // Both callbacks are registered from construction on and are removed only in Dispose.
            Resources.Update.Add(this.Update);//attach update to mainloops
            Resources.Commit.Add(this.Commit);
        }
        ~Enemy()
        {
            // Runs the same cleanup as an explicit Dispose; the IsDisposed check makes a second
            // run do nothing.
            this.Dispose();
        }

        private bool _IsDisposed = false;
        public bool IsDisposed
        {
            get
            {
                return _IsDisposed;
            }
            private set
            {
                this._IsDisposed = value;
            }
        }
        public void Dispose()
        {
            if (this.IsDisposed)
                return;

            // Drops every reference the game state holds, so the enemy leaves the live and dead
            // lists and the quadtree, whichever it is in.
            if (this.GameLogicState != null)
            {
                if (this.GameLogicState.Enemys != null && this.GameLogicState.Enemys.ContainsKey(this.Id))
                {
                    this.GameLogicState.Enemys.Remove(this.Id);
                }
                if (this.GameLogicState.DeadEnemys != null && this.GameLogicState.DeadEnemys.ContainsKey(this.Id))
                {
                    this.GameLogicState.DeadEnemys.Remove(this.Id);
                }
                if (this.GameLogicState.Quadtree != null)
                {
                    this.GameLogicState.Quadtree.RemoveAttachedObject(this);
                }
            }
            if (this.CollidingObjects != null)
            {
                this.CollidingObjects.Clear();
            }
            // Errors while unregistering are swallowed so that the model and the Id are still
            // released.
            try
            {
                Resources.Update.Remove(this.Update);
                Resources.Commit.Remove(this.Commit);
            }
            catch
            {
            }

            if (Model != null)
            {
                Model.Dispose();
                Model = null;
            }

            // The Id is returned to the shared cache only after every collection keyed by it has
            // dropped this enemy.
            Enemy.IdCache.UnuseId(this.Id);
            this.IsDisposed = true;
        }
        event Action<double, object, Enemy> _Dying;
        public event Action<double, object, Enemy> Dying
        {
            // Subscribing and unsubscribing lock the instance, so handlers are added and removed
            // one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._Dying += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._Dying -= value; }
        }
        protected void OnDying(double time, object killingItem, Enemy self)
        {
            if(this._Dying != null)
                this._Dying(time, killingItem, self);
        }
        public void Die(double time, object killingItem)
        {
            if (this.IsDisposed)
                return;
            // Handlers run before IsDead and the dying shader are set, so they still see the enemy
            // as alive and in Enemys.
            this.OnDying(time, killingItem, this);
            this.IsDead = true;
            this.DieTime = time;
            this.Model.Shader = Enemy.StaticShaderDead;
            this.Model.SetShaderParam("g_DieTime", (float)this.DieTime - 0.4f);
            try
            {
                // Errors from this removal are swallowed so that the enemy is still recorded in
                // DeadEnemys under the same Id.
                this.GameLogicState.Enemys.Remove(this.Id);
            }
            catch { }
            this.GameLogicState.DeadEnemys.Add(this.Id, this);

            // Every kill is counted, including power-up kills, but the 100-kill milestone below is
            // checked only for other killers.
            this.GameLogicState.Player.KillCount += 1;

            // Kills by a power-up effect earn half points and never drop items; every other killer
            // takes the branch below.
            if (!(killingItem is IPowerUpKind))
            {
                // Direct weapon kills, other than those by the Firebolt attachment, stamp the time
                // on the weapon's player.
                if (killingItem is Weapon && !(killingItem is PowerUps.Firebolt.Attachment))
                {
                    Weapon w = killingItem as Weapon;
                    w.Player.EnemyDieTime = time;
                }
                // Drop power up

                if (this.SpawnPowerUp && time-this.GameLogicState.LastPowerUpSpawnTime > 5)
                {
                    PowerUp newPowerUp;
                    // The drop lands at a random offset of 0 to 3 on X and Z and 0.7 above the
                    // enemy; it needs SpawnPowerUp and more than 5 time units since the last drop
                    // of any kind.
                    Vector3 pos = new Vector3(this.Model.Position.X + (float)rand.NextDouble() * 3, this.Model.Position.Y + 0.7f, this.Model.Position.Z + (float)rand.NextDouble() * 3);
                    // Pushes the drop away from the player: exactly on the player it moves one
                    // unit in a random horizontal direction, and within 2 units it moves by twice
                    // its offset from the player, so 1 unit away becomes 3.
                    if (pos.GetXZ().Equals(this.GameLogicState.Player.Position.GetXZ()))
                    {
                        pos += Matrix.RotateY((float)(rand.NextDouble() * 2 * System.Math.PI)).Transform(Vector3.UnitX);
                    }
                    else if ((pos.GetXZ() - this.GameLogicState.Player.Position.GetXZ()).Length() < 2)
                    {
                        pos += (pos.GetXZ() - this.GameLogicState.Player.Position.GetXZ()).GetVector3FromXZ(0) * 2;
                    }
                    // A plain power-up is chosen with 40% chance, or always within 20 time units
                    // of the last weapon drop; otherwise a weapon drop is made.
                    if (rand.NextDouble() > 0.6 || time - this.GameLogicState.LastWeaponPowerUpSpawnTime < 20)
                    {
                        newPowerUp = new PowerUp(this.GameLogicState);
                        this.GameLogicState.LastPowerUpSpawnTime = (float)time;
                        newPowerUp.Position = pos;
                        this.GameLogicState.PowerUps.Add(newPowerUp.Id, newPowerUp);
                    }
                    else
                    {
                        WeaponPowerUp np = new WeaponPowerUp(this.GameLogicState);
                        // Rerolls until the offered weapon type differs from both equipped
                        // weapons; with four variations and at most two equipped types, at least
                        // two types remain.
                        while (np.Kind is WeaponPowerUpKind &&
                            (((WeaponPowerUpKind)np.Kind).Weapon.GetType().Equals(this.GameLogicState.Player.WeaponPrimary.GetType()) ||
                            ((WeaponPowerUpKind)np.Kind).Weapon.GetType().Equals(this.GameLogicState.Player.WeaponSecondary.GetType())
                            ))
                        {
                            np.Dispose();
                            np = new WeaponPowerUp(this.GameLogicState);
                        }
                        this.GameLogicState.LastPowerUpSpawnTime = (float)time;
                        // Weapon drops update both timestamps, so they also hold off plain drops
                        // for 5 time units.
                        this.GameLogicState.LastWeaponPowerUpSpawnTime = (float)time;
                        np.Position = pos;
                        this.GameLogicState.PowerUps.Add(np.Id, np);
                    }
                }

                // Points are scaled by the sum of both multipliers: 10 points with multipliers 2
                // and 1 give 30.
                this.GameLogicState.Player.Points += this.Points *
                    (this.GameLogicState.Player.PointMultiplicator +
                    this.GameLogicState.Player.PointMultiplicatorPowerUp);
                // At every hundredth kill the splash shows one '!' per hundred kills, so 200 kills
                // show two.
                if (this.GameLogicState.Player.KillCount % 100 == 0 && this.GameLogicState.Player.KillCount != 0)
                {
                    this.GameLogicState.Ui.Splash.Show(1, "Awesome" + new String('!', this.GameLogicState.Player.KillCount/100), Color.Blue);
                    // A bonus drop is made only for enemies not already marked to drop one, with a
                    // smaller 0 to 2 offset and the same 5-unit spacing.
                    if (!SpawnPowerUp && time - this.GameLogicState.LastPowerUpSpawnTime > 5)
                    {
                        PowerUp newPowerUp = new PowerUp(this.GameLogicState);
                        this.GameLogicState.LastPowerUpSpawnTime = (float)time;
                        newPowerUp.Position = new Vector3(this.Model.Position.X + (float)rand.NextDouble() * 2, this.Model.Position.Y + 0.7f, this.Model.Position.Z + (float)rand.NextDouble() * 2);
                        this.GameLogicState.PowerUps.Add(newPowerUp.Id, newPowerUp);
                    }
                }
            }
            else {
                // Integer division: 10 points give 5, and 11 also give 5.
                this.GameLogicState.Player.Points += this.Points / 2;
            }
        }
        /// <summary>
        /// Updates the object health.
        /// </summary>
        /// <param name="energy">Deducts given energy from object.</param>
        /// <returns>Returns how much energy "overkilled" this object.</returns>
        public float DoDamage(double time, float energy, Weapon w)
        {
            // A disposed enemy absorbs nothing and returns the full energy.
            if (this.IsDisposed)
                return energy;
            // Overkill is measured against 1.2 times the health before the hit: health 1 and
            // energy 2 return 0.8, while energy 1 returns -0.2.
            float overkillEnergy = energy - this.Health * 1.2f;
            Health -= energy;
            // Only strictly negative health kills, so a hit that leaves exactly 0 does not.
            if (Health < 0)
            {
                Die(time, w);
            }
            return overkillEnergy;
        }

        /// <summary>
        /// Smoothed heading kept between frames; it starts at zero, so the first blend normalizes
        /// to the direction toward the player.
        /// </summary>
        Vector3 LastDir = Vector3.Zero;
        private void Update(double time, double timeElapsed)
        {
            if (IsDisposed)
                return;
            if (!this.IsSpawned)
                return;

            // Keeps the model's opacity in step with the window's global setting, writing only
            // when it changes.
            if (Model.RenderOpacity != GameEngineWindow.RenderOpacity)
                Model.RenderOpacity = GameEngineWindow.RenderOpacity;
            Model.SetShaderParam("g_wTime", (float)time);
            if (this.IsDead == true)
            {
                // The corpse stays for 1.6 time units while the dying shader runs, then is
                // disposed.
                if (time - this.DieTime > 1.6f)
                {
                    this.Dispose();
                    return;
                }
            }
            else
            {
                // Frozen enemies skip both the move and the heading update and keep their pending
                // step for when they thaw.
                if (this.IsFrozen)
                    return;
                // Applies the step chosen on the previous frame, which HandleCollision may have
                // zeroed in the meantime.
                this.Model.Position += this.CurrentMovingDirection * this.CurrentMovingDistance;


                // Using the frame time as the blend weight turns faster at low frame rates: with
                // timeElapsed 0.1 the new heading is 10% toward the player, and at 1 it points
                // straight at the player.
                float lerpFactor = (float)timeElapsed;
                Vector3 prevDir = LastDir;
                Vector3 newDir = this.GameLogicState.Player.Model.Position - Model.Position;
                newDir = newDir.Normalize();
                Vector3 lerped = (prevDir * (1 - lerpFactor) + newDir * lerpFactor).Normalize();
                LastDir = lerped;

                // Distance is per frame: speed 0.5 over 0.02 time units gives 0.5 * 1.5 * 0.02 =
                // 0.015.
                this.CurrentMovingDistance = this.Speed * 1.5f * (float)timeElapsed;
                this.CurrentMovingDirection = lerped;
            }
        }
        //--->ICollidable
        public void HandleCollision(ICollidableObject other, double time)
        {
            // Only contacts between enemies are handled; of each pair, the one whose partner
            // already recorded it keeps moving, so the two do not both stall.
            if (other is Enemy)
            {
                if (other.CollidingObjects.ContainsKey(this) && other.CollidingObjects[this])
                    return;

                this.CollidingObjects[other] = true;
                // Zeroing the direction cancels the step the next Update would apply.
                CurrentMovingDirection = Vector3.Zero;
            }
        }
        //<---ICollidable

        private void Commit()
        {
            if (IsDisposed)
                return;
            if (!this.IsSpawned)
                return;

            if (Model != null)
            {
                // Speed falls linearly with health, down to half of MaxSpeed at zero health: half
                // health gives 75%.
                this.Speed = this.MaxSpeed * (0.5f + 0.5f * this.Health / this.MaxHealth);
                // Color uses absolute health, not the ratio, with each channel clamped to 0..255:
                // health 1 gives (0, 255, 50) and health 0.5 gives (127, 127, 50).
                Model.Color = Color.FromArgb(System.Math.Min(255, System.Math.Max(0, (int)(255 * (1 - this.Health)))), System.Math.Min(255, System.Math.Max(0, (int)(255 * Health))), 50);
                Model.Speed = this.Speed;
            }
        }

        #region IComparable Members

        /// <summary>
        /// An Enemy compared with any object that is not an Enemy reports itself as the smaller.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Enemy)
                return this.CompareTo(obj as Enemy);
            return -1;
        }

        #endregion

        #region IComparable<Enemy> Members

        public int CompareTo(Enemy other)
        {
            // Orders enemies by Id; other must not be null.
            return this.Id.CompareTo(other.Id);
        }

        #endregion
    }
}
