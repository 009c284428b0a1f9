/*
 * Holds one running game session: it owns the player, ground, background music, enemy and power-up
 * dictionaries and the UI, and drives them each frame. The constructor builds the player and wires
 * its change events into the UI, calling each handler once so the UI starts with the current
 * values. Update runs every registered Resources.Update callback, then the quadtree, then a wave
 * state machine that counts down between rounds and spawns rings of enemies around the player, and
 * finally every Resources.Commit callback. Dispose tears the session down once and nulls what it
 * owns, after which Update returns immediately.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using Game.Math;
using Game.Interface;
using Game.GameLogic.Objects;

namespace Game.GameLogic
{
    public class GameLogicState
    {
        /// <summary>
        /// Shared by all instances; it supplies the random spawn distance, health and speed of wave
        /// enemies.
        /// </summary>
        static Random rand = new Random();

        Ui _Ui = new Ui();
        public Ui Ui
        {
            get
            {
                return _Ui;
            }
            private set
            {
                _Ui = value;
            }
        }

        // Soundset
        public Sound SoundBackground;

        // Objects
        public Objects.Ground Ground;
        public float LastPowerUpSpawnTime { get; set; }
        public float LastWeaponPowerUpSpawnTime { get; set; }
        private uint _BulletTime;
        public uint BulletTime
        {
            get
            {
                return _BulletTime;
            }
            set
            {
                _BulletTime = value;
            }
        }
        /// <summary>
        /// Any nonzero BulletTime counts as active, and Update then halves the elapsed time passed
        /// to every callback, so all timed movement runs at half speed.
        /// </summary>
        public bool IsBulletTime
        {
            get
            {
                return BulletTime != 0;
            }
        }

        /// <summary>
        /// Kept centred on the player by the PositionChanged handler set up in the constructor.
        /// </summary>
        public QuadTree Quadtree { get; set; }
        private Player _Player;
        public Player Player
        {
            get
            {
                return _Player;
            }
            private set
            {
                _Player = value;
            }
        }

        /// <summary>
        /// Enemies waiting to enter play, keyed by id; their positions are relative to the player
        /// until SpawnEnemy adds the player's position.
        /// </summary>
        private SortedDictionary<ulong, Enemy> _NotSpawnedEnemys = new SortedDictionary<ulong, Enemy>();
        public SortedDictionary<ulong, Enemy> NotSpawnedEnemys
        {
            get
            {
                return _NotSpawnedEnemys;
            }
            private set
            {
                _NotSpawnedEnemys = value;
            }
        }

        /// <summary>
        /// Live enemies. The wave logic in Update treats an empty dictionary as the end of a round,
        /// and bullets scan it for hits.
        /// </summary>
        private SortedDictionary<ulong, Enemy> _Enemys = new SortedDictionary<ulong, Enemy>();
        public SortedDictionary<ulong, Enemy> Enemys
        {
            get
            {
                return _Enemys;
            }
            private set
            {
                _Enemys = value;
            }
        }

        private SortedDictionary<ulong, Enemy> _DeadEnemys = new SortedDictionary<ulong, Enemy>();
        public SortedDictionary<ulong, Enemy> DeadEnemys
        {
            get
            {
                return _DeadEnemys;
            }
            private set
            {
                _DeadEnemys = value;
            }
        }

        private SortedDictionary<ulong, PowerUp> _PowerUps = new SortedDictionary<ulong, PowerUp>();
        public SortedDictionary<ulong, PowerUp> PowerUps
        {
            get
            {
                return _PowerUps;
            }
            private set
            {
                _PowerUps = value;
            }
        }

        // State
        private int _Wave;
        public int Wave
        {
            get
            {
                return _Wave;
            }
            // Every set raises WaveChanged with the old and new values, even when they are equal.
            set
            {
                var oldWave = _Wave;
                _Wave = value;
                OnWaveChanged(oldWave, _Wave);
            }
        }
        public event Action<int, int> WaveChanged;
        protected void OnWaveChanged(int oldpos, int newpos)
        {
            if (WaveChanged != null)
                WaveChanged(oldpos, newpos);
        }

        /// <summary>
        /// Game time at which the next wave begins; only meaningful while newround is true.
        /// </summary>
        double timeround;
        /// <summary>
        /// Set on the first frame with no live enemies and kept through the countdown until the
        /// next wave is spawned.
        /// </summary>
        bool newround;

        public GameLogicState()
        {
            SoundBackground = Sound.LoadFromFile("media\\music_background.mp3");
            SoundBackground.Play(true);

            Ground = new Ground(this);
            Player = new Player(this);

            // Created after the player because it is centred on the player's position.
            Quadtree = new QuadTree(Player.Position, 10.0f);

            PlayerViewingCamera.Initialize(this);
            Player.PositionChanged += (o, n) =>
            {
                Quadtree.AbsoluteCenter = n;
            };
            // Each UI handler below is called once by hand before it is subscribed, so the UI
            // shows the player's current values without waiting for a change; every handler checks
            // Ui because Dispose sets it to null. The points format groups thousands, so 12345
            // shows as "12,345 Points".
            Action<long, long> onPointsChanged = (o, n) =>
            {
                if (Ui != null)
                    Ui.TextPoints = string.Format("{0:#,##0} Points", n);
            };
            onPointsChanged(0, Player.Points);
            Player.PointsChanged += onPointsChanged;
            Action<int, int> onPointMultiplicatorChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.TextMultiplicator = String.Format("x{0}", n);
                };
            onPointMultiplicatorChanged(0, Player.PointMultiplicator);
            Player.PointMultiplicatorChanged += onPointMultiplicatorChanged;
            Action<Weapon, Weapon> onCurrentWeaponChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.ActiveWeaponSlot = Player.WeaponSlotActive;
                };
            // Both weapon handlers ignore their arguments and read the player's slots directly, so
            // null arguments are enough for the initial call.
            onCurrentWeaponChanged(null, null);
            Player.CurrentWeaponChanged += onCurrentWeaponChanged;
            Action<Weapon, Weapon> onWeaponPrimaryChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.WeaponPrimary = Player.WeaponPrimary;
                };
            onWeaponPrimaryChanged(null, null);
            Player.WeaponPrimaryChanged += onWeaponPrimaryChanged;
            Action<Weapon, Weapon> onWeaponSecondaryChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.WeaponSecondary = Player.WeaponSecondary;
                };
            onWeaponSecondaryChanged(null, null);
            Player.WeaponSecondaryChanged += onWeaponSecondaryChanged;
            Action<float, float> onEnergyChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.PlayerEnergy = n;
                };
            onEnergyChanged(0.0f, Player.Energy);
            Player.EnergyChanged += onEnergyChanged;
            Action<float, float> onHealthChanged = (o, n) =>
                {
                    if (Ui != null)
                        Ui.PlayerHealth = n;
                };
            onHealthChanged(0.0f, Player.Health);
            Player.HealthChanged += onHealthChanged;
            // Sprites are added as power-ups attach; removal uses the power-up's Id as the key.
            Player.AttachedPowerUpAdded += (apu) =>
                {
                    if (Ui != null)
                        Ui.PowerUpSprites.Add(apu);
                };
            Player.AttachedPowerUpRemoved += (apu) =>
                {
                    if (Ui != null)
                        Ui.PowerUpSprites.Remove(apu.Id);
                };
        }

        /// <summary>
        /// Makes the first Update disable both weapons and show the opening splash; shooting is
        /// enabled again when the first wave spawns.
        /// </summary>
        bool first = true;
        public void Update(double time, double timeElapsed)
        {
            if (IsDisposed)
                return;
            if (IsBulletTime)
                timeElapsed /= 2;

            Benchmarking.BeginPerformanceEvent("Resources.Update");
            // Iterates a copy, because callbacks such as Bullet.Dispose remove themselves from
            // Resources.Update while the loop runs.
            foreach (var a in Resources.Update.ToArray())
                a(time, timeElapsed);
            Benchmarking.EndPerformanceEvent();

            // Checked again because one of the resource callbacks may have disposed this state.
            if (IsDisposed)
                return;
            Benchmarking.BeginPerformanceEvent("Quadtree.Update");
            Quadtree.Update(time, timeElapsed);
            Benchmarking.EndPerformanceEvent();

            if (first)
            {
                Player.WeaponPrimary.CanShoot = Player.WeaponSecondary.CanShoot = false;
                Ui.Splash.Show(2.0f, "Let's see your skill", Color.LawnGreen);
                first = false;
            }

            // The first frame with no live enemies arms a countdown of 6 s before wave 1 and 4 s
            // after each later wave; following frames choose a message by the time left and spawn
            // the next wave once the deadline passes.
            if (Enemys != null && Enemys.Count == 0)
            {
                if (newround)
                {
                    // More than 2.5 s left means the round has just ended, so with a 4 s countdown
                    // the finished message shows during its first 1.5 s; before wave 1 it is
                    // skipped.
                    if (timeround - time > 2.5f)
                    {
                        if (Wave != 0)
                            Ui.Splash.Show(0.5f, String.Format("Round {0} finished!", Wave), Color.LawnGreen);
                    }
                    else if (timeround - time < 2.0f)
                    {
                        // With under 2 s left, every frame prepares the player for the coming
                        // round: weapons off, energy full and all attached power-ups detached.
                        // Between 2.0 and 2.5 s left nothing is shown.
                        Player.WeaponPrimary.CanShoot = Player.WeaponSecondary.CanShoot = false;
                        Player.Energy = 1.0f;

                        // Works on a copy so detaching cannot break enumeration of
                        // AttachedPowerUps.
                        Player.AttachedPowerUps.ToArray().ForEach((apu) => Player.DetachPowerUp(apu.Key));

                        // The count is 1 plus the whole seconds left, truncated: with 1.7 s left
                        // (int)(-1.7) is -1, giving 1 + 1 = 2 seconds; with 0.3 s left it shows 1.
                        Ui.Splash.Show(1.0f, String.Format("Round {0} starts in {1} seconds..", Wave + 1, 1 + -(int)(time - timeround)), Color.LawnGreen);
                    }
                    // Deadline passed: weapons are re-enabled, Wave advances and raises
                    // WaveChanged, and the new wave is spawned.
                    if (time > timeround)
                    {
                        Player.WeaponPrimary.CanShoot = Player.WeaponSecondary.CanShoot = true;
                        newround = false;

                        Wave++;
                        Ui.Splash.Show(2.0f, "Kill 'em!", Color.LawnGreen);
                        Ui.Log.Show(String.Format("Wave {0} started", Wave));

                        // Number of enemy rings: 2 for waves 1 to 6, 3 for waves 7 to 13, one more
                        // every seven waves.
                        var tiers = 2 + Wave / 7;
                        var minrange = 10;

                        // The first Wave enemies spawned will drop a power-up, so wave 3 gets
                        // three droppers.
                        var criticalenem = Wave;
                        var spawned = 0;

                        for (int tier = 0; tier < tiers; tier++)
                        {
                            // Ring size is 80% of the circumference of radius minrange, truncated:
                            // 2π·10·0.8 = 50.27 gives 50 enemies and the next ring 55, so wave 1
                            // spawns 105.
                            var enemies = (int)((2.0 * System.Math.PI * minrange) * 0.8);
                            for (int i = 0; i < enemies; i++)
                            {
                                var enem = new Enemy(this);
                                if (spawned++ < criticalenem)
                                    enem.SpawnPowerUp = true;
                                // Enemies are spread evenly by angle around the player, each at a
                                // random distance from 10 up to 10 + 2·minrange, that is 10 to 30
                                // for the first ring.
                                enem.Model.Position = Player.Position + Matrix.RotateY(2 * (float)System.Math.PI * i / enemies).Transform(new Vector3(0, 0, 10 + (float)(minrange * 2 * rand.NextDouble())));
                                // Health and speed grow with the wave and are scaled by a random
                                // factor in [0.6, 1.0): on wave 5 the health base is 1.7, so each
                                // enemy gets 1.02 up to 1.7, and the speed base is 1.3.
                                enem.MaxHealth = enem.Health = (1.2f + Wave * 0.1f) * (float)(0.6 + 0.4 * rand.NextDouble());
                                enem.MaxSpeed = enem.Speed = (1.0f + Wave * 0.06f) * (float)(0.6 + 0.4 * rand.NextDouble());
                                Enemys.Add(enem.Id, enem);
                                enem.IsSpawned = true;
                            }
                            // Each outer ring has a larger radius, so it holds more enemies and
                            // can spawn farther out.
                            minrange++;
                        }
                        // The wave bonus starts with wave 2: wave 2 gives 2200 points, wave 10
                        // gives 3000.
                        if (Wave > 1)
                            Player.Points += 2000 + Wave * 100;
                    }
                }
                else
                {
                    // Arms the countdown; Wave 0 means no wave has been played yet, which gets the
                    // longer lead.
                    newround = true;
                    if (Wave != 0)
                        timeround = time + 4.0f;
                    else
                        timeround = time + 6.0f;
                }
            }

            Benchmarking.BeginPerformanceEvent("Resources.Commit");
            // Commit callbacks run after all updates, again over a copy of the list.
            foreach (var a in Resources.Commit.ToArray())
                a();
            Benchmarking.EndPerformanceEvent();
        }

        public void SpawnEnemy()
        {
            // Moves the lowest-keyed waiting enemy into play under the same key, turning its
            // stored player-relative position into a world position; with no waiting enemies it
            // does nothing.
            if (NotSpawnedEnemys.Count > 0)
            {
                var pair = NotSpawnedEnemys.First();
                NotSpawnedEnemys.Remove(pair.Key);

                pair.Value.Model.Position += Player.Position;
                pair.Value.IsSpawned = true;
                Enemys.Add(pair.Key, pair.Value);
            }
        }

        #region IDisposable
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
            // Only the first call tears anything down; later calls return here.
            if (IsDisposed)
                return;

            // Ui is nulled first, and the UI handlers wired in the constructor check for null, so
            // they do nothing if player events fire afterwards.
            if (Ui != null)
            {
                Ui.Dispose();
                Ui = null;
            }

            // Gamelogic
            if (DeadEnemys != null)
            {
                // Each dictionary is disposed from a copy so an object's Dispose can alter the
                // dictionary without breaking the loop.
                DeadEnemys.ToArray().ForEach(a => { a.Value.Dispose(); });
                DeadEnemys.Clear();
                DeadEnemys = null;
            }
            if (Enemys != null)
            {
                Enemys.ToArray().ForEach(a => { a.Value.Dispose(); });
                Enemys.Clear();
                Enemys = null;
            }
            if (PowerUps != null)
            {
                PowerUps.ToArray().ForEach(a => { a.Value.Dispose(); });
                PowerUps.Clear();
                PowerUps = null;
            }
            if (Ground != null)
            {
                Ground.Dispose();
                Ground = null;
            }
            if (SoundBackground != null)
            {
                SoundBackground.Dispose();
                SoundBackground = null;
            }
            // The player is disposed last, after the enemies, power-ups, ground and music.
            if (Player != null)
            {
                Player.Dispose();
                Player = null;
            }
            IsDisposed = true;
        }

        #endregion
    }
}
