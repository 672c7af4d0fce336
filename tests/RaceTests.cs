// Classic levels played through the host: programming the car, tutorials, the race, lives, victory, zoom.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RaceTests : ServerTest
{
	/// <summary>"Key Up Right" -> the drags that put them in slots 0, 1, 2.</summary>
	public static IEnumerable<string> Program(string cards) {
		// Key keeps its name and each other word gets Arrow appended, so "Up" drags UpArrow; the
		// word's index is the slot.
		return cards.Split(' ').Select((c, i) => "drag " + (c == "Key" ? c : c + "Arrow") + " slot:" + i);
	}

	/// <summary>The output cut after each show: the logs since the last screen, then the screen.</summary>
	public static string[] Screens(string output) { return Regex.Split(output, @"(?<=> show\n(?:(?!> ).*\n)*)(?=> )"); }

	/// <summary>Unlocks every level by the cheat, opens the level and plays the commands; the screens shown, in order.</summary>
	static string[] Level(int level, params string[] commands) {
		// Fresh prefs each time, so no test sees another's progress.
		string prefs = NewPrefs();
		Host.Run(Cheat, prefs);
		return Level(prefs, level, commands);
	}

	static string[] Level(string prefs, int level, IEnumerable<string> commands) {
		return Screens(Host.Run(new[] { "tap ClassicButton", "wait 1", "tap Level" + level, "wait 3" }.Concat(commands), prefs));
	}

	/// <summary>
	/// Returns an array so it can be passed where a params list is expected.
	/// </summary>
	static string[] Then(string cards, params string[] commands) { return Program(cards).Concat(commands).ToArray(); }

	[Fact]
	public void ArrowsGoIntoSlotsFromTheirButtonsAndBackWithTheKeyAlwaysFirst() {
		// Dropping the key on slot 3 is expected to put it first and pack the arrows, from Right -
		// Right - to Key Right Right -; dragging to 0,0 sends an arrow home and Reset returns
		// every card to its button.
		string[] s = Level(4, "drag RightArrow slot:0", "drag RightArrow slot:2", "show", "drag UpArrow 0,0", "show",
			"drag Key slot:3", "show", "drag slot:2 slot:3", "drag slot:1 0,0", "show", "tap ResetButton", "show");
		Assert.Contains("UpArrow 1, DownArrow 0 (off), RightArrow 0 (off)\nslots: Right - Right -", s[0]);
		Assert.Contains("UpArrow 1, DownArrow", s[1]);
		Assert.Contains("Key 0 (off)", s[2]);
		Assert.Contains("slots: Key Right Right -", s[2]);
		Assert.Contains("RightArrow 1\nslots: Key - - Right", s[3]);
		Assert.Contains("Key 1, LeftArrow 0 (off), UpArrow 1, DownArrow 0 (off), RightArrow 2\nslots: - - - -", s[4]);
	}

	[Fact]
	public void AnArrowOnAFilledSlotSwapsWithASlotsArrowOrSendsTheOccupantHome() {
		// Moving slot 1 onto slot 2 swaps Up and Down; RightArrow dropped on Down's slot sends
		// Down home.
		string[] s = Level(6, "drag UpArrow slot:1", "drag DownArrow slot:2", "drag slot:1 slot:2", "show", "drag RightArrow slot:1", "wait 1", "show");
		Assert.Contains("slots: - Down Up - -", s[0]);
		Assert.Contains("DownArrow 1, RightArrow 1\nslots: - Right Up - -", s[1]);
	}

	[Fact]
	public void LevelOneTheFirstTimeRunsTheHandTutorialWhichHoldsTheCarAndTheArrows() {
		// The first key drop and start fall inside the tutorial and are expected to do nothing;
		// after six more seconds the same steps win.
		string[] s = Screens(Host.Run(new[] { "tap ClassicButton", "wait 1", "tap Level1", "wait 4", "drag Key slot:0", "tap Car", "wait 1", "show",
			"wait 6", "drag Key slot:0", "tap Car", "wait 3", "show" }));
		Assert.Contains("popups: TutorialHand", s[0]);
		Assert.Contains("slots: - strip", s[0]);
		Assert.Contains("CarIdle", s[0]);
		Assert.Contains("DING DING", s[1]);
	}

	[Fact]
	public void AfterTheSecondTutorialLevelTwoStillHasItsOneUpArrow() {
		string prefs = NewPrefs();
		Host.Run(WinLevel1, prefs);
		// The 14-second wait outlasts level 2's tutorial before the arrow is placed.
		string screen = Host.Run(new[] { "tap ClassicButton", "wait 1", "tap Level2", "wait 14", "drag UpArrow slot:1", "show" }, prefs);
		Assert.Contains("UpArrow 0 (off), DownArrow 0 (off), RightArrow 0 (off)\nslots: - Up", screen);
	}

	[Fact]
	public void LevelOneWonUnlocksLevelTwoWhichLoadsAfterTheVictoryScreen() {
		string[] s = Screens(Host.Run(WinLevel1.Concat(new[] { "show", "wait 7", "show" })));
		Assert.Contains("popups: Victory", s[0]);
		Assert.Contains("level: 2 lives: X3", s[1]);
		Assert.Contains("popups: TutorialHand", s[1]);
	}

	[Fact]
	public void ALevelWithTurnsIsWonWithTheRightArrowsAndTheEndButtonGoesStraightOn() {
		string[] s = Level(3, Then("Key Up Right", "tap Car", "wait 6", "show", "tap EndGameButton", "wait 0.1", "show"));
		Assert.Contains("DING DING", s[0]);
		Assert.Contains("level: 4", s[1]);
	}

	[Fact]
	public void AWrongArrowCrashesIntoAWallAndCostsALifeAndTheProgramIsKeptOnRespawn() {
		// Right then Up hits a wall; after the respawn the program stays and the car is back at
		// its start, idle.
		string[] s = Level(3, Then("Key Right Up", "tap Car", "wait 4", "show", "wait 6", "show"));
		Assert.Contains("Boom", s[0]);
		Assert.Contains("lives: X2", s[0]);
		Assert.Contains("CarBroken", s[0]);
		Assert.Contains("Reset Level", s[1]);
		Assert.Contains("slots: Key Right Up strip", s[1]);
		Assert.Contains("car: (2.2, -8.0) speed 0.0 CarIdle", s[1]);
	}

	[Fact]
	public void AnObstacleTileCrashesTheCar() {
		string[] s = Level(5, Then("Key Right Down Right", "tap Car", "wait 5", "show"));
		Assert.Contains("Dead\nBoom", s[0]);
		Assert.Contains("lives: X2", s[0]);
	}

	[Fact]
	public void AnArrowDroppedOnTheKeySlotSendsTheKeyHomeAndTheStartFails() {
		string[] s = Level(2, "drag Key slot:0", "drag UpArrow slot:0", "tap Car", "wait 1", "show");
		Assert.Contains("Key 1, ", s[0]);
		Assert.Contains("slots: Up -", s[0]);
		Assert.Contains("lives: X2", s[0]);
		Assert.Contains("CarStartNoKey", s[0]);
	}

	[Fact]
	public void AnEmptySlotOrCrossingTheStartTwiceCostsALife() {
		// Key Right Left Left crosses the start twice, a lost life with no crash; removing slot 3
		// then leaves an empty slot.
		string[] s = Level(10, Then("Key Right Left Left", "tap Car", "wait 6", "show", "wait 4", "drag slot:3 0,0", "tap Car", "wait 5", "show"));
		Assert.Contains("lives: X2", s[0]);
		Assert.Contains("CarStart\n", s[0]);
		Assert.DoesNotContain("Boom", s[0]);
		Assert.Contains("Empty Input", s[1]);
		Assert.Contains("lives: X1", s[1]);
	}

	[Fact]
	public void DuringTheRaceTheProgramAndTheCarIgnoreTouchesUntilALifeIsLost() {
		// The drag, the removal, Reset and the second start all come while the car runs and must
		// change nothing; after the lost life a drag works again.
		string[] s = Level(3, Then("Key Right", "tap Car", "wait 0.5", "drag UpArrow slot:2", "drag slot:1 0,0", "tap ResetButton", "tap Car", "wait 1", "show",
			"wait 3", "drag UpArrow slot:2", "show"));
		Assert.Contains("UpArrow 1, DownArrow 0 (off), RightArrow 0 (off)\nslots: Key Right - strip", s[0]);
		Assert.Contains("lives: X3", s[0]);
		Assert.Contains("slots: Key Right Up strip", s[1]);
	}

	[Fact]
	public void ThreeLostLivesGoBackToLevelSelect() {
		// Each start with no program costs a life; the third sends the player back to level
		// select.
		string[] s = Level(1, "tap Car", "wait 2", "tap Car", "wait 2", "tap Car", "wait 6", "show");
		Assert.Contains("Lost all lives", s[0]);
		Assert.Contains("levels: 1:open+cup", s[0]);
		Assert.Contains("car parked at level 1", s[0]);

		// The computer car finishing and an empty slot take the last two lives together; a start pressed
		// while the defeat waits is ignored.
		s = CompetitionTests.Level(2, true, null, new[] { "tap Car", "wait 5" }.Concat(Then("Key Left Left Down Down Left", "tap Car", "wait 11", "tap Car", "wait 6", "show")).ToArray());
		Assert.Contains("Lost all lives", s[0]);
		Assert.Contains("levels: 1:open+cup 2:open+cup", s[0]);
	}

	[Fact]
	public void ASwitchOpensItsGateWhileAClosedGateCrashesTheCar() {
		// Going straight hits the closed gate; the longer route passes the switch first and wins.
		string[] s = Level(6, Then("Key Right Right", "tap Car", "wait 6", "show", "wait 4", "tap ResetButton", "drag Key slot:0", "drag UpArrow slot:1",
			"drag RightArrow slot:2", "drag DownArrow slot:3", "drag RightArrow slot:4", "tap Car", "wait 8", "show"));
		Assert.Contains("Boom", s[0]);
		Assert.Contains("car: (13.3, -8.0) speed 0.0 CarBroken", s[0]);
		Assert.Contains("DING DING", s[1]);
	}

	[Fact]
	public void ARespawnClosesTheGateAgain() {
		// The first try ends on an empty slot after the switch was passed; the straight route
		// after the respawn must hit the gate again.
		string[] s = Level(6, Then("Key Up Right Down", "tap Car", "wait 9", "show", "wait 3", "tap ResetButton", "drag Key slot:0", "drag RightArrow slot:1",
			"drag RightArrow slot:2", "tap Car", "wait 6", "show"));
		Assert.Contains("Empty Input", s[0]);
		Assert.Contains("Boom", s[1]);
	}

	[Fact]
	public void ATeleporterLandsTheCarBesideItsPartnerAndTakesNoArrow() {
		string[] s = Level(7, Then("Key Down Right", "tap Car", "wait 4", "show", "wait 4", "show"));
		Assert.Contains("car: (16.0, -8.8) speed 4.0", s[0]);
		Assert.Contains("DING DING", s[1]);
	}

	[Fact]
	public void ATeleporterThatLandedTheCarJumpsItBackOnItsNextPass() {
		// Level 11 needs the full version, so the paid prefs are used.
		string[] s = Level(CompetitionTests.Paid(true), 11, Then("Key Down Right Left Down", "tap Car", "wait 7", "show", "wait 1", "show"));
		Assert.Contains("car: (16.8, -8.0) speed 0.0", s[0]);
		Assert.Contains("car: (11.0, -8.0) speed 4.0", s[1]);
		Assert.DoesNotContain("Boom", string.Concat(s));
	}

	[Fact]
	public void ABoostSpeedsTheCarUpAndAStainSlowsIt() {
		// Speed is expected at 8.8 on the boost and 0.8 on the stain.
		string[] s = Level(8, Then("Key Down Right Right Down", "tap Car", "wait 3", "show", "wait 0.5", "show", "wait 6", "show"));
		Assert.Contains("ApplyBoost", s[0]);
		Assert.Contains("speed 8.8", s[0]);
		Assert.Contains("ApplyStain", s[1]);
		Assert.Contains("speed 0.8", s[1]);
		Assert.Contains("DING DING", s[2]);
	}

	[Fact]
	public void LevelTenWonUnpaidGoesBackToLevelSelectAndTheEndButtonDoesNothing() {
		// Unpaid, the win at level 10 brings the IAP popup; the end button must not move on, and
		// the game returns to level select.
		string[] s = Level(10, Then("Key Right Up Up Left Left", "tap Car", "wait 10", "tap EndGameButton", "wait 0.1", "show", "wait 3", "show"));
		Assert.Contains("level: 10", s[0]);
		Assert.Contains("popups: IAPPopup, Victory, EndGameButton", s[0]);
		Assert.Contains("car parked at level 10", s[1]);
	}

	[Fact]
	public void PaidLevelTenGoesOnToElevenAndTheLastLevelBackToLevelSelect() {
		// The second program is played on level 11, reached from the win at 10.
		string[] s = Level(CompetitionTests.Paid(true), 10, Then("Key Right Up Up Left Left", "tap Car", "wait 15", "show")
			.Concat(Then("Key Down Right Down Down Left", "tap Car", "wait 16", "show")));
		Assert.Contains("level: 11 lives: X3", s[0]);
		Assert.Contains("DING DING", s[1]);
		Assert.Contains("11:open+cup\ncar parked at level 11", s[1]);
	}

	[Fact]
	public void ZoomInHalvesTheCameraAndZoomOutGivesItBack() {
		// Two ZoomIn taps are expected to give size 5 and one ZoomOut size 10.
		string[] s = Screens(Host.Run(new[] { "tap ClassicButton", "wait 1", "tap Level1", "wait 3", "tap ZoomIn", "tap ZoomIn", "show", "tap ZoomOut", "show" }));
		Assert.Contains("camera size 5\n", s[0]);
		Assert.Contains("camera size 10\n", s[1]);
	}
}
