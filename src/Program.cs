/*
 * Resets the clock, shows the engine window and loops while the window exists. Each pass handles
 * input and Windows messages, renders natively, updates game logic with the elapsed time and
 * forces a garbage collection. Exit only sets a flag, and the window is closed at the end of that
 * pass.
 */
using System;
using System.Windows.Forms;

using Game.Interface;
using Game.GameLogic;
using Game.Engine;
using Game.Input;
using Game.Geometry;
using Game.Math;
using System.Runtime.InteropServices;

namespace Game
{
    static class Program
    {
        [DllImport("Rendering.dll")]
        private static extern void DXUTRender3DEnvironment();

        private static bool EngineExit;

        public static void Exit()
        {
            EngineExit = true;
        }

        [STAThread]
        static void Main()
        {
            Time.Reset();
            GameEngineWindow window = new GameEngineWindow();
            window.Show();
            double current, minTime, lastTime;
            bool firstRun = true;

            current = Time.GetCurrentTime();

            minTime = 0;

            while (window.Created)
            {
                Benchmarking.BeginPerformanceEvent("InputHandling");
                InputHandling.Update();
                Benchmarking.EndPerformanceEvent();

                Benchmarking.BeginPerformanceEvent("Application.DoEvents");
                Application.DoEvents();
                Benchmarking.EndPerformanceEvent();

                // Ends the "C#" event begun in the previous pass, so that event covers logic and
                // collection plus this pass's input and message handling; the first pass has none
                // open, and the one left open by the last pass is ended after the loop.
                if (!firstRun)
                    Benchmarking.EndPerformanceEvent();

                firstRun = false;
                
                Benchmarking.BeginPerformanceEvent("C++");
                DXUTRender3DEnvironment();
                Benchmarking.EndPerformanceEvent();

                Benchmarking.BeginPerformanceEvent("C#");
                lastTime = Time.GetCurrentTime();
                // minTime is the time since the previous pass, e.g. 10.016 after 10.0 gives 0.016,
                // and game logic receives it as the elapsed time.
                minTime = lastTime - current;
                current = lastTime;

                Benchmarking.BeginPerformanceEvent("GameLogic.Update");
                GameLogic.GameLogic.Update(current, minTime);
                Benchmarking.EndPerformanceEvent();


                Benchmarking.BeginPerformanceEvent("GC.Collect");
                // Collecting and waiting for finalizers each pass means finalizers such as those
                // of PowerUp and Sprite run here, before the next input and render.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                Benchmarking.EndPerformanceEvent();

                if (EngineExit)
                    window.Close();
            }
            Benchmarking.EndPerformanceEvent();
        }
    }
}
