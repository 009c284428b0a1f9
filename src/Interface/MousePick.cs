/*
 * Converts the current mouse position into a world point by intersecting the mouse ray with a
 * horizontal plane at a chosen height.
 */
using System.Runtime.InteropServices;
using Game.Math;
using System.Windows.Forms;
using Game.Input;

namespace Game.Interface
{
    class MousePick
    {
        private static class Interface
        {
            [DllImport("Rendering.dll", CallingConvention=CallingConvention.Cdecl)]
            public static extern void CalcRayDir(ref Vector2 mousepos, ref Vector3 orig, ref Vector3 dir);
            [DllImport("Rendering.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool MousePick(ref Vector2 mousepos, ref Vector3 planepos, ref Vector3 planeup, ref Vector3 outv);
        }
        public static Vector3? GetMouseLocationByY(float y)
        {
            // The plane passes through (0, y, 0) with its normal along +Y. Null is returned when
            // the native call reports no hit; otherwise the intersection point is returned.
            var planepos = Vector3.UnitY * y;
            var planeup = Vector3.UnitY;
            Vector3 outp = Vector3.Zero;
            var mouse = Input.Mouse.State.Location;
            if (!Interface.MousePick(ref mouse, ref planepos, ref planeup, ref outp))
                return null;
            return outp;
        }
    }
}
