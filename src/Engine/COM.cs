using System.Diagnostics;

namespace Game.Engine
{
    /// <summary>
    /// The system calls the engine uses: the high-resolution counter, taken from Stopwatch so that
    /// it works wherever the program runs, and the window message numbers that the window passes
    /// to the renderer.
    /// </summary>
    public static class COM
    {
        /// <summary>
        /// Gives the counter's ticks per second; false when there is no high-resolution counter.
        /// </summary>
        public static bool QueryPerformanceFrequency(ref long frequency)
        {
            frequency = Stopwatch.Frequency;
            return Stopwatch.IsHighResolution;
        }

        public static bool QueryPerformanceCounter(ref long count)
        {
            count = Stopwatch.GetTimestamp();
            return true;
        }

        public enum WindowMessages
        {
            WM_CREATE = 0x0001,
            WM_SIZE = 0x0005,
            WM_PAINT = 0x000F,
            WM_ACTIVATEAPP = 0x001C,
            WM_SETCURSOR = 0x0020,
            WM_GETMINMAXINFO = 0x0024,
            WM_POWERBROADCAST = 0x0218,
            WM_NCHITTEST = 0x0084,
            WM_KEYFIRST = 0x0100,
            WM_SYSKEYDOWN = 0x0104,
            WM_SYSCOMMAND = 0x0112,
            WM_MENUCHAR = 0x0120,
            WM_ENTERMENULOOP = 0x0211,
            WM_EXITMENULOOP = 0x0212,
            WM_ENTERSIZEMOVE = 0x0231,
            WM_EXITSIZEMOVE = 0x0232
        }
    }
}
