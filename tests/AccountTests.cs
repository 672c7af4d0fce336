// Progress saved, chained to the server stand-in and fetched back; ServerTest is shared with the purchase and more-apps tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public abstract class ServerTest : IDisposable
{
	/// <summary>
	/// Opens classic level 1, puts the key in the first slot and starts the car; the waits let the
	/// scene load and the race run.
	/// </summary>
	protected static readonly string[] WinLevel1 = { "tap ClassicButton", "wait 1", "tap Level1", "wait 10", "drag Key slot:0", "tap Car", "wait 3" };
	/// <summary>
	/// Holds the cheat button 5.5 seconds and taps Classic before letting go; MenuTests expects a
	/// hold of four seconds to unlock nothing.
	/// </summary>
	protected static readonly string[] Cheat = { "press CheatButton", "wait 5.5", "tap ClassicButton", "release CheatButton" };
	readonly string savedHost = AppSettings.serverHost;
	ServerStandIn server;

	protected ServerTest() { ServerDown(); }

	public void Dispose() {
		server?.Stop();
		AppSettings.serverHost = savedHost;
		UnityPurchasing.AcceptPurchasesForTests(false);
		UnityPurchasing.StoreReachableForTests(true);
	}

	/// <summary>
	/// Port 0 lets the system pick an unused port; the listener is stopped again, so the port is
	/// known but has no listener.
	/// </summary>
	static int FreePort() {
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	protected void ServerDown() { AppSettings.serverHost = "http://127.0.0.1:" + FreePort(); }

	protected void ServerUp() {
		server = ServerStandIn.Start("http://127.0.0.1:" + FreePort() + "/");
		AppSettings.serverHost = server.BaseAddress;
	}

	/// <summary>
	/// Builds the JSON by hand: kids is spliced in raw before the closing brace, so it must start
	/// with a comma; Request(2) sends {"task":2,"device":"&lt;id&gt;"}. Needs ServerUp first, since
	/// server is null otherwise, and it blocks on the reply.
	/// </summary>
	protected string Request(int task, string kids = "") {
		string body = "{\"task\":" + task + ",\"device\":\"" + SystemInfo.deviceUniqueIdentifier + "\"" + kids + "}";
		using var client = new HttpClient();
		return client.PostAsync(server.BaseAddress + "/request", new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
	}

	protected string Fetch() { return Request(2); }

	/// <summary>
	/// Task 12 stores one kid with the given track levels and both competition levels at 1; Seed(1,
	/// 3, 4) gives kid 1 level 3 unlocked and level 4 last played.
	/// </summary>
	protected void Seed(int id, int unlocked, int played) {
		Request(12, ",\"kids\":[{\"id\":" + id + ",\"state\":{\"lastUnlockedTrackLevel\":" + unlocked + ",\"lastPlayedTrackLevel\":" + played
			+ ",\"lastUnlockedCompetitionLevel\":1,\"lastPlayedCompetitionLevel\":1}}]");
	}

	/// <summary>
	/// Only a path is chosen, no file is made; passing the same path to several Host.Run calls
	/// carries saved data from one run to the next.
	/// </summary>
	protected static string NewPrefs() { return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); }

	/// <summary>The commands, with "answer right" / "answer wrong" worked out from the equation on screen when they are played.</summary>
	protected static IEnumerable<string> Play(params string[] commands) {
		// The iterator is lazy, so the equation is looked up only when the host asks for that
		// command, after the earlier ones have played. Text "3 + 4" splits into 3, +, 4: answer
		// right gives "answer 7", answer wrong "answer 8"; with no equation on screen they give
		// "answer 0" and "answer 1".
		foreach (string command in commands) {
			if (!command.StartsWith("answer ")) { yield return command; continue; }
			MenuEquation equation = UnityEngine.Object.FindObjectOfType<MenuEquation>();
			string[] terms = equation == null ? new[] { "0", "", "0" } : equation.equationText.text.Split(' ');
			yield return "answer " + (int.Parse(terms[0]) + int.Parse(terms[2]) + (command == "answer right" ? 0 : 1));
		}
	}
}

public class AccountTests : ServerTest
{
	[Fact]
	public void WinningLevelOneAndStartingAgainShowsLevelTwoOpen() {
		string prefs = NewPrefs();
		// The same prefs path is used for both runs, so the second sees the first's win.
		Assert.Contains("Analytics event: Player Action / Victory", Host.Run(WinLevel1, prefs));
		string screen = Host.Run(new[] { "tap ClassicButton", "wait 1", "show" }, prefs);
		Assert.Contains("levels: 1:open+cup 2:open 3:grey", screen);
	}

	[Fact]
	public void TheWinsChainReachesTheServerAndAFetchBringsItBack() {
		ServerUp();
		Host.Run(WinLevel1);
		Assert.Contains("\"lastUnlockedTrackLevel\":2", Fetch());
		string screen = Host.Run(new[] { "wait 0.1", "tap ClassicButton", "wait 1", "show" });
		Assert.Contains("levels: 1:open+cup 2:open 3:grey", screen);
	}

	[Fact]
	public void WithTheServerDownTheKidStaysFlaggedAndTheGameGoesOnUntilAChainReachesTheServer() {
		string prefs = NewPrefs(), saved = null;
		// The code after the show runs only when the host asks for the next command: saved
		// captures the prefs written while offline, then the server comes up before the menu tap.
		IEnumerable<string> Commands() {
			foreach (string command in Cheat.Append("wait 1").Append("show")) yield return command;
			saved = File.ReadAllText(prefs);
			ServerUp();
			yield return "tap MenuButton";
			yield return "wait 0.5";
		}
		string screen = Host.Run(Commands(), prefs);
		Assert.Contains("server not reached", screen);
		Assert.Contains("levels: 1:open+cup", screen);
		Assert.Contains("\\u0022FlagUpdate\\u0022:3", saved);
		Assert.Contains("\"lastUnlockedTrackLevel\":55", Fetch());
		Assert.Contains("\\u0022FlagUpdate\\u0022:0", File.ReadAllText(prefs));
	}

	[Fact]
	public void AFetchNeverLowersAnUnlockTakesTheServersLastPlayedAndAddsNewKids() {
		ServerUp();
		string prefs = NewPrefs();
		Host.Run(Cheat, prefs);
		// Kid 1 gets a lower unlock (3) than the cheat's and last played 4; kid 2 is new. The
		// screen must keep 10 open, follow the server's level 4 and the file must gain kid 2.
		Seed(1, 3, 4);
		Seed(2, 6, 6);
		string screen = Host.Run(new[] { "wait 0.1", "tap ClassicButton", "wait 1", "show" }, prefs);
		Assert.Contains("10:open+cup 11:locked+cup", screen);
		Assert.Contains("car parked at level 4", screen);
		Assert.Contains("\\u0022id\\u0022:2", File.ReadAllText(prefs));
	}
}
