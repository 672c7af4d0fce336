using System;

public static class AppSettings
{
	// Set GAME_SERVER_HOST to point the game at another server (e.g. the stand-in on loopback).
	public static string serverHost = Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? "http://localhost:8080";
	public static string appName = "toycar";
}
