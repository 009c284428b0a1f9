/*
 * Covers player movement, the slow-down after a hit, mouse control of the following camera and
 * weapon-slot switching. Keys, mouse events and timed frames are fed in through the GameRun
 * harness. Camera and PlayerViewingCamera are static and are read after each step. HudAlpha uses
 * reflection to read a sprite's alpha from the UI's non-public sprite dictionary, so the HUD can
 * be checked as well as the player state.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Game.GameLogic.Objects;
using Game.Interface;
using Game.Math;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests
    {
        // WASD moves 3 units a second relative to the camera, and the camera follows.
        [Fact]
        public void KeysMoveThePlayerAwayFromTheCameraAndTheCameraFollows()
        {
            using (var game = new GameRun())
            {
                // The camera starts behind the player on Z, so W, which moves away from the
                // camera, is expected to raise Z.
                Assert.True(Camera.Position.Z < game.Player.Position.Z);

                game.KeyDown(Keys.W);
                game.Run(1);
                game.KeyUp(Keys.W);
                // One second at 3 units per second gives Z = 3, with no drift on X.
                Assert.Equal(3f, game.Player.Position.Z, 2);
                Assert.Equal(0f, game.Player.Position.X, 2);
                // A zero-length frame lets the camera update without moving the player any
                // further.
                game.Frame(0);
                Assert.Equal(game.Player.Position, Camera.LookAt);
                Assert.Equal(PlayerViewingCamera.Position, Camera.Position);

                // A quarter turn of the camera makes D move along -Z.
                PlayerViewingCamera.Rotation = new Vector2(0.5f, (float)System.Math.PI / 2);
                game.KeyDown(Keys.D);
                game.Run(1);
                game.KeyUp(Keys.D);
                Assert.Equal(0f, game.Player.Position.Z, 2);
                Assert.Equal(0f, game.Player.Position.X, 2);
            }
        }

        [Fact]
        public void AHitHalvesTheSpeedFor1Point2Seconds()
        {
            using (var game = new GameRun())
            {
                // Setting the hit time to the current time starts the slow period at once.
                game.Player.LastHitTime = game.Now;
                game.KeyDown(Keys.A);
                game.Run(1);
                Assert.Equal(-1.5f, game.Player.Position.X, 2);
                // Trace of the second run: -1.5 - 0.2 × 1.5 - 0.8 × 3 = -4.2.
                game.Run(1);
                // 0.2 s more at half speed, then 0.8 s at full speed.
                Assert.Equal(-4.2f, game.Player.Position.X, 1);
            }
        }

        // A right drag turns and tilts the camera, the wheel with the right button held zooms.
        [Fact]
        public void RightDragTurnsAndTiltsAndTheWheelZooms()
        {
            using (var game = new GameRun())
            {
                // This first move sets the reference point that the later drag is measured from.
                game.MouseMove(100, 100);
                game.Frame();
                game.MouseDown(MouseButtons.Right);
                game.MouseMove(200, 80);
                game.Frame();
                Assert.Equal(1f, PlayerViewingCamera.Rotation.Y, 4);
                Assert.Equal(0.7f, PlayerViewingCamera.Rotation.X, 4);
                // The eye stays 20 units from the player, and its height is 20 · cos(0.7) ≈ 15.3,
                // so the tilt is measured from the vertical.
                var eye = Camera.Position - game.Player.Position;
                Assert.Equal(20f, eye.Length(), 3);
                Assert.Equal(20f * (float)System.Math.Cos(0.7), eye.Y, 3);

                // A wheel delta of 240 is two standard 120 notches, and it cuts the offset from 20
                // to 17.6, which is 1.2 per notch.
                game.Wheel(240);
                Assert.Equal(17.6f, PlayerViewingCamera.Offset, 4);
                // After the right button is released, neither the wheel nor a mouse move is
                // expected to change the offset or the turn.
                game.MouseUp(MouseButtons.Right);
                game.Wheel(240);
                game.MouseMove(500, 500);
                Assert.Equal(17.6f, PlayerViewingCamera.Offset, 4);
                Assert.Equal(1f, PlayerViewingCamera.Rotation.Y, 4);
            }
        }

        [Fact]
        public void TiltAndZoomStayWithinTheirBounds()
        {
            using (var game = new GameRun())
            {
                game.MouseDown(MouseButtons.Right);
                // A 1000-pixel drag down is clamped to a tilt of 0.1, and the drag back up is
                // clamped to 1.
                game.MouseMove(0, 1000);
                Assert.Equal(0.1f, PlayerViewingCamera.Rotation.X, 4);
                game.Frame();
                game.MouseMove(0, -1000);
                Assert.Equal(1f, PlayerViewingCamera.Rotation.X, 4);
                // Wheel deltas far beyond the range clamp the offset to 5 when zooming in and 30
                // when zooming out.
                game.Wheel(12000);
                Assert.Equal(5f, PlayerViewingCamera.Offset);
                game.Wheel(-12000);
                Assert.Equal(30f, PlayerViewingCamera.Offset);
                game.MouseUp(MouseButtons.Right);
            }
        }

        // 1, 2 and Q switch the weapon slot, and the HUD follows.
        [Fact]
        public void KeysSwitchTheWeaponSlot()
        {
            using (var game = new GameRun())
            {
                Assert.Equal(Player.WeaponSlot.Primary, game.State.Ui.ActiveWeaponSlot);
                game.Press(Keys.D2);
                Assert.Equal(Player.WeaponSlot.Secondary, game.Player.WeaponSlotActive);
                Assert.Same(game.Player.WeaponSecondary, game.Player.CurrentWeapon);
                Assert.Equal(Player.WeaponSlot.Secondary, game.State.Ui.ActiveWeaponSlot);
                // Q toggles between the two slots, starting from the slot that is currently
                // active.
                game.Press(Keys.Q);
                Assert.Equal(Player.WeaponSlot.Primary, game.State.Ui.ActiveWeaponSlot);
                game.Press(Keys.Q);
                Assert.Equal(Player.WeaponSlot.Secondary, game.State.Ui.ActiveWeaponSlot);
                game.Press(Keys.D1);
                Assert.Equal(Player.WeaponSlot.Primary, game.State.Ui.ActiveWeaponSlot);

                // An emptied slot shows as empty, a filled active one as filled.
                var pistol = game.Player.WeaponPrimary;
                // Setting the weapon property is expected to update the HUD without a frame: alpha
                // is 0.3 while the slot is empty and 0.7 while it is filled and active.
                game.Player.WeaponPrimary = null;
                Assert.Equal(0.3f, HudAlpha(game, "WeaponPrimary"));
                game.Player.WeaponPrimary = pistol;
                Assert.Equal(0.7f, HudAlpha(game, "WeaponPrimary"));
                game.Press(Keys.D2);
                var rifle = game.Player.WeaponSecondary;
                game.Player.WeaponSecondary = null;
                Assert.Equal(0.3f, HudAlpha(game, "WeaponSecondary"));
                game.Player.WeaponSecondary = rifle;
                Assert.Equal(0.7f, HudAlpha(game, "WeaponSecondary"));
            }
        }

        /// <summary>
        /// Finds the non-public nested enum UiSpriteId on Ui, parses the sprite name into its value
        /// and reads that sprite's colour alpha from the protected UiSprites dictionary. Enum.Parse
        /// throws on a name that the enum does not have.
        /// </summary>
        static float HudAlpha(GameRun game, string sprite)
        {
            var id = Enum.Parse(typeof(GameLogic.Ui).GetNestedType("UiSpriteId", BindingFlags.NonPublic), sprite);
            return ((Sprite)GameRun.Protected<IDictionary>(game.State.Ui, "UiSprites")[id]).Color.A;
        }
    }
}
