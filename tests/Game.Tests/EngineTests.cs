/*
 * Exercises the engine's clocks and bookkeeping with real sleeps: Time against Stopwatch, the
 * pausable IngameTime and its per-key stamps, BaseTimerManager timers that fire, pause, restart
 * and leave the manager, and IdCache reuse. Two tests change private static fields of Time by
 * reflection and restore them in finally blocks, because every test shares Time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Game.Engine;
using Xunit;

namespace Game.Tests
{
    public class EngineTests
    {
        // The clocks count seconds from the counter, and a timer fires per interval of game time.
        [Fact]
        public void ClocksCountSecondsAndATimerFiresOncePerIntervalWithItsOvershoot()
        {
            double now = Time.GetCurrentTime();
            // Seconds on the Stopwatch counter, matched to two decimals.
            Assert.Equal((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency, now, 2);

            var clock = new IngameTime();
            var manager = new BaseTimerManager(clock);
            var fired = new List<double>();
            var timer = manager.StartTimer((t, time, overshoot) => fired.Add(overshoot), 0.05);
            manager.UpdateAllTimers();
            Assert.Empty(fired);
            Thread.Sleep(80);
            manager.UpdateAllTimers();
            manager.UpdateAllTimers();
            Assert.Single(fired);
            // Eighty ms against a 0.05 s interval fires once over two updates; the overshoot is
            // negative, about −0.03 for 30 ms late, with room for sleep slack.
            Assert.InRange(fired[0], -0.2, -0.025);

            timer.Stop();
            Thread.Sleep(80);
            manager.UpdateAllTimers();
            Assert.Single(fired);
            timer.Start();
            // After Start the elapsed time begins near zero, so the 80 ms while stopped are not
            // counted; 60 ms later the interval has passed again.
            Assert.InRange(timer.GetElapsedTime(), 0, 0.03);
            Thread.Sleep(60);
            manager.UpdateAllTimers();
            Assert.Equal(2, fired.Count);

            timer.Dispose();
            Assert.Empty(manager);
        }

        [Fact]
        public void AStoppedIngameClockLeavesThePauseOut()
        {
            var clock = new IngameTime();
            Assert.Equal(0, clock.GetElapsedTimeSinceTimeStamp("a"));
            Thread.Sleep(50);
            double before = clock.GetIngameTime();
            clock.Stop();
            Thread.Sleep(100);
            Assert.Equal(before, clock.GetIngameTime(), 2);
            clock.Start();
            Assert.Equal(before, clock.GetIngameTime(), 2);
            // The first read of a key returns 0 and sets its stamp; the next covers the 50 ms
            // before the stop but not the 100 ms pause, and each read resets the stamp, hence near
            // 0 right after.
            Assert.InRange(clock.GetElapsedTimeSinceTimeStamp("a"), 0.045, 0.09);
            Assert.InRange(clock.GetElapsedTimeSinceTimeStamp("a"), 0, 0.01);
            Assert.Equal(0, clock.GetElapsedTimeSinceTimeStamp("b"));
            // The ingame clock trails real time by about the paused 100 ms.
            Assert.InRange(Time.GetCurrentTime() - clock.GetIngameTime(), 0.095, 0.15);
        }

        [Fact]
        public void AStoppedTimeStandsStill()
        {
            var stopped = typeof(Time).GetField("isstopped", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                Time.Stop();
                double at = Time.GetCurrentTime();
                Thread.Sleep(20);
                Assert.Equal(at, Time.GetCurrentTime());
                Assert.True(Time.isStopped);
            }
            finally
            {
                // Clearing the flag directly sets Time running again for the tests that follow.
                stopped.SetValue(null, false);
            }
        }

        [Fact]
        public void ATimerCreatedStoppedWaitsForStart()
        {
            var manager = new BaseTimerManager();
            int fired = 0;
            var timer = manager.StartTimer((t, time, overshoot) => fired++, 0.02, true);
            Thread.Sleep(40);
            manager.UpdateAllTimers();
            Assert.Equal(0, fired);
            timer.Start();
            manager.UpdateAllTimers();
            // Created stopped by the third argument, the timer ignores the 40 ms before Start, so
            // an update right after Start does not fire.
            Assert.Equal(0, fired);
        }

        [Fact]
        public void TheIdCacheHandsBackTheLowestFreedId()
        {
            var ids = new IdCache();
            for (int i = 0; i < 5; i++)
                ids.GetNextId();
            ids.UnuseId(3);
            ids.UnuseId(1);
            ids.UnuseId(1);
            Assert.Equal(1ul, ids.GetNextId());
            Assert.Equal(3ul, ids.GetNextId());
            Assert.Equal(5ul, ids.GetNextId());
            ids.UnuseId(5);
            Assert.Equal(5ul, ids.GetNextId());
            ids.UnuseId(5);
            ids.UnuseId(5);
            Assert.Equal(5ul, ids.GetNextId());
            Assert.Equal(6ul, ids.GetNextId());
        }

        [Fact]
        public void ATimerLeavesItsManagerDuringAnUpdateAndAfterACancelledDispose()
        {
            var manager = new BaseTimerManager();
            int fired = 0;
            manager.StartTimer((t, time, overshoot) => t.Dispose(), 0.01);
            var kept = manager.StartTimer((t, time, overshoot) => fired++, 0.01);
            Thread.Sleep(30);
            // The first timer disposes itself inside its own callback during the update; the
            // second still fires once.
            manager.UpdateAllTimers();
            Assert.Equal(1, fired);
            Assert.Same(kept, Assert.Single(manager));

            bool cancel = true;
            // A Disposing handler returning false keeps the timer registered; once it returns
            // true, Dispose removes it.
            kept.Disposing += d => !cancel;
            kept.Dispose();
            Assert.Single(manager);
            cancel = false;
            kept.Dispose();
            Assert.Empty(manager);
        }

        [Fact]
        public void WithoutTheHighResolutionCounterTheClockCountsRealTime()
        {
            var qpf = typeof(Time).GetField("isUsingQPF", BindingFlags.NonPublic | BindingFlags.Static);
            object used = qpf.GetValue(null);
            try
            {
                qpf.SetValue(null, false);
                var watch = Stopwatch.StartNew();
                long start = Time.GetCurrentTicks();
                Thread.Sleep(100);
                long ticks = Time.GetCurrentTicks() - start;
                // With the high-resolution counter off, ticks are 100 ns, so ticks / 1e4 is
                // milliseconds and must match the Stopwatch within 10%.
                Assert.InRange(ticks / 1e4 / watch.Elapsed.TotalMilliseconds, 0.9, 1.1);
            }
            finally
            {
                qpf.SetValue(null, used);
            }
        }
    }
}
