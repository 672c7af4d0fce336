// The host program: it does the engine player's part and no more. It loads MainMenu, then reads typed commands
// (tap, press, release, drag, answer, wait, show, quit), touching the screen and running the frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Every simulated frame advances the engine by this step, so a wait in seconds becomes frames
	/// at 60 per second.
	/// </summary>
	const float FrameTime = 1f / 60f;
	/// <summary>
	/// Touches now on screen, by finger id. Frames hands all of them to Input before each step,
	/// drops the Ended ones after the step and turns the rest Stationary.
	/// </summary>
	static Dictionary<int, Touch> fingers = new Dictionary<int, Touch>();
	/// <summary>
	/// The finger that pressed each object, keyed by the name as typed, so that release and drag
	/// can find the same finger later.
	/// </summary>
	static Dictionary<string, int> held = new Dictionary<string, int>();

	public static void Main() {
		// The prefs file comes from GAME_PREFS when it is set, else player.prefs beside the
		// program.
		Start(Environment.GetEnvironmentVariable("GAME_PREFS") ?? Path.Combine(AppContext.BaseDirectory, "player.prefs"));
		string line;
		// Stops at the end of input or on quit, which is the only command for which Execute
		// returns false.
		while ((line = Console.ReadLine()) != null && Execute(line)) { }
		PlayerPrefs.Save();
	}

	/// <summary>Plays the commands in process, as a fresh start of the game, and returns what it printed. The same
	/// prefsFile across calls keeps the saved data between starts; without one each run begins new.</summary>
	public static string Run(IEnumerable<string> commands, string prefsFile = null) {
		// Console output is captured for the return value and put back in the finally block, even
		// when a command throws past Execute.
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try {
			// A random temp file name gives each run empty prefs unless the caller passes a file.
			Start(prefsFile ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			foreach (string command in commands)
				if (!Execute(command)) break;
			PlayerPrefs.Save();
		}
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	static void Start(string prefsFile) {
		// Start resets the engine and clears this host's touch state before loading, so several
		// Run calls in one process each begin from the same state.
		Engine.Reset();
		fingers.Clear();
		held.Clear();
		// Input is emptied as well as the dictionaries, so no touch from an earlier run is still
		// seen.
		Input.SetTouches();
		// What a new process would start with: the level carried across a scene reload is a static of the game's.
		typeof(TrackGameManager).GetField("nextLevelID", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0);
		PlayerPrefs.path = prefsFile;
		// Reload reads the saved data from the path just set.
		PlayerPrefs.Reload();
		// Removing before adding keeps Loaded subscribed only once, however many times Start runs;
		// otherwise each load would print its line more than once.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Loaded;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += Loaded;
		Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
		// One frame lets the menu scene step once before the first command.
		Frames(1);
	}

	static void Loaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
		Console.WriteLine("Scene loaded: " + scene.name);
	}

	static bool Execute(string line) {
		// Splitting drops empty entries, so repeated spaces between words don't count as words.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A blank line is skipped without being echoed.
		if (words.Length == 0) return true;
		Console.WriteLine("> " + line.Trim());
		try {
			switch (words[0]) {
				// Press and Release each run a frame of their own, so a tap spans three frames:
				// down, held and up.
				case "tap": Press(words[1]); Frames(1); Release(words[1]); break;
				case "press": Press(words[1]); break;
				case "release": Release(words[1]); break;
				case "drag":
					Press(words[1]);
					Vector2 target = ScreenPoint(words[2]);
					int finger = held[words[1]];
					// The touch is rewritten as Moved before every frame, because Frames turns it
					// Stationary after each step.
					for (int i = 0; i < 3; i++) { fingers[finger] = new Touch { fingerId = finger, position = target, phase = TouchPhase.Moved }; Frames(1); }
					Release(words[1], target);
					break;
				case "answer":
					MenuEquation equation = UnityEngine.Object.FindObjectOfType<MenuEquation>();
					if (equation == null) { Console.WriteLine("No equation is open"); break; }
					// Each character becomes a digit by its offset from '0': answer 42 sends 4 and
					// then 2 before confirming.
					foreach (char digit in words[1]) equation.KeyPressed(digit - '0');
					equation.Confirm();
					Frames(1);
					break;
				// Seconds are parsed with the invariant culture and rounded to frames. For
				// example, wait 0.5 gives 0.5 / (1/60) = 30 frames, and wait 0.01 gives 0.6, which
				// rounds to 1.
				case "wait": Frames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime)); break;
				case "show": Show(); break;
				case "quit": return false;
				default: Console.WriteLine("Unknown command: " + words[0]); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException) {
			// A missing word, a bad number, or an object or finger that isn't there is reported,
			// and the session goes on.
			Console.WriteLine("Can't " + line.Trim() + ": " + e.Message);
		}
		return true;
	}

	/// <summary>
	/// Each Began or Moved phase is seen by exactly one step, and an Ended touch is removed after
	/// the step that sees it.
	/// </summary>
	static void Frames(int count) {
		for (int i = 0; i < count; i++) {
			Input.SetTouches(fingers.Values.ToArray());
			Engine.Step(FrameTime);
			foreach (int id in fingers.Keys.ToList()) {
				Touch t = fingers[id];
				if (t.phase == TouchPhase.Ended) fingers.Remove(id);
				else { t.phase = TouchPhase.Stationary; fingers[id] = t; }
			}
		}
		// Input is set once more so that, between commands, it holds the touches as they stand
		// after the last step; with a count of 0 only this line runs.
		Input.SetTouches(fingers.Values.ToArray());
	}

	/// <summary>A named object on screen, or slot:N for the N-th slot of the program; null when there is none.</summary>
	static GameObject Find(string name) {
		if (!name.StartsWith("slot:")) return GameObject.Find(name);
		// slot:3 is index 3 of the manager's slot list, counting from 0.
		int index = int.Parse(name.Substring(5));
		TrackGameManager manager = TrackGameManager.Instance;
		// Null when no level manager exists, when it has no slot list yet, or when the index is
		// past the end.
		return manager != null && manager._arrowContainers != null && index < manager._arrowContainers.Count ? manager._arrowContainers[index] : null;
	}

	static Vector2 ScreenPoint(string name) {
		// A name with exactly one comma is read as world coordinates, so 2.5,-1 is the screen
		// point of world (2.5, -1, 0); any other name is looked up as an object.
		string[] xy = name.Split(',');
		if (xy.Length == 2)
			return Camera.main.WorldToScreenPoint(new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0));
		GameObject target = Find(name);
		// Thrown as an ArgumentException so that Execute reports it rather than stopping.
		if (target == null) throw new ArgumentException("nothing named " + name + " is on screen");
		return Camera.main.WorldToScreenPoint(target.transform.position);
	}

	/// <summary>A finger goes down on the object: touch buttons see the touch, UI elements their pointer-down.</summary>
	static void Press(string name) {
		// The finger gets the lowest id from 0 to 9 that is not in use: with fingers 0 and 2 down,
		// the next one is 1.
		var touch = new Touch { fingerId = Enumerable.Range(0, 10).First(id => !fingers.ContainsKey(id)), position = ScreenPoint(name), phase = TouchPhase.Began };
		fingers[touch.fingerId] = touch;
		held[name] = touch.fingerId;
		GameObject target = Find(name);
		// UI elements learn of the press here, through their EventTriggers; touch buttons learn of
		// it only through Input, in the frame run below.
		if (target != null)
			foreach (EventTrigger trigger in target.GetComponents<EventTrigger>())
				trigger.OnPointerDown(new PointerEventData { pointerId = touch.fingerId, position = touch.position });
		Frames(1);
	}

	/// <summary>The finger on the object lifts, where it is or at a given point: a UI button is clicked, a touch
	/// button sees the finger leave. The finger lifts even when the object has gone with its scene.</summary>
	static void Release(string name, Vector2? at = null) {
		// Releasing a name that no press put down is an error, which Execute reports.
		if (!held.TryGetValue(name, out int finger)) throw new ArgumentException("no finger is on " + name);
		held.Remove(name);
		var data = new PointerEventData { pointerId = finger, position = at ?? fingers[finger].position };
		// The touch is set to Ended so the next step sees the finger lift, after which Frames
		// removes it.
		fingers[finger] = new Touch { fingerId = finger, position = data.position, phase = TouchPhase.Ended };
		GameObject target = Find(name);
		if (target != null) {
			foreach (EventTrigger trigger in target.GetComponents<EventTrigger>()) {
				trigger.OnPointerUp(data);
				// Up comes before click, the order a real pointer gives.
				trigger.OnPointerClick(data);
			}
			Button button = target.GetComponent<Button>();
			// The Button's click fires only while it is both interactable and enabled.
			if (button != null && button.interactable && button.enabled) button.onClick.Invoke();
		}
		Frames(1);
	}

	static void Show() {
		var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
		var lines = new List<string> { "scene: " + scene.name };
		string[] popups = { "BuyPopup", "EquationPopup", "InternetErrorPopup", "IAPPopup", "Victory", "TutorialHand", "EndGameButton" };
		// GameObject.Find returns only active objects, so only open popups are listed.
		lines.Add("popups: " + string.Join(", ", popups.Where(p => GameObject.Find(p) != null)));
		MenuEquation equation = UnityEngine.Object.FindObjectOfType<MenuEquation>();
		if (equation != null) lines.Add("equation: " + equation.equationText.text + " " + equation.answerText.text);
		foreach (string label in new[] { "PriceText", "IAPPrice", "BannerPrice" })
			if (GameObject.Find(label) != null) lines.Add(label + ": " + GameObject.Find(label).GetComponent<Text>().text);
		MainMenuController menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
		if (menu != null) lines.Add("competition block: " + Shown(menu.CompButtonBlock) + ", unlock button: " + Shown(menu.FullUnlockButton));
		GameObject icon = GameObject.Find("MoreAppsIcon");
		if (icon != null) lines.Add("more apps: " + (icon.GetComponent<Image>().sprite == null ? "no icon" : "icon " + icon.GetComponent<Image>().sprite.name) + " at " + (Vector2)icon.transform.position);

		TrackGameManager manager = TrackGameManager.Instance;
		if (manager != null && manager.levelSelectScreen.activeInHierarchy) {
			var levels = GameObject.Find("LevelSelection").transform.GetChildren().Select(level => {
				Transform off = level.Find("BtnSelectLevelOff");
				// A level without a BtnSelectLevelOff child is the selected one. Otherwise an
				// active padlock means locked, a sprite on its image means grey, and neither means
				// open.
				string state = off == null ? "selected" : off.FindChild("Padlock").gameObject.activeSelf ? "locked"
					: off.GetComponent<Image>().sprite != null ? "grey" : "open";
				bool cup = off != null && off.FindChild("Coupe").gameObject.activeSelf;
				// Substring(5) drops the Level prefix, so an open Level3 with its cup showing
				// prints 3:open+cup.
				return level.name.Substring(5) + ":" + state + (cup ? "+cup" : "");
			});
			lines.Add("levels: " + string.Join(" ", levels));
			LevelSelectTrackCar car = UnityEngine.Object.FindObjectOfType<LevelSelectTrackCar>();
			if (car != null) lines.Add("car parked at level " + car.parkedLevel);
		}
		// The in-level lines appear only once the manager has a level loaded.
		if (manager != null && manager._currentLevel != null) {
			lines.Add("level: " + manager.levelLabel.text + " lives: " + manager.livesLabel.text + " IAP button: " + Shown(manager.IAPButton));
			lines.Add("arrows: " + string.Join(", ", new[] { "Key", "LeftArrow", "UpArrow", "DownArrow", "RightArrow" }.Select(n => {
				ArrowButton b = GameObject.Find(n).GetComponent<ArrowButton>();
				return n + " " + b.counterText.text + (b.enabled ? "" : " (off)");
			})));
			lines.Add("slots: " + string.Join(" ", manager._arrowContainers.Select(c => SlotName(c.GetComponent<ArrowContainer>())))
				+ " strip at " + manager.ArrowContainerScrollRect.verticalNormalizedPosition.ToString("0.00") + " camera size " + Camera.main.orthographicSize);
			lines.Add("car: " + CarState(manager._gamecar));
			if (manager._competitionMode) lines.Add("computer car: " + CarState(manager._aiCar));
		}
		lines.ForEach(Console.WriteLine);
	}

	/// <summary>
	/// activeSelf ignores parents, so an object under a hidden parent still reads as shown.
	/// </summary>
	static string Shown(GameObject g) { return g.activeSelf ? "shown" : "hidden"; }

	static string SlotName(ArrowContainer slot) {
		if (slot._isEmpty) return "-";
		Vector2 d = slot.arrowDirection;
		// x is tested before y: (-1, 0) is Left, (0, 1) is Up, and a filled slot with a zero
		// vector is Key.
		return d.x < 0 ? "Left" : d.x > 0 ? "Right" : d.y > 0 ? "Up" : d.y < 0 ? "Down" : "Key";
	}

	static string CarState(BaseCarController car) {
		Vector2 velocity = car.GetComponent<Rigidbody2D>().velocity;
		// Speed is the magnitude of the body's velocity, printed to one decimal.
		return (Vector2)car.transform.position + " speed " + velocity.magnitude.ToString("0.0") + " " + car.GetComponent<Animator>().state
			+ (car.gameObject.activeInHierarchy ? "" : " (hidden)");
	}
}
