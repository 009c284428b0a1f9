/*
 * Static lists of load, per-update (time, elapsed) and commit callbacks shared across the program.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Game.Interface;

namespace Game.GameLogic
{
	public class Resources
	{
		public static List<ThreadStart> Load = new List<ThreadStart>();
		public static List<Action<double, double>> Update = new List<Action<double, double>>();
		public static List<Action> Commit = new List<Action>();
	}
}
