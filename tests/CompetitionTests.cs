// Competition levels against the computer car, with the full version bought in the menu, and the slot strip's scrolling.
using System;
using System.IO;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

public class CompetitionTests : ServerTest
{
	/// <summary>
	/// Lazy plays the purchase once for all tests in the run; store acceptance is on only for that
	/// run.
	/// </summary>
	static readonly Lazy<string> paid = new Lazy<string>(() => {
		string prefs = NewPrefs();
		UnityPurchasing.AcceptPurchasesForTests(true);
		Host.Run(Play("tap FullUnlockButton", "tap BuyButton", "answer right", "wait 0.1"), prefs);
		UnityPurchasing.AcceptPurchasesForTests(false);
		return prefs;
	});

	/// <summary>A copy of a player's saved data with the full version bought, every level unlocked by the cheat if asked.</summary>
	public static string Paid(bool cheat) {
		string prefs = NewPrefs();
		// Each caller gets its own copy, so one test's progress never reaches another's.
		File.Copy(paid.Value, prefs);
		if (cheat) Host.Run(Cheat, prefs);
		return prefs;
	}

	internal static string[] Level(int level, bool cheat, string cards, params string[] commands) {
		// A null cards string places nothing; otherwise the cards are dragged into slots 0, 1, 2
		// and so on before the commands.
		return RaceTests.Screens(Host.Run(new[] { "tap CompetitionButton", "wait 1", "tap Level" + level, "wait 3" }
			.Concat(cards == null ? new string[0] : RaceTests.Program(cards)).Concat(commands), Paid(cheat)));
	}

	[Fact]
	public void TheComputerCarFinishingFirstCostsALifeAndItsRouteStartsAgainOnRespawn() {
		// The car is expected to lose the race and a life each time, down to X1 after the respawn,
		// and never to win.
		string[] s = Level(1, false, "Key Up Up Up Left Left Down Down Right", "tap Car", "wait 11", "show", "wait 5", "tap Car", "wait 11", "show");
		Assert.Contains("FINISH", s[0]);
		Assert.Contains("lives: X2", s[0]);
		Assert.Contains("Reset Level", s[1]);
		Assert.Contains("lives: X1", s[1]);
		Assert.DoesNotContain("DING DING", string.Concat(s));
	}

	[Fact]
	public void ThePlayerFinishingFirstWinsAndUnlocksCompetitionLevelTwo() {
		string prefs = Paid(false);
		string[] s = RaceTests.Screens(Host.Run(new[] { "tap CompetitionButton", "wait 1", "show", "tap Level1", "wait 3" }
			.Concat(RaceTests.Program("Key Up Up Left Left Down Right")).Concat(new[] { "tap Car", "wait 7", "show", "wait 8", "show" }), prefs));
		Assert.Contains("levels: 1:open 2:grey", s[0]);
		Assert.Contains("DING DING", s[1]);
		Assert.Contains("lives: X3", s[1]);
		Assert.Contains("level: 2 lives: X3", s[2]);
		Assert.Contains("\\u0022lastUnlockedCompetitionLevel\\u0022:2", File.ReadAllText(prefs));
	}

	[Fact]
	public void TheTwoCarsMeetingCrash() {
		string[] s = Level(1, false, "Key Up Up Left Left Down Down Down Down", "tap Car", "wait 7", "show");
		Assert.Contains("lives: X2", s[0]);
		// Both cars must stand still at speed 0 and broken after meeting.
		Assert.Matches(@"\ncar: \(.*\) speed 0\.0 CarBroken\ncomputer car: \(.*\) speed 0\.0 CarBroken", s[0]);
	}

	[Fact]
	public void TheLastCompetitionLevelWonGoesBackToLevelSelect() {
		string[] s = Level(2, true, "Key Left Left Left Down Down Right Right Up", "tap Car", "wait 15", "show");
		Assert.Contains("ApplyBoost", s[0]);
		Assert.Contains("DING DING", s[0]);
		Assert.Contains("levels: 1:open+cup 2:open+cup", s[0]);
	}

	[Fact]
	public void HoldingScrollDownBringsTheSlotsPastTheViewIntoReach() {
		// Slot 14 lies past the view: the first drop leaves all fifteen slots empty with the strip
		// at the top (1.00), and after two seconds of ScrollDown the same drop lands and the strip
		// sits below 1.
		string[] s = Level(1, false, null, "drag UpArrow slot:14", "show", "press ScrollDown", "wait 2", "release ScrollDown", "drag UpArrow slot:14", "show");
		Assert.Contains("slots: - - - - - - - - - - - - - - - strip at 1.00", s[0]);
		Assert.Matches("slots: - - - - - - - - - - - - - - Up strip at 0\\.", s[1]);
	}

	[Fact]
	public void ADropNearTheEndOfTheViewScrollsTheStripOn() {
		string[] s = Level(1, false, null, "drag UpArrow slot:9", "wait 1", "show");
		Assert.Matches("slots: - - - - - - - - - Up - - - - - strip at 0\\.", s[0]);
	}

	[Fact]
	public void TheRaceBringsTheStripBackToTheTopAndLocksItUntilALifeIsLost() {
		// Without a key the start fails; while the car runs, ScrollDown must leave the strip at
		// 1.00, and after the lost life it must move it again.
		string[] s = Level(1, false, null, "press ScrollDown", "wait 1", "release ScrollDown", "tap Car", "press ScrollDown", "wait 0.5", "release ScrollDown", "show",
			"wait 2", "press ScrollDown", "wait 1", "release ScrollDown", "show");
		Assert.Contains("strip at 1.00", s[0]);
		Assert.Contains("CarStartNoKey", s[0]);
		Assert.DoesNotContain("strip at 1.00", s[1]);
	}
}
