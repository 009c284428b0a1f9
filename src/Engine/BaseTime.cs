using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Game.Engine
{
    /// <summary>
    /// Eine Liste von Timern, die das Updaten aller angehängten Timer erlaubt.
    /// </summary>
    public class BaseTimerManager : List<BaseTimer>
    {
        /// <summary>
        /// Die Uhr, die benutzt hier genutzt wird.
        /// </summary>
        protected IngameTime time;

        /// <summary>
        /// Ruft die Uhr dieser Klasse ab. Wenn diese nicht übernommen wird, wird versucht die "Game.Engine.Time"-Standart Uhr zu übernehmen.
        /// </summary>
        /// <returns>Gibt die Uhr zurück.</returns>
        protected IngameTime GetTimeSystem()
        {
            // A manager without its own clock falls back to the shared IngameTime.Current.
            if (time != null)
                return time;
            return IngameTime.Current;
        }

        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        public BaseTimerManager()
        {
        }
        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="timesystem">Die zu verwendene Uhr. Kann Null sein.</param>
        public BaseTimerManager(IngameTime timesystem)
        {
            time = timesystem;
        }

        /// <summary>
        /// Aktualisiert alle registrierten Timer.
        /// </summary>
        public void UpdateAllTimers()
        {
            // A copy is walked, so a timer callback may add or remove timers in this manager.
            foreach (var i in this.ToArray())
                i.Update();
        }

        /// <summary>
        /// Startet einen neuen Timer, dessen Update-Rythmus von diesem BaseTimerManagerabhängt.
        /// </summary>
        /// <param name="interval">Gibt den Update-Rythmus an.</param>
        /// <returns>Gibt ein Referens auf den neuerstellten Timer zurück.</returns>
        public BaseTimer StartTimer(double interval)
        {
            return StartTimer(null, interval, false);
        }
        /// <summary>
        /// Startet einen neuen Timer, dessen Update-Rythmus von diesem BaseTimerManager abhängt.
        /// </summary>
        /// <param name="callback">Deklariert, welche Funktion vom zu erstellendem Timer aufgerufen wird.</param>
        /// <param name="interval">Gibt den Update-Rythmus an.</param>
        /// <returns>Gibt ein Referens auf den neuerstellten Timer zurück.</returns>
        public BaseTimer StartTimer(Action<BaseTimer, double, double> callback, double interval)
        {
            return StartTimer(callback, interval, false);
        }
        /// <summary>
        /// Startet einen neuen Timer, dessen Update-Rythmus von diesem BaseTimerManager abhängt.
        /// </summary>
        /// <param name="interval">Gibt den Update-Rythmus an.</param>
        /// <param name="stopped">Gibt an ob der Timer bereits zu beginn Gestoppt werden soll.</param>
        /// <returns>Gibt ein Referens auf den neuerstellten Timer zurück.</returns>
        public BaseTimer StartTimer(double interval, bool stopped)
        {
            return StartTimer(null, interval, stopped);
        }
        /// <summary>
        /// Startet einen neuen Timer, dessen Update-Rythmus von diesem BaseTimerManager abhängt.
        /// </summary>
        /// <param name="callback">Deklariert, welche Funktion vom zu erstellendem Timer aufgerufen wird.</param>
        /// <param name="interval">Gibt den Update-Rythmus an.</param>
        /// <param name="stopped">Gibt an ob der Timer bereits zu beginn Gestoppt werden soll.</param>
        /// <returns>Gibt ein Referens auf den neuerstellten Timer zurück.</returns>
        public BaseTimer StartTimer(Action<BaseTimer, double, double> callback, double interval, bool stopped)
        {
            // The manager's clock is passed on, so timers share it; if it is null they use
            // IngameTime.Current.
            BaseTimer i = new BaseTimer(this, this.time, interval, stopped);
            if (callback != null)
                i.Elapsed += callback;
            this.Add(i);
            return i;
        }
        /// <summary>
        /// Löscht den Timer aus dem Timermanager und Disposed ihn.
        /// </summary>
        /// <param name="timer">Der zu disposende Timer.</param>
        public void DisposeTimer(BaseTimer timer)
        {
            // Removed first, then disposed. BaseTimer.Dispose calls back here, and its isDisposing
            // flag stops the loop.
            if (Contains(timer))
                Remove(timer);
            timer.Dispose();
        }
    }

    /// <summary>
    /// Stellt einen Timer dar, der ein anpassbares Interval besitzt und einen Event aufrufen kann.
    /// </summary>
    public class BaseTimer : IDisposable
    {
        /// <summary>
        /// Der Zeitstempel des letzten Updates.
        /// </summary>
        protected double lastupdatetimestamp;
        /// <summary>
        /// Der Zeitstempel des letzten Elapsed-Aufrufens.
        /// </summary>
        protected double lastelapsedtimestamp;
        /// <summary>
        /// Der Zeitstempel des letzten Stopvorgangs.
        /// </summary>
        protected double stoptimestamp;
        /// <summary>
        /// Der aufsummierte Zeitaufwand.
        /// </summary>
        protected double totalstoptime;
        /// <summary>
        /// Gibt an ob der Timer Gestoppt ist.
        /// </summary>
        protected bool isstopped;
        /// <summary>
        /// Der Timermanager der diese Klasse verwaltet.
        /// </summary>
        protected BaseTimerManager parentmanager;
        /// <summary>
        /// Die Uhr, die benutzt hier genutzt wird.
        /// </summary>
        protected IngameTime time;

        /// <summary>
        /// Ruft die Uhr dieser Klasse ab. Wenn diese nicht übernommen wird, wird versucht die "Game.Engine.Time"-Standart Uhr zu übernehmen.
        /// </summary>
        /// <returns>Gibt die Uhr zurück.</returns>
        protected IngameTime GetTimeSystem()
        {
            // A timer without its own clock falls back to IngameTime.Current.
            if (time != null)
                return time;
            return IngameTime.Current;
        }

        /// <summary>
        /// Event, der ausgelöst wird, wenn eine zeitliche Wiederholung abgelaufen ist.
        /// </summary>
        public event Action<BaseTimer, double, double> Elapsed;
        /// <summary>
        /// Löst den Event Elapsed aus.
        /// </summary>
        /// <param name="time">Die angeforderte Zeit.</param>
        /// <param name="overelapsed">Der Überhang.</param>
        protected void OnElapsed(double time, double overelapsed)
        {
            // Only raised when there are subscribers.
            if (Elapsed != null)
                Elapsed(this, time, overelapsed);
        }

        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="interval">Der Update-Rythmus.</param>
        public BaseTimer(double interval)
            : this(null, interval, false)
        {
        }
        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="interval">Der Update-Rythmus.</param>
        /// <param name="stopped">Gibt an ob der Timer bereits zu beginn Gestoppt werden soll.</param>
        public BaseTimer(double interval, bool stopped)
            : this(null, interval, stopped)
        {
        }
        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="timesystem">Die zu verwendene Uhr. Kann Null sein.</param>
        /// <param name="interval">Der Update-Rythmus.</param>
        public BaseTimer(IngameTime timesystem, double interval)
            : this(timesystem, interval, false)
        {
        }
        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="timesystem">Die zu verwendene Uhr. Kann Null sein.</param>
        /// <param name="interval">Der Update-Rythmus.</param>
        /// <param name="stopped">Gibt an ob der Timer bereits zu beginn Gestoppt werden soll.</param>
        public BaseTimer(IngameTime timesystem, double interval, bool stopped)
            : this(null, timesystem, interval, stopped)
        {
        }

        /// <summary>
        /// Der Update-Rythmus.
        /// </summary>
        protected double intervaltime = 1d;

        /// <summary>
        /// Initialisiert die Klasse.
        /// </summary>
        /// <param name="parent">Der Timermanager in der sich diese Timerinstanz befindet.</param>
        /// <param name="timesystem">Die zu verwendene Uhr. Kann Null sein.</param>
        /// <param name="interval">Der Update-Rythmus.</param>
        /// <param name="stopped">Gibt an ob der Timer bereits zu beginn Gestoppt werden soll.</param>
        public BaseTimer(BaseTimerManager parent, IngameTime timesystem, double interval, bool stopped)
        {
            parentmanager = parent;
            time = timesystem;
            // All stamps start at the current game time, so the first interval counts from
            // creation.
            double v = GetTimeSystem().GetIngameTime();
            lastupdatetimestamp = lastelapsedtimestamp = stoptimestamp = v;
            intervaltime = interval;
            isstopped = stopped;
        }

        /// <summary>
        /// Stoppt den Timer.
        /// </summary>
        public void Stop()
        {
            // A disposed timer ignores Stop and Start.
            if (isDisposed) return;
            stoptimestamp = GetTimeSystem().GetIngameTime();
            isstopped = true;
        }
        /// <summary>
        /// Startet den Timer.
        /// </summary>
        public void Start()
        {
            if (isDisposed || !isstopped) return;
            double v = GetTimeSystem().GetIngameTime();
            // The paused span is added to totalstoptime so that GetElapsedTime skips it.
            totalstoptime += v - stoptimestamp;
            stoptimestamp = v;
            isstopped = false;
        }

        /// <summary>
        /// Ruft die Zeit seit der letzten Interval aufruf ab. Wenn die zeit vergangen ist, wird der Event erstellt, und der Überhang angehängt.
        /// </summary>
        /// <param name="basetime">Die der Referenzpunkt der auszuwertenden Zeit.</param>
        /// <returns>Gibt die aktuell vergangene Zeit zurück.</returns>
        public double GetElapsedTime(double basetime)
        {
            // While stopped, the elapsed time stays as it was at the stop.
            if (isstopped)
                return stoptimestamp - totalstoptime - lastelapsedtimestamp;
            return basetime - totalstoptime - lastelapsedtimestamp;
        }
        /// <summary>
        /// Ruft die Zeit seit der letzten Interval aufruf ab. Wenn die zeit vergangen ist, wird der Event erstellt, und der Überhang angehängt.
        /// </summary>
        /// <returns>Gibt die aktuell vergangene Zeit zurück.</returns>
        public double GetElapsedTime()
        {
            return GetElapsedTime(GetTimeSystem().GetIngameTime());
        }
        /// <summary>
        /// Berechnet den Update-Zyklus des Timers. Wenn die Zeit abgelaufen ist, wird ein Event ausgelöst, und der Überhang angehängt.
        /// </summary>
        public void Update()
        {
            if (isDisposed) return;
            if (!isstopped)
            {
                // The interval must be positive. A value of 0 or less stays met after each firing,
                // and Update never returns.
                while (this.GetElapsedTime() >= intervaltime)
                {
                    double vtime = GetTimeSystem().GetIngameTime();
                    double vm = GetElapsedTime(vtime);
                    // The third argument is the interval minus the actual elapsed time, negative
                    // when late: interval 1 s, elapsed 1.3 s gives -0.3.
                    this.OnElapsed(vtime, (intervaltime - vm));
                    // The stamp is stored minus totalstoptime, matching how GetElapsedTime
                    // subtracts it.
                    this.lastelapsedtimestamp = vtime - totalstoptime;
                }
            }
            // Updated even while stopped.
            this.lastupdatetimestamp = GetTimeSystem().GetIngameTime();
        }

        /// <summary>
        /// Event, der ausgelöst wird, wenn die Instanz disposed wird und eine Methode Wahr zurückgibt.
        /// </summary>
        public event Func<IDisposable, bool> Disposing;
        /// <summary>
        /// Löst den Event Disposing aus.
        /// </summary>
        /// <returns>Gibt wahr zurück, falls alle abonierten Funktionen Wahr zurück gaben.</returns>
        protected virtual bool OnDisposing()
        {
            // Every subscriber is asked in order, and the first one that returns false cancels the
            // dispose.
            if (Disposing != null)
                foreach (Func<IDisposable, bool> i in Disposing.GetInvocationList())
                    if (!i(this))
                        return false;
            return true;
        }

        /// <summary>
        /// Event, der ausgelöst wird, wenn die Instanz disposed wurde.
        /// </summary>
        public event Action<IDisposable> Disposed;
        /// <summary>
        /// Löst den Event Disposed aus.
        /// </summary>
        protected virtual void OnDisposed()
        {
            if (Disposed != null)
                Disposed(this);
            // Set after the Disposed handlers run, so they still see the timer as not disposed.
            isDisposed = true;
        }
        /// <summary>
        /// Gibt an ob die Instanz disposed wurde.
        /// </summary>
        protected bool isDisposed;
        /// <summary>
        /// Gibt an ob die Instanz gerade disposed wird.
        /// </summary>
        protected bool isDisposing;
        /// <summary>
        /// Dispose die Instanz, falls sie nicht gerade disposed wird oder bereits disposed wurde.
        /// </summary>
        public virtual void Dispose()
        {
            if (isDisposed || isDisposing)
                return;
            // Set before the handlers and the manager run, so re-entrant Dispose calls, including
            // the one from DisposeTimer, return at once; cleared again when a handler cancels.
            isDisposing = true;
            if (!this.OnDisposing())
            {
                isDisposing = false;
                return;
            }
            if (parentmanager != null)
                parentmanager.DisposeTimer(this);
            isDisposing = false;
            OnDisposed();
        }
    }
}
