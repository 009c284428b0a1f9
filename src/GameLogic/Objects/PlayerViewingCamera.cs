using Game.GameLogic.Objects;
using Game.Input;
using Game.Interface;
using Game.Math;
using System;

namespace Game.GameLogic.Objects
{

    /// <summary>
    /// Stellt eine Kamera zur Verfügung, die sich um den Spieler dreht.
    /// </summary>
    public static class PlayerViewingCamera
    {
        /// <summary>
        /// Distance from the player; the wheel handler keeps it within 5 to 30.
        /// </summary>
        private static float _Offset = 20f;
        /// <summary>
        /// All three flags start true so the first Commit builds the offset and places the camera.
        /// </summary>
        private static bool _HasChanged = true;
        private static bool _RotationChanged = true;
        private static bool _OffsetChanged = true;
        private static Matrix _RotationMatrix = Matrix.Identity;
        private static Vector3 _RotatedOffset = Vector3.Zero;
        /// <summary>
        /// X is the tilt, which mouse drag keeps within 0.1 to 1. Y is the turn around the player
        /// and has no limit.
        /// </summary>
        private static Vector2 _Rotation = new Vector2(0.5f, 0f);

        /// <summary>
        /// Initialisiert die Kamera.
        /// </summary>
        /// <param name="state">Der Zustand der Spiellogik.</param>
        public static void Initialize(GameLogicState state)
        {
            // Commit runs with the shared Resources.Commit list and only reacts to the change
            // flags. A new game initializes again, so the earlier subscriptions go first.
            Resources.Commit.Remove(PlayerViewingCamera.Commit);
            Mouse.MouseMove -= Mouse_MouseMove;
            Mouse.MouseWheel -= Mouse_MouseWheel;
            Resources.Commit.Add(new Action(PlayerViewingCamera.Commit));
            Mouse.MouseMove += new Action<Vector2, Vector2>(Mouse_MouseMove);
            Mouse.MouseWheel += new Action<float>(Mouse_MouseWheel);
            // A player move only sets HasChanged, so Commit re-places the camera without
            // rebuilding the rotation matrix.
            state.Player.PositionChanged += new Action<Vector3, Vector3>(player_PositionChanged);
        }

        private static void player_PositionChanged(Vector3 arg1, Vector3 arg2)
        {
            HasChanged = true;
        }

        /// <summary>
        /// locationDelta is the movement summed up since the last Mouse.Update, not just this
        /// single event.
        /// </summary>
        private static void Mouse_MouseMove(Vector2 location, Vector2 locationDelta)
        {
            if (Mouse.State.Right)
            {
                // Horizontal drag turns the camera by 0.01 per pixel; for example 100 px gives a
                // turn of 1.0.
                Rotation += Vector2.UnitY * 0.01f * locationDelta.X;
                // Vertical drag changes the tilt by 0.01 per pixel, held within 0.1 to 1; 50 px up
                // from 0.5 gives 1.0.
                Rotation = new Vector2(System.Math.Min(1f, System.Math.Max(0.1f, Rotation.X - (0.01f * locationDelta.Y))), Rotation.Y);
            }
        }

        private static void Mouse_MouseWheel(float delta)
        {
            if (Mouse.State.Right)
            {
                // Turning the wheel forward moves the camera closer. A delta of 3 from 20 gives
                // 17, always held within 5 to 30.
                Offset = System.Math.Max(5f, System.Math.Min(30f, Offset - delta));
            }
        }

        /// <summary>
        /// Ruft den Abstand der Kamera vom Spieler ab oder legt ihn fest. Standardmäßig beträgt er 20.
        /// </summary>
        public static float Offset
        {
            get
            {
                return _Offset;
            }
            set
            {
                // Setting the same value again leaves the flags untouched, so no rebuild is
                // triggered.
                if (Offset != value)
                {
                    _Offset = value;
                    OffsetChanged = true;
                    HasChanged = true;
                }
            }
        }

        private static bool HasChanged
        {
            get
            {
                return _HasChanged;
            }
            set
            {
                _HasChanged = value;
            }
        }

        private static bool RotationChanged
        {
            get
            {
                return _RotationChanged;
            }
            set
            {
                _RotationChanged = value;
            }
        }

        private static bool OffsetChanged
        {
            get
            {
                return _OffsetChanged;
            }
            set
            {
                _OffsetChanged = value;
            }
        }

        private static Matrix RotationMatrix
        {
            get
            {
                return _RotationMatrix;
            }
            set
            {
                _RotationMatrix = value;
            }
        }

        /// <summary>
        /// Ruft die absolute Position der Kamera ab.
        /// </summary>
        public static Vector3 Position
        {
            get
            {
                // Only the player's X and Z are used, at height 0, so the camera height comes from
                // RotatedOffset alone.
                return GameLogic.State.Player.Position.GetXZ().GetVector3FromXZ(0f) + RotatedOffset;
            }
        }

        private static Vector3 RotatedOffset
        {
            get
            {
                return _RotatedOffset;
            }
            set
            {
                _RotatedOffset = value;
            }
        }

        /// <summary>
        /// Ruft die Rotation der Kamera in Abhängigkeit zum Spieler ab und legt sie fest.
        /// </summary>
        public static Vector2 Rotation
        {
            get
            {
                return _Rotation;
            }
            set
            {
                // Equal values set no flags, so Commit skips the matrix rebuild.
                if (!Rotation.Equals(value))
                {
                    _Rotation = value;
                    RotationChanged = true;
                    HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Aktualisiert die Kameraoriention in Anhängigkeit zur Position des Kamera.
        /// </summary>
        public static void Commit()
        {
            if (HasChanged)
            {
                // The matrix and offset are rebuilt only on a rotation or offset change; player
                // moves reuse the cached RotatedOffset.
                if (RotationChanged || OffsetChanged)
                {
                    RotationMatrix = Matrix.RotateXY(Rotation);
                    // An up vector as long as Offset is rotated, so the camera stays exactly
                    // Offset away from the player's ground point.
                    RotatedOffset = RotationMatrix.Transform(new Vector3(0f, Offset, 0f));
                    OffsetChanged = RotationChanged = false;
                }
                // Position and LookAt are set between BeginUpdate and EndUpdate so both apply as
                // one camera update.
                Camera.BeginUpdate();
                Camera.Position = Position;
                Camera.LookAt = GameLogic.State.Player.Position;
                Camera.EndUpdate();
                // Cleared last, so the next Commit does nothing until a handler sets the flag
                // again.
                HasChanged = false;
            }
        }
    }
}
