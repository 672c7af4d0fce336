// Buying the full version: the parental equation, the store stand-in, the unlock and the in-game popup.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : ServerTest
{
	[Fact]
	public void UnpaidCompetitionOpensTheBuyPopupWithTheStoresPrice() {
		string screen = Host.Run(new[] { "tap CompetitionButton", "show" });
		Assert.Contains("popups: BuyPopup", screen);
		Assert.Contains("PriceText: " + UnityPurchasing.Price, screen);
		Assert.DoesNotContain("Scene loaded: CompetitionGame", screen);
	}

	[Fact]
	public void BuyAsksAgainAfterAWrongAnswerAndTheStoresFailureOpensTheInternetPopup() {
		// answers[1] holds the wrong answer's output, answers[2] the right one's; the store is not
		// accepting purchases, so the right answer ends in a failure.
		string[] answers = Host.Run(Play("tap CompetitionButton", "tap BuyButton", "answer wrong", "show", "answer right", "show")).Split("> answer ");
		Assert.Contains("popups: BuyPopup, EquationPopup", answers[1]);
		Assert.DoesNotContain("Purchasing product", answers[1]);
		Assert.Contains("OnPurchaseFailed", answers[2]);
		Assert.Contains("popups: BuyPopup, InternetErrorPopup", answers[2]);
	}

	[Fact]
	public void AnAcceptedPurchaseIsSavedAndOpensLevelsPastTenAndTheCompetition() {
		string prefs = NewPrefs();
		UnityPurchasing.AcceptPurchasesForTests(true);
		string bought = Host.Run(Play("tap FullUnlockButton", "tap BuyButton", "answer right", "wait 0.1", "show", "tap CompetitionButton"), prefs);
		UnityPurchasing.AcceptPurchasesForTests(false);
		Assert.Contains("competition block: hidden, unlock button: hidden", bought);
		Assert.Contains("Scene loaded: CompetitionGame", bought);

		// A second run on the same prefs must still show the purchase, and the cheat then opens
		// level 11.
		string later = Host.Run(new[] { "wait 0.1", "show" }.Concat(Cheat).Append("wait 1").Append("show"), prefs);
		Assert.Contains("competition block: hidden, unlock button: hidden", later);
		Assert.Contains("10:open+cup 11:open+cup", later);
		Assert.DoesNotContain("IAPPopup", later);
	}

	[Fact]
	public void UnpaidPastLevelTenGetsTheInGamePopupWithThePriceAndLastPlayedCappedAtTen() {
		ServerUp();
		// The server holds 55 unlocked and 11 last played for an unpaid player; the car must park
		// at 10 and 11 stay locked.
		Seed(1, 55, 11);
		string screen = Host.Run(new[] { "wait 0.1", "tap ClassicButton", "wait 1", "show" });
		Assert.Contains("popups: IAPPopup", screen);
		Assert.Contains("IAPPrice: " + UnityPurchasing.Price, screen);
		Assert.Contains("10:open+cup 11:locked+cup", screen);
		Assert.Contains("car parked at level 10", screen);
	}

	[Fact]
	public void InGameClosingTheEquationBuysNothingAndTheStoresFailureOpensTheGamesInternetPopup() {
		// Closing the equation must buy nothing; the retry with the right answer fails at the
		// store and shows the internet popup above the IAP popup.
		string[] steps = Host.Run(Play("tap ClassicButton", "wait 1", "tap IAPButton", "tap IAPBuyButton", "tap EquationClose", "show",
			"tap IAPBuyButton", "answer right", "show")).Split("> answer ");
		Assert.Contains("popups: IAPPopup", steps[0]);
		Assert.DoesNotContain("Purchasing product", steps[0]);
		Assert.Contains("popups: InternetErrorPopup, IAPPopup", steps[1]);
	}

	[Fact]
	public void RestorePurchasesReportsThatThisPlatformCannot() {
		string screen = Host.Run(new[] { "tap RestoreButton", "wait 0.1", "show" });
		Assert.Contains("RestorePurchases FAIL. Not supported on this platform", screen);
		Assert.Contains("competition block: shown, unlock button: shown", screen);
	}

	[Fact]
	public void OfflineTheIAPButtonOpensTheInternetPopupUntilTheStoreIsRetriedThirtySecondsOn() {
		UnityPurchasing.StoreReachableForTests(false);
		// The store becomes reachable between the first popup close and the 25-second wait. Each
		// piece after the split starts with a show's screen and runs to the next show, so shows[2]
		// holds the second screen and the six-second wait in which the store is expected to
		// initialise.
		IEnumerable<string> Commands() {
			foreach (string command in new[] { "tap ClassicButton", "wait 1", "tap IAPButton", "show", "tap InternetErrorClose" }) yield return command;
			UnityPurchasing.StoreReachableForTests(true);
			foreach (string command in new[] { "wait 25", "tap IAPButton", "show", "tap InternetErrorClose", "wait 6", "tap IAPButton", "show" }) yield return command;
		}
		string[] shows = Host.Run(Commands()).Split("> show");
		Assert.Contains("popups: InternetErrorPopup", shows[1]);
		Assert.Contains("popups: InternetErrorPopup", shows[2]);
		Assert.Contains("OnInitialized: PASS", shows[2]);
		Assert.Contains("popups: IAPPopup", shows[3]);
	}
}
