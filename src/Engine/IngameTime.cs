using System.Collections.Generic;

namespace Game.Engine
{
    /// <summary>
    /// Bildet eine Uhr der Spiellogik nach.
    /// </summary>
    public class IngameTime
    {
        private static IngameTime global;
        private SortedDictionary<string, double> lastelapsed = new SortedDictionary<string, double>();
        private double starttimestamp;
        private double stoptimestamp;
        private double totalstoptime;
        private bool isstopped;

        /// <summary>
        /// Ruft die aktuelle Spieluhr ab.
        /// </summary>
        public static IngameTime Current
        {
            get
            {
                // Created lazily on first access; no lock is held.
                if (global == null)
                    global = new IngameTime();
                return global;
            }
            set
            {
                global = value;
            }
        }

        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        public IngameTime()
        {
            // Both timestamps start at the current engine time, so elapsed time begins at 0.
            starttimestamp = stoptimestamp = Game.Engine.Time.GetCurrentTime();
        }

        /// <summary>
        /// Stoppt die Uhr.
        /// </summary>
        public void Stop()
        {
            stoptimestamp = Game.Engine.Time.GetCurrentTime();
            isstopped = true;
        }

        /// <summary>
        /// Startet die Uhr.
        /// </summary>
        public void Start()
        {
            if (!isstopped) return;
            double a = Game.Engine.Time.GetCurrentTime();
            // The paused span is added to totalstoptime: stopped at 10 s and started at 13 s adds
            // 3 s.
            totalstoptime += a - stoptimestamp;
            stoptimestamp = a;
            isstopped = false;
        }

        /// <summary>
        /// Ruft die aktuelle, Spieluhr relevante Zeit ab.
        /// </summary>
        /// <returns>Gibt die Anzahl der Sekunden zurück.</returns>
        public double GetIngameTime()
        {
            // While stopped, the game clock stays frozen at the time of Stop, minus earlier
            // pauses.
            if (isstopped)
                return stoptimestamp - totalstoptime;
            return Game.Engine.Time.GetCurrentTime() - totalstoptime;
        }
        /// <summary>
        /// Ruft die benötigte Zeit seit der Initialisierung der Uhr ab.
        /// </summary>
        /// <returns>Gibt die Sekunden zurück.</returns>
        public double GetElapsedTime()
        {
            // starttimestamp is raw engine time, so pauses already taken out of GetIngameTime make
            // this value shrink accordingly.
            return GetIngameTime() - starttimestamp;
        }
        /// <summary>
        /// Ruft die benötigte Zeit seit dem letzten aufruf dieser Funktion, mit übereinstimmendem Zeitstempelnamen, ab.
        /// </summary>
        /// <param name="name">Der name des zeitstempels auf den Basiert werden soll.</param>
        /// <returns>Gibt die Zeit in Sekunden zurück.</returns>
        public double GetElapsedTimeSinceTimeStamp(string name)
        {
            double v = this.GetIngameTime();
            // The first call for a name stores the current time and returns 0.
            if (!(this.lastelapsed.ContainsKey(name)))
                this.lastelapsed.Add(name, v);
            double r = v - (this.lastelapsed[name]);
            // Each call moves the stamp forward, so repeated calls return the time between calls.
            this.lastelapsed[name] = v;
            return r;
        }
        /// <summary>
        /// Löscht alle Zeitstempel.
        /// </summary>
        public void ClearElapsedTimeStamps()
        {
            this.lastelapsed.Clear();
        }
    }
}
