/*
 * Holds one player's state: a model and a light, two weapon slots, health, energy and scoring
 * values, and attached power-ups keyed by id. The constructor registers Update and Commit with
 * Resources and subscribes to keyboard events; Dispose removes those registrations and releases
 * owned objects, after which Update, Commit and the key handler return at once. Each tick Update
 * expires and updates power-ups, regenerates energy, adjusts the point multiplier, moves the
 * model, applies enemy contact damage and fires the current weapon. Commit then rebuilds the
 * light. Most setters raise an event with the old and new value, even when the value did not
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Engine;
using Game.GameLogic.Objects.Weapons;
using System.Windows.Forms;
using Game.Input;
using Game.Interface;
using Game.Math;

namespace Game.GameLogic.Objects
{
	public class Player
	{
		/// <summary>
		/// Shared by all players: the constructor takes an id from it and Dispose hands the id back
		/// with UnuseId.
		/// </summary>
		private static IdCache _IdCache = new IdCache();
		public static IdCache IdCache { get { return _IdCache; } }

		public ulong ID { get; private set; }

		#region Static
		private static Shader _StaticShader = null;
		/// <summary>
		/// Loaded on first access and shared by every Player; Dispose does not release it.
		/// </summary>
		public static Shader StaticShader
		{
			get
			{
				if (_StaticShader == null)
					_StaticShader = Shader.Load("shaders\\obj_blob.fx");

				return _StaticShader;
			}
		}

		private static Mesh _StaticMesh = null;
		public static Mesh StaticMesh
		{
			get
			{
				if (_StaticMesh == null)
					_StaticMesh = Geometry.Meshes.CreateSphere("mesh.sphere.25x10", 25, 10);

				return _StaticMesh;
			}
		}

		private static Mesh _StaticShadowMesh = null;
		public static Mesh StaticShadowMesh
		{
			get
			{
				if (_StaticShadowMesh == null)
					_StaticShadowMesh = Geometry.Meshes.CreateSphere("mesh.sphere.15x5", 15, 5);

				return _StaticShadowMesh;
			}
		}
		#endregion

		public Model Model { get; private set; }
		public GameLogicState GameLogicState { get; private set; }

		public enum WeaponSlot
		{
			Primary = 0,
			Secondary = 1
		}

		public Light Light { get; private set; }

		/// <summary>
		/// ulong = AttachedItem Id
		/// IAttachedPowerUp = attached PowerUp
		/// </summary>
		private IDictionary<ulong, IAttachedPowerUp> _AttachedPowerUps = new SortedDictionary<ulong, IAttachedPowerUp>();
		public IDictionary<ulong, IAttachedPowerUp> AttachedPowerUps
		{
			get { return _AttachedPowerUps; }
			private set { _AttachedPowerUps = value; }
		}
		/// <summary>
		/// The dictionary is updated first, then the event is raised, then OnAttached runs. Add
		/// throws on a duplicate Id, and AttachedPowerUps is null after Dispose.
		/// </summary>
		public void AttachPowerUp(IAttachedPowerUp pu)
		{
			AttachedPowerUps.Add(pu.Id, pu);
			OnAttachedPowerUpAdded(pu);
			pu.OnAttached();
		}
		/// <summary>
		/// The indexer throws if the id is missing. The entry is removed before the event and
		/// OnDetached run, so handlers already see the dictionary without it.
		/// </summary>
		public void DetachPowerUp(ulong id)
		{
			var oldpu = AttachedPowerUps[id];
			AttachedPowerUps.Remove(id);

			OnAttachedPowerUpRemoved(oldpu);
			oldpu.OnDetached();
		}
		public event Action<IAttachedPowerUp> AttachedPowerUpAdded;
		protected void OnAttachedPowerUpAdded(IAttachedPowerUp pu)
		{
			if (AttachedPowerUpAdded != null) AttachedPowerUpAdded(pu);
		}
		public event Action<IAttachedPowerUp> AttachedPowerUpRemoved;
		protected void OnAttachedPowerUpRemoved(IAttachedPowerUp pu)
		{
			if (AttachedPowerUpRemoved != null) AttachedPowerUpRemoved(pu);
		}

		/// <summary>
		/// Reads or replaces the weapon in the active slot. Setting it raises only
		/// WeaponPrimaryChanged or WeaponSecondaryChanged, not CurrentWeaponChanged.
		/// </summary>
		public Weapon CurrentWeapon
		{
			get
			{
				if (WeaponSlotActive == WeaponSlot.Primary)
					return WeaponPrimary;
				else
					return WeaponSecondary;
			}
			set
			{
				switch (WeaponSlotActive)
				{
					case WeaponSlot.Primary:
						WeaponPrimary = value;
						break;
					case WeaponSlot.Secondary:
						WeaponSecondary = value;
						break;
				}
			}
		}
		public event Action<Weapon, Weapon> CurrentWeaponChanged;
		protected void OnCurrentWeaponChanged(Weapon old, Weapon newval)
		{
			if (CurrentWeaponChanged != null) CurrentWeaponChanged(old, newval);
		}

		private WeaponSlot _WeaponSlotActive;
		public WeaponSlot WeaponSlotActive
		{
			get
			{
				return _WeaponSlotActive;
			}
			// Raises the slot event first, then CurrentWeaponChanged with the weapons held by the
			// old and new slot; both fire even if the slot is unchanged.
			set
			{
				var oldVal = _WeaponSlotActive;
				_WeaponSlotActive = value;

				OnWeaponSlotActiveChanged(oldVal, value);
				OnCurrentWeaponChanged((oldVal == WeaponSlot.Primary) ? WeaponPrimary : WeaponSecondary, (value == WeaponSlot.Primary) ? WeaponPrimary : WeaponSecondary);
			}
		}
		public event Action<WeaponSlot, WeaponSlot> WeaponSlotActiveChanged;
		protected void OnWeaponSlotActiveChanged(WeaponSlot old, WeaponSlot newval)
		{
			if (WeaponSlotActiveChanged != null) WeaponSlotActiveChanged(old, newval);
		}

		private Weapon _WeaponSecondary;
		public Weapon WeaponSecondary
		{
			get
			{
				return _WeaponSecondary;
			}
			set
			{
				var oldVal = _WeaponSecondary;
				_WeaponSecondary = value;

				OnWeaponSecondaryChanged(oldVal, value);
			}
		}
		public event Action<Weapon, Weapon> WeaponSecondaryChanged;
		protected void OnWeaponSecondaryChanged(Weapon old, Weapon newval)
		{
			if (WeaponSecondaryChanged != null) WeaponSecondaryChanged(old, newval);
		}

		private Weapon _WeaponPrimary;
		public Weapon WeaponPrimary
		{
			get
			{
				return _WeaponPrimary;
			}
			set
			{
				var oldVal = _WeaponPrimary;
				_WeaponPrimary = value;

				OnWeaponPrimaryChanged(oldVal, value);
			}
		}
		public event Action<Weapon, Weapon> WeaponPrimaryChanged;
		protected void OnWeaponPrimaryChanged(Weapon old, Weapon newval)
		{
			if (WeaponPrimaryChanged != null) WeaponPrimaryChanged(old, newval);
		}

		/// <summary>
		/// Scales the contact damage applied in Update; 1 leaves the base rate unchanged.
		/// </summary>
		private float _HealthLostMultiplicator = 1f;
		public float HealthLostMultiplicator
		{
			get
			{
				return _HealthLostMultiplicator;
			}
			set
			{
				_HealthLostMultiplicator = value;
			}
		}

		/// <summary>
		/// Starts at 1; Update lowers it on enemy contact, clamps it at 0 and ends the game when it
		/// reaches 0.
		/// </summary>
		private float _Health = 1f;
		public float Health
		{
			get
			{
				return _Health;
			}
			set
			{
				var oldVal = _Health;
				_Health = value;

				OnHealthChanged(oldVal, value);
			}
		}
		public event Action<float, float> HealthChanged;
		protected void OnHealthChanged(float old, float newval)
		{
			if (HealthChanged != null) HealthChanged(old, newval);
		}

		private float _EnergyUsageMultiplicator = 1f;
		public float EnergyUsageMultiplicator
		{
			get
			{
				return _EnergyUsageMultiplicator;
			}
			set
			{
				_EnergyUsageMultiplicator = value;
			}
		}

		/// <summary>
		/// Starts at 1; Update regenerates it up to a cap of 1, and TryShoot's return value
		/// replaces it while shooting.
		/// </summary>
		private float _Energy = 1f;
		public float Energy
		{
			get
			{
				return _Energy;
			}
			set
			{
				var oldVal = _Energy;
				_Energy = value;

				OnEnergyChanged(oldVal, value);
			}
		}
		public event Action<float, float> EnergyChanged;
		protected void OnEnergyChanged(float old, float newval)
		{
			if (EnergyChanged != null) EnergyChanged(old, newval);
		}

		private float _DamageDealMultiplicator = 1f;
		public float DamageDealMultiplicator
		{
			get
			{
				return _DamageDealMultiplicator;
			}
			set
			{
				_DamageDealMultiplicator = value;
			}
		}

		public Vector3 Position
		{
			get
			{
				return Model.Position;
			}
			set
			{
				var oldval = Model.Position;
				Model.Position = value;
				OnPositionChanged(oldval, value);
			}
		}
		public event Action<Vector3, Vector3> PositionChanged;
		protected void OnPositionChanged(Vector3 oldpos, Vector3 newpos)
		{
			if (PositionChanged != null) PositionChanged(oldpos, newpos);
		}

		private int _KillCount = 0;
		public int KillCount
		{
			get
			{
				return _KillCount;
			}
			set
			{
				var oldval = _KillCount;
				_KillCount = value;

				OnKillCountChanged(oldval, _KillCount);
			}
		}
		public event Action<int, int> KillCountChanged;
		protected void OnKillCountChanged(int oldpos, int newpos)
		{
			if (KillCountChanged != null) KillCountChanged(oldpos, newpos);
		}

		public int PointMultiplicatorPowerUpCount { get; set; }
		public int PointMultiplicatorPowerUp { get; set; }
		private int _PointMultiplicator = 1;
		/// <summary>
		/// Kept between 1 and 5 by Update once play runs. The constructor sets it to 0, and the
		/// first decay step after 0.7 s raises it to 1.
		/// </summary>
		public int PointMultiplicator
		{
			get
			{
				return _PointMultiplicator;
			}
			set
			{
				var oldval = _PointMultiplicator;
				_PointMultiplicator = value;

				OnPointMultiplicatorChanged(oldval, _PointMultiplicator);
			}
		}
		public event Action<int, int> PointMultiplicatorChanged;
		protected void OnPointMultiplicatorChanged(int oldpos, int newpos)
		{
			if (PointMultiplicatorChanged != null) PointMultiplicatorChanged(oldpos, newpos);
		}

		private long _Points = 0;
		public long Points
		{
			get
			{
				return _Points;
			}
			set
			{
				var oldval = _Points;
				_Points = value;

				OnPointsChanged(oldval, _Points);
			}
		}
		public event Action<long, long> PointsChanged;
		protected void OnPointsChanged(long oldpos, long newpos)
		{
			if (PointsChanged != null) PointsChanged(oldpos, newpos);
		}

		public double LastShotTime { get; set; }
		private double _LastEnemyDieTime = -1;		// negative value -> "no enemy"
		private double _EnemyDieTime = 0;
		private double _MultiplicatorDropTime = 0;
		/// <summary>
		/// Each set moves the previous kill time into _LastEnemyDieTime, so Update can compare the
		/// two most recent kills.
		/// </summary>
		public double EnemyDieTime
		{
			get
			{
				return _EnemyDieTime;
			}
			set
			{
				_LastEnemyDieTime = _EnemyDieTime;
				_EnemyDieTime = value;
			}
		}
		public double LastHitTime { get; set; }
		public float MovementSpeed { get; set; }

		private uint _SpeedUp = 0;
		/// <summary>
		/// Contains the speed-up count (0 -> no SpeedUp)
		/// </summary>
		public uint SpeedUp
		{
			get { return _SpeedUp; }
			set { _SpeedUp = value; }
		}
		public bool IsSpeedUp
		{
			get { return SpeedUp != 0; }
		}

		private uint _InFlames = 0;
		/// <summary>
		/// Contains the number of active inflames-powerups
		/// </summary>
		public uint InFlames
		{
			get { return _InFlames; }
			set { _InFlames = value; }
		}
		public bool IsInFlames
		{
			get { return InFlames != 0; }
		}

		private uint _Invincible = 0;
		/// <summary>
		/// Contains the number of active invincible-powerups
		/// </summary>
		public uint Invincible
		{
			get { return _Invincible; }
			set { _Invincible = value; }
		}
		public bool IsInvincible
		{
			get { return Invincible != 0; }
		}

		public SortedDictionary<ulong, Bullet> Bullets { get; set; }

		public Player(GameLogicState _gl)
		{
			Bullets = new SortedDictionary<ulong, Bullet>();

			// Assigns right to left through the setters, so the two properties that have change
			// events raise them here.
			Points = PointMultiplicator = PointMultiplicatorPowerUp = PointMultiplicatorPowerUpCount = 0;
			EnemyDieTime = 0d;
			// Setting EnemyDieTime just shifted 0 into _LastEnemyDieTime. Resetting it to -1 keeps
			// the first Update from seeing a kill chain, because 0 - (-1) = 1 is not below 0.2.
			_LastEnemyDieTime = -1d;

			LastHitTime = 0d;

			MovementSpeed = 3f;

			GameLogicState = _gl;

			ID = IdCache.GetNextId();
			Model = new Model()
			{
				Mesh = StaticMesh,
				Shader = StaticShader,
				Position = default(Vector3),
				Color = System.Drawing.Color.Blue,
				Speed = MovementSpeed,
				CalculateShadow = true
			};

			Light = new Light();

			Model.PositionChanged += new Action<Vector3, Vector3>(OnPositionChanged);
			// Keyboard is static and keeps this player reachable until Dispose unsubscribes.
			Keyboard.KeyStateChanged += new Action<Keys, bool>(Keyboard_KeyStateChanged);

			WeaponPrimary = new Pistol(this, GameLogicState);
			WeaponSecondary = new Rifle(this, GameLogicState);

			Resources.Update.Add(Update);
			Resources.Commit.Add(Commit);
		}

		/// <summary>
		/// Keys 1 and 2 select a slot only if it holds a weapon and is not already active. Q
		/// switches to the other slot if that slot has a weapon. Key releases are ignored.
		/// </summary>
		void Keyboard_KeyStateChanged(Keys key, bool down)
		{
			if (IsDisposed)
				return;

			switch (key)
			{
				case Keys.D1:
					if (down && WeaponPrimary != null && WeaponSlotActive != WeaponSlot.Primary)
						WeaponSlotActive = WeaponSlot.Primary;
					break;
				case Keys.D2:
					if (down && WeaponSecondary != null && WeaponSlotActive != WeaponSlot.Secondary)
						WeaponSlotActive = WeaponSlot.Secondary;
					break;
				case Keys.Q:
					if (down && WeaponSlotActive == WeaponSlot.Primary && WeaponSecondary != null)
						WeaponSlotActive = WeaponSlot.Secondary;
					else if (down && WeaponSlotActive == WeaponSlot.Secondary && WeaponPrimary != null)
						WeaponSlotActive = WeaponSlot.Primary;
					break;
			}
		}

		~Player()
		{
			Dispose();
		}

		public bool IsDisposed
		{
			get { return _IsDisposed; }
			private set { _IsDisposed = value; }
		}
		
		private bool _IsDisposed = false;
		/// <summary>
		/// Unregisters from the tick lists and keyboard first, then disposes owned objects.
		/// Power-ups are disposed directly, so OnDetached and AttachedPowerUpRemoved are not raised
		/// for them. Clearing the weapons goes through their setters and raises the change events
		/// with null. IsDisposed is set last.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
				return;

			try
			{
				Resources.Update.Remove(Update);
				Resources.Commit.Remove(Commit);
			}
			catch { }

			Keyboard.KeyStateChanged -= Keyboard_KeyStateChanged;
			if(Model != null)
			{
				Model.PositionChanged -= OnPositionChanged;
				Model.Dispose();
				Model = null;
			}
			if (Light != null)
			{
				Light.Dispose();
				Light = null;
			}
			if (Bullets != null)
			{
				// Iterates a copy so that changes to the dictionary during the Dispose calls
				// cannot break the loop.
				Bullets.ToArray().ForEach(a => { a.Value.Dispose(); });
				Bullets.Clear();
				Bullets = null;
			}
			if (AttachedPowerUps != null)
			{
				AttachedPowerUps.ToArray().ForEach(a => { a.Value.Dispose(); });
				AttachedPowerUps.Clear();
				AttachedPowerUps = null;
			}

			if (WeaponPrimary != null)
				WeaponPrimary = null;
			if (WeaponSecondary != null)
				WeaponSecondary = null;

			IdCache.UnuseId(ID);

			IsDisposed = true;
		}

		private static Random rand = new Random();

		private void Update(double time, double timeElapsed)
		{
			if (IsDisposed)
				return;

			// Copies the window's global render settings onto the model only when they differ.
			if (Model.RenderOpacity != GameEngineWindow.RenderOpacity)
				Model.RenderOpacity = GameEngineWindow.RenderOpacity;
			if (Model.RenderEdgeGlow != GameEngineWindow.RenderEdgeGlow)
				Model.RenderEdgeGlow = GameEngineWindow.RenderEdgeGlow;

			// Power-ups whose DecayTime is already past are detached before the rest are updated.
			// Both loops use copies because DetachPowerUp and the updates can change the
			// dictionary.
			AttachedPowerUps.Where(a => a.Value.DecayTime < time).ToArray().ForEach(a =>
				{
					DetachPowerUp(a.Key);
				});
			AttachedPowerUps.ToArray().ForEach(a =>
			{
				a.Value.Update(time, timeElapsed);
			});

			// The regeneration rate per second depends on time since the last shot: 0.06 after 5
			// s, 0.045 after 2.5 s, otherwise 0.03. Example: 6 s idle with a 0.016 s frame adds
			// 0.00096.
			if (!CurrentWeapon.IsShooting)
			{
				// regenerate energy depending on the time since the last shot
				Energy += (float)timeElapsed * ((time - LastShotTime > 5d) ? 0.06f : (time - LastShotTime > 2.5) ? 0.045f : 0.03f);
				Energy = System.Math.Min(Energy, 1);
			}

			// calculate movement speed (slowed down after a hit)
			float speed = MovementSpeed;

			// Halves speed for 1.2 s after a hit unless invincible; the default 3 becomes 1.5.
			if (!IsInvincible && time - LastHitTime < 1.2)
				speed /= 2f;

			// Two kills less than 0.2 s apart raise the multiplier by one, up to 5. Example: kills
			// at 10.0 and 10.15 differ by 0.15. Zeroing _LastEnemyDieTime makes the difference
			// large, so the same pair is not counted again next tick.
			if (_EnemyDieTime - _LastEnemyDieTime < 0.2)
			{
				PointMultiplicator = System.Math.Min(5, PointMultiplicator + 1);
				_LastEnemyDieTime = 0;
			}

			// With no kill for 0.7 s the multiplier drops by one, down to 1. Setting
			// _MultiplicatorDropTime to now restarts that 0.7 s without counting as a kill.
			if (time - System.Math.Max(_EnemyDieTime, _MultiplicatorDropTime) > 0.7)
			{
				PointMultiplicator = System.Math.Max(1, PointMultiplicator - 1);
				_MultiplicatorDropTime = time;
			}

			// D/A give x = +1/-1 and W/S give z = +1/-1, and opposite keys cancel. The vector is
			// rotated by the camera's Y angle so that W moves along the camera's heading, then
			// scaled by speed and frame time.
			Model.Position += Matrix.RotateY(PlayerViewingCamera.Rotation.Y).Transform(new Vector3(
					((Keyboard.State.GetState(Keys.D) ? 1 : 0) + (Keyboard.State.GetState(Keys.A) ? -1 : 0)),
					0,
					((Keyboard.State.GetState(Keys.W) ? 1 : 0) + (Keyboard.State.GetState(Keys.S) ? -1 : 0))
				) * speed * (float)timeElapsed);


			// Contact means an enemy within 0.6 units on the XZ plane; height is ignored. Iterates
			// a copy of Enemys.
			foreach (var kvp in GameLogicState.Enemys.ToArray())
			{
				var enemy = kvp.Value;
				var enemyPos2d = new Vector2(enemy.Model.Position.X, enemy.Model.Position.Z);

				if ((enemyPos2d - new Vector2(Position.X, Position.Z)).Length() < 0.6)
				{
					if (!IsInvincible)
					{
						LastHitTime = (float)time;

						// Damage per second is 0.14, halved while in flames, times
						// HealthLostMultiplicator. Example: 0.14 × 0.5 × 1 × 0.016 s = 0.00112 per
						// frame. A hit also resets the multiplier to 1.
						Health -= 0.14f * (IsInFlames ? 0.5f : 1f) * HealthLostMultiplicator * (float)timeElapsed;
						Health = System.Math.Max(Health, 0);

						PointMultiplicator = 1;
					}

					if (IsInFlames)
					{
						// While in flames, touching an enemy kills it, even when invincible. First
						// throws if no attached power-up has the Inflames kind.
						enemy.Die(time, AttachedPowerUps.First(pu => pu.Value.Kind is PowerUps.Inflames).Value.Kind);
					}

					// At zero health, the game shows the messages, disposes the global state and
					// replaces it. Update returns at once so nothing more runs against the
					// discarded state.
					if (Health <= 0)
					{
						GameLogicState.Ui.Splash.Show(10.0, "You got caught!", System.Drawing.Color.Red);
						GameLogicState.Ui.Log.Show("Game over - You got caught!");
						GameLogic.State.Dispose();
						GameLogic.State = new GameLogicState();
						return;
					}
				}
			}

			// Left mouse aims at the point under the cursor on the plane Y = 0. The weapon fires
			// from 0.5 units above the player along the flattened XZ direction and returns the
			// remaining energy. Without the button held, shooting stops.
			if (Mouse.State.Left)
			{
				var mouseLoc = MousePick.GetMouseLocationByY(0);
				if (mouseLoc != null && CurrentWeapon != null)
					Energy = CurrentWeapon.TryShoot(Energy, Position + (Vector3.UnitY * 0.5f), (mouseLoc.Value.GetXZ() - Position.GetXZ()).GetVector3FromXZ(0f).Normalize(), time);
			}
			else
				if (CurrentWeapon != null)
					CurrentWeapon.StopShooting();
		}

		private void Commit()
		{
			if (IsDisposed)
				return;

			// The point light is rebuilt every commit and placed halfway between the player model
			// and the camera.
			Light.Data = new Light.LightData()
			{
				Type = Light.LightDataType.PointLight,
				Ambient = new Vector4(1, 1, 1, 1) * 0.5f,
				Specular = new Vector4(1, 1, 1, 1),
				Diffuse = new Vector4(1, 1, 1, 1),
				Direction = new Vector3(1, 1, 1),
				Position = Model.Position + ((PlayerViewingCamera.Position - Model.Position) * 0.5f),
				Range = 100,
				Attenuation0 = 1,
				Attenuation1 = 0,
				Attenuation2 = 0,
				CalculateShadowVolumes = true
			};
			Light.Commit();
		}
	}
}
