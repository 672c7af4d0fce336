// The start and navigation, played through the host's typed commands.
using System.IO;
using Xunit;

public class MenuTests
{
	[Fact]
	public void ClassicOpensTheLevelSelectWithTheCarParkedAtLevelOne() {
		string screen = Host.Run(new[] { "show", "tap ClassicButton", "wait 1", "show" });
		Assert.Contains("scene: MainMenu", screen);
		Assert.Contains("Scene loaded: TrackGame", screen);
		// A fresh player has only level 1 open; level 11 stays locked.
		Assert.Contains("levels: 1:open 2:grey 3:grey 4:grey 5:grey 6:grey 7:grey 8:grey 9:grey 10:grey 11:locked", screen);
		Assert.Contains("car parked at level 1", screen);
	}

	[Fact]
	public void HoldingTheCheatButtonUnlocksEveryLevelButThoseThatNeedTheFullVersion() {
		string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		// Over five seconds held unlocks levels 1 to 10 and saves 55 as the unlock, but 11 stays
		// locked.
		string screen = Host.Run(new[] { "press CheatButton", "wait 5.5", "tap ClassicButton", "release CheatButton", "wait 1", "show" }, prefs);
		Assert.Contains("levels: 1:open+cup 2:open+cup 3:open+cup 4:open+cup 5:open+cup 6:open+cup 7:open+cup 8:open+cup 9:open+cup 10:open+cup 11:locked+cup", screen);
		Assert.Contains("\\u0022lastUnlockedTrackLevel\\u0022:55", File.ReadAllText(prefs));
	}

	[Fact]
	public void ACheatButtonHeldUnderFiveSecondsUnlocksNothing() {
		string screen = Host.Run(new[] { "press CheatButton", "wait 4", "tap ClassicButton", "release CheatButton", "wait 1", "show" });
		Assert.Contains("levels: 1:open 2:grey", screen);
	}

	[Fact]
	public void TheMenuButtonGoesBackToTheMainMenu() {
		string screen = Host.Run(new[] { "tap ClassicButton", "wait 1", "tap MenuButton", "wait 1", "show" });
		// Only the output from the menu tap on is checked, so lines from the start of the run
		// cannot satisfy the asserts.
		string after = screen.Substring(screen.IndexOf("> tap MenuButton"));
		Assert.Contains("Scene loaded: MainMenu", after);
		Assert.Contains("scene: MainMenu", after);
	}
}
