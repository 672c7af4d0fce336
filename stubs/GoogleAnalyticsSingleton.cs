// Stand-in for the Google Analytics plugin behind GoogleAnalyticsSingleton: each hit is one Debug.Log line.
using UnityEngine;

public class GoogleAnalyticsSingleton
{
	public static GoogleAnalyticsSingleton Instance { get; } = new GoogleAnalyticsSingleton();

	GoogleAnalyticsSingleton() { }

	/// <summary>Prints "Analytics event: category / action", with " / label" when a label is given.</summary>
	public void LogEvent(string category, string action, string label) {
		Debug.Log("Analytics event: " + category + " / " + action + (string.IsNullOrEmpty(label) ? "" : " / " + label));
	}

	public void LogEvent(string category, string action) { LogEvent(category, action, null); }

	public void LogScreen(string screen) { Debug.Log("Analytics screen: " + screen); }
}
