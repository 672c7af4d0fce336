// The more-apps icon: spotlight fetched from the server stand-in, icon shown, equation, store URL.
using Xunit;

public class MoreAppsTests : ServerTest
{
	[Fact]
	public void TheIconGetsTheServedImagesSizeAndItsPanelSlidesBackIntoView() {
		ServerUp();
		// After 0.05 seconds the icon is at x 610; after two more seconds it is expected at x 10.
		string screen = Host.Run(new[] { "wait 0.05", "show", "wait 2", "show" });
		Assert.Contains("more apps: icon 64x64 at (610.0, 6.0)", screen);
		Assert.Contains("more apps: icon 64x64 at (10.0, 6.0)", screen);
	}

	[Fact]
	public void TappingTheIconAndPassingTheEquationOpensTheServedUrl() {
		ServerUp();
		// Splitting at the answer leaves the output before answering in steps[0] and after it in
		// steps[1].
		string[] steps = Host.Run(Play("wait 2", "tap MoreAppsIcon", "show", "answer right")).Split("> answer ");
		Assert.Contains("popups: EquationPopup", steps[0]);
		Assert.DoesNotContain("Opening URL", steps[0]);
		Assert.Contains("Opening URL: https://example.com/store/more-apps", steps[1]);
	}

	[Fact]
	public void WithTheServerDownThePanelStaysOutOfView() {
		string screen = Host.Run(new[] { "wait 3", "show" });
		// With no server the icon never arrives and the panel stays at x 610.
		Assert.Contains("more apps: no icon at (610.0, 6.0)", screen);
	}
}
