using System;

namespace Game.Engine
{
    /// <summary>
    /// Stellt Methoden zur Verfügung, um Warteschleifen erstellen zu können. Auch Externe Projekte können hierüber die Internen Wartezeiten der Spiel-Engine benutzen.
    /// </summary>
    public static class Time
    {
        private static bool isUsingQPF;
        private static long ticksPerSecond;
        private static double dticksPerSecond;
        private static bool isstopped;
        private static double timestopped;

        /// <summary>
        /// Ruft ab ob die Uhr Gestoppt ist.
        /// </summary>
        public static bool isStopped
        {
            get
            {
                return isstopped;
            }
        }
        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        static Time()
        {
            // Placeholder values; Reset right after fills in the real tick rate.
            isUsingQPF = false;
            ticksPerSecond = -1L;
            dticksPerSecond = -1d;
            isstopped = false;
            timestopped = 0d;
            Reset();
        }

        /// <summary>
        /// Stoppt die Uhr.
        /// </summary>
        public static void Stop()
        {
            // The current time is captured before the flag is set, because GetCurrentTime returns
            // the frozen value once isstopped is true.
            timestopped = GetCurrentTime();
            isstopped = true;
        }

        /// <summary>
        /// Setzt die Uhr zurück.
        /// </summary>
        public static void Reset()
        {
            // Uses the high-resolution performance counter when the system provides one.
            isUsingQPF = COM.QueryPerformanceFrequency(ref ticksPerSecond);
            if (!isUsingQPF)
            {
                // Fallback rate of 10,000,000 per second, the same as DateTime tick units.
                ticksPerSecond = 10000000L;
            }
            // Kept as a double so GetCurrentTime divides in floating point without converting each
            // time.
            dticksPerSecond = ticksPerSecond;
        }
        /// <summary>
        /// Ruft die Anzahl der Takts von der Uhr ab.
        /// </summary>
        /// <returns>Gibt die Anzahl der Takts zurück.</returns>
        public static long GetCurrentTicks()
        {
            long ticks = 0L;
            if (isUsingQPF)
            {
                COM.QueryPerformanceCounter(ref ticks);
                return ticks;
            }
            // Without the performance counter, a count is built from the current local date and
            // time.
            DateTime now = DateTime.Now;
            ticks = now.Year;
            ticks *= 365L;
            ticks += now.DayOfYear;
            ticks *= 24L;
            ticks += now.Hour;
            ticks *= 60L;
            ticks += now.Minute;
            ticks *= 60L;
            ticks += now.Second;
            ticks *= 1000L;
            ticks += now.Millisecond;
            ticks *= 10000L;
            ticks += now.Ticks % 10000L;
            return ticks;
        }
        /// <summary>
        /// Ruft die absolute Laufzeit der Uhr ab.
        /// </summary>
        /// <returns>Gibt die zeit zurück.</returns>
        public static double GetCurrentTime()
        {
            // While stopped, every caller gets the same time as of Stop.
            if (isstopped)
            {
                return timestopped;
            }
            return GetCurrentTicks() / dticksPerSecond;
        }
    }
}
