/*
 * Adds a ForEach extension for any sequence, calling the action on each item in order.
 */
using System;
using System.Collections.Generic;

namespace System
{
	public static class IEnumerableExtension
	{
		public static void ForEach<t>(this IEnumerable<t> enumerable, Action<t> action)
		{
			foreach (var item in enumerable)
				action(item);
		}
	}
}
