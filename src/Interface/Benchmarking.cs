/*
 * Thin static wrappers pass begin and end performance-event markers to Rendering.dll. The begin
 * marker sends its event name as a Unicode string, and the end marker takes no arguments.
 */
using System.Runtime.InteropServices;

namespace Game.Interface
{
    class Benchmarking
    {
        [DllImport("Rendering.dll", CharSet = CharSet.Unicode)]
        static extern void BenchmarkingBeginPerformanceEvent(string eventname);
        
        [DllImport("Rendering.dll")]
        static extern void BenchmarkingEndPerformanceEvent();

        public static void BeginPerformanceEvent(string eventname)
        {
            BenchmarkingBeginPerformanceEvent(eventname);
        }

        public static void EndPerformanceEvent()
        {
            BenchmarkingEndPerformanceEvent();
        }
    }
}
