/*
 * Keeps a global table of which keys are down and raises KeyStateChanged only when a key's
 * reported state changes, so repeated down reports for a held key are dropped.
 */
using System;
using System.Windows.Forms;

namespace Game.Input
{
    public static class Keyboard
    {
        public class KeyboardState
        {
            public bool[] Keys;

            public bool GetState(Keys k)
            {
                return Keys[(int)k];
            }

            public KeyboardState()
            {
                // Indexed by the Keys value, so key codes must be below 512.
                Keys = new bool[512];
                Array.Clear(Keys, 0, Keys.Length);
            }
        }
        public static KeyboardState State = new KeyboardState();

        public static event Action<Keys, bool> KeyStateChanged;
        public static void OnKeyStateChanged(Keys key, bool down)
        {
            if (State.GetState(key) != down)
            {
                State.Keys[(int)key] = down;

                if (KeyStateChanged != null)
                    KeyStateChanged(key, down);
            }
        }
    }
}
