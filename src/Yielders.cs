using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Caches one WaitForSeconds per duration, so coroutines don't allocate a new one at every yield.
/// </summary>
public static class Yielders {
	private static Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

	public static WaitForSeconds Get(float seconds) {
		WaitForSeconds wait;
		if(!waits.TryGetValue(seconds, out wait)) {
			wait = new WaitForSeconds(seconds);
			waits.Add(seconds, wait);
		}
		return wait;
	}
}
