/*
 * Static rate limiter and rotating picker for presence text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RichPresenceHelper
{
	private static int _index = 1000;
	private static float _lastUpdate = -1000;

	public static void UpdatePresence()
	{
		var diff = Math.Abs(Time.time - _lastUpdate);
		if (diff < 60)
			return;
		_lastUpdate = Time.time;
	}

	/// <summary>
	/// Cycles through the list and reshuffles on wrap; the index starts past the end, so the first
	/// call shuffles and returns item 0.
	/// </summary>
	private static string GetNextPresence(List<string> strings)
	{
		_index++;
		if (_index >= strings.Count)
		{
			_index = 0;
			strings.Shuffle();
		}
		return strings[_index];
	}
}
