// The game's three scenes, built in code with just the objects the scripts touch and the values a scene would set.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene builders: SceneManager calls the registered builder by name, and it makes the objects and
/// wires their fields in place of a saved scene.
/// </summary>
static class Scenes
{
	/// <summary>
	/// These are the button counts of the level select (11 classic, 2 competition), which are also
	/// handed to the manager as its last indices.
	/// </summary>
	public const int LastLevel = 11, LastCompetitionLevel = 2;

	/// <summary>
	/// Both race scenes share one builder and are told apart by the competition flag.
	/// </summary>
	public static void Register() {
		UnityEngine.SceneManagement.SceneManager.RegisterScene("MainMenu", MainMenu);
		UnityEngine.SceneManagement.SceneManager.RegisterScene("TrackGame", () => TrackGame(false));
		UnityEngine.SceneManagement.SceneManager.RegisterScene("CompetitionGame", () => TrackGame(true));
	}

	/// <summary>
	/// The object is parented without keeping its world position, then given local x and y with z
	/// at 0; without a parent these are world coordinates.
	/// </summary>
	static GameObject Make(string name, Transform parent, float x, float y, params Type[] components) {
		var g = new GameObject(name, components);
		if (parent != null) g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	/// <summary>
	/// Every UI button has an Image and a Button with the given click listener, which is how Host's
	/// Release reaches it.
	/// </summary>
	static Button UIButton(string name, Transform parent, float x, float y, UnityAction onClick) {
		Button button = Make(name, parent, x, y, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
		button.onClick.AddListener(onClick);
		return button;
	}

	static Text Label(string name, Transform parent, string text) {
		Text label = Make(name, parent, 0, 0, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	/// <summary>
	/// Returns the same object, now inactive, so that it can wrap a Make call; GameObject.Find
	/// won't see it until something activates it.
	/// </summary>
	static GameObject Hidden(GameObject g) { g.SetActive(false); return g; }
	static AudioClip Clip(string name) { return new AudioClip { name = name }; }
	static AudioClip[] Clips(params string[] names) { return Array.ConvertAll(names, Clip); }
	/// <summary>
	/// The sprites and clips made here carry only a name, which is what Show prints for a sprite.
	/// </summary>
	static Sprite Art(string name) { return new Sprite { name = name }; }
	static GameObject Prefab(string path) { return Resources.Load<GameObject>(path); }

	/// <summary>The objects that outlive a scene, made where the game first meets them; copies destroy themselves.</summary>
	static void Services() {
		// AccountManager and RequestManager keep their first instance across scene loads and
		// destroy any later copy, so returning to the menu leaves the first ones in use.
		Make("AccountManager", null, 0, 0, typeof(AccountManager));
		Make("RequestManager", null, 0, 0, typeof(RequestManager));
		GameObject sound = Make("SoundManager", null, 0, 0, typeof(AudioSource), typeof(SoundManager));
		// The SoundManager plays through the AudioSource made on its own object.
		sound.GetComponent<SoundManager>().audioSource = sound.GetComponent<AudioSource>();
		Make("FullVersionIAP", null, 0, 0, typeof(FullVersionIAP));
		// The tag is what makes Camera.main return this camera, which both the next line and
		// Host's screen points rely on.
		Make("Main Camera", null, 0, 0, typeof(Camera)).tag = "MainCamera";
		Camera.main.orthographicSize = 10f;
	}

	/// <summary>
	/// The equation popup is built visible, with its two labels and close button, and is hidden
	/// only as it is returned; Show reads both labels.
	/// </summary>
	static MenuEquation Equation(Transform canvas) {
		GameObject popup = Make("EquationPopup", canvas, 0, 0, typeof(RectTransform), typeof(MenuEquation));
		MenuEquation equation = popup.GetComponent<MenuEquation>();
		equation.equationText = Label("EquationText", popup.transform, "");
		equation.answerText = Label("AnswerText", popup.transform, "");
		UIButton("EquationClose", popup.transform, 5, 5, equation.Close);
		return Hidden(popup).GetComponent<MenuEquation>();
	}

	static GameObject InternetPopup(Transform canvas) {
		GameObject popup = Make("InternetErrorPopup", canvas, 0, 0, typeof(RectTransform));
		// Its close button just hides the popup, with no controller involved.
		UIButton("InternetErrorClose", popup.transform, 5, 5, () => popup.SetActive(false));
		return Hidden(popup);
	}

	static void MainMenu() {
		// Only the menu builder makes the account, request and sound services.
		Services();
		GameObject canvas = Make("Canvas", null, 0, 0, typeof(RectTransform));
		GameObject menu = Make("MainMenuController", null, 0, 0, typeof(MainMenuController));
		MainMenuController controller = menu.GetComponent<MainMenuController>();
		controller.menuTheme = Clip("menu_theme");
		controller.buttonClick = Clip("click");
		controller.internetErrorPopup = InternetPopup(canvas.transform);
		controller.equationMenu = Equation(canvas.transform);
		// The two mode buttons sit at x -4 and x 4.
		UIButton("ClassicButton", canvas.transform, -4, 0, controller.ClassicButtonPressed);
		UIButton("CompetitionButton", canvas.transform, 4, 0, controller.CompetitionButtonPressed);
		// The competition block sits on the competition button's spot, and Show reports whether it
		// is shown.
		controller.CompButtonBlock = Make("CompetitionBlock", canvas.transform, 4, 0, typeof(RectTransform), typeof(Image));
		controller.FullUnlockButton = UIButton("FullUnlockButton", canvas.transform, 0, -6, () => controller.ToggleBuyPopup(true)).gameObject;
		// FullVersionIAP.Instance is read when the button is clicked, not when the scene is built.
		UIButton("RestoreButton", canvas.transform, 8, -6, () => FullVersionIAP.Instance.RestorePurchases());
		// Not under the canvas: this is a touch button with a collider at world (-12, 9), reached
		// by touch rather than by UI events.
		GameObject cheat = Make("CheatButton", null, -12, 9, typeof(BoxCollider2D), typeof(CheatButton));
		controller.cheatButton = cheat.GetComponent<CheatButton>();

		GameObject buy = Make("BuyPopup", canvas.transform, 0, 0, typeof(RectTransform));
		controller.priceText = Label("PriceText", buy.transform, "");
		UIButton("BuyButton", buy.transform, 0, -3, controller.BuyButtonPressed);
		UIButton("BuyClose", buy.transform, 5, 5, () => controller.ToggleBuyPopup(false));
		// The buy popup starts hidden; ToggleBuyPopup opens and closes it.
		controller.buyPopup = Hidden(buy);

		GameObject panel = Make("MoreAppsPanel", canvas.transform, 10, 6, typeof(RectTransform));
		// The icon is both the MoreAppsIcon and a Button whose click runs OpenAppStoreUrl, and it
		// shares the menu's equation popup.
		GameObject icon = Make("MoreAppsIcon", panel.transform, 0, 0, typeof(RectTransform), typeof(Image), typeof(MoreAppsIcon), typeof(Button));
		MoreAppsIcon moreApps = icon.GetComponent<MoreAppsIcon>();
		moreApps.parentPanel = panel;
		moreApps.menuEquation = controller.equationMenu;
		icon.GetComponent<Button>().onClick.AddListener(moreApps.OpenAppStoreUrl);
	}

	static void TrackGame(bool competition) {
		// Race scenes make their own FullVersionIAP and camera but rely on the account and request
		// services left behind by the menu.
		Make("FullVersionIAP", null, 0, 0, typeof(FullVersionIAP));
		Make("Main Camera", null, 0, 0, typeof(Camera)).tag = "MainCamera";
		Camera.main.orthographicSize = 10f;
		GameObject canvas = Make("Canvas", null, 0, 0, typeof(RectTransform));
		TrackGameManager manager = Make("TrackGameManager", null, 0, 0, typeof(TrackGameManager)).GetComponent<TrackGameManager>();
		manager._competitionMode = competition;
		// The manager's last indices come from the same constants LevelSelect uses for its button
		// counts.
		manager.LAST_LEVEL_INDEX = LastLevel;
		manager.LAST_COMPETITION_INDEX = LastCompetitionLevel;

		// Prefabs are loaded from Resources by path.
		manager.LeftArrowPrefab = Prefab("Arrows/LeftArrow");
		manager.RightArrowPrefab = Prefab("Arrows/RightArrow");
		manager.UpArrowPrefab = Prefab("Arrows/UpArrow");
		manager.DownArrowPrefab = Prefab("Arrows/DownArrow");
		manager.KeyPrefab = Prefab("Arrows/Key");
		manager.ArrowContainerPrefab = Prefab("UI/ArrowContainer");
		manager.KeyArrowContainer = Art("slot_key");
		manager.redTeleporterPrefab = Prefab("Objects/TeleporterRed");
		manager.blueTeleporterPrefab = Prefab("Objects/TeleporterBlue");
		manager.greenTeleporterPrefab = Prefab("Objects/TeleporterGreen");
		manager.yellowTeleporterPrefab = Prefab("Objects/TeleporterYellow");
		manager.switchPrefab = Prefab("Objects/Switch");
		manager.gateHorizPrefab = Prefab("Objects/GateHoriz");
		manager.gatevertPrefab = Prefab("Objects/GateVert");
		manager.switchGreenPrefab = Prefab("Objects/SwitchGreen");
		manager.gateGreenHorizPrefab = Prefab("Objects/GateGreenHoriz");
		manager.gateGreenvertPrefab = Prefab("Objects/GateGreenVert");

		manager.clickSound = Clip("click");
		manager.audioStartRace = Clip("start_race");
		manager.carRespawn = Clip("respawn");
		manager.victorySound = Clip("victory");
		manager.defeatSound = Clip("defeat");
		manager.yaySounds = Clips("yay1", "yay2");
		manager.ohNoSounds = Clips("ohno1", "ohno2");

		// The program: arrow buttons, the slot strip between its scroll buttons, reset and the level's labels.
		GameObject hud = Hidden(Make("ArrowsHUD", null, 0, 16));
		GameObject[] buttons = new GameObject[5];
		string[] names = { "Key", "LeftArrow", "UpArrow", "DownArrow", "RightArrow" };
		for (int i = 0; i < names.Length; i++) {
			// Buttons are placed 3 apart starting at x -6: Key at -6, LeftArrow at -3, UpArrow at
			// 0, DownArrow at 3 and RightArrow at 6. Their names are the ones Show looks up.
			buttons[i] = Make(names[i], hud.transform, -6 + 3 * i, 0, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(ArrowButton));
			TextMesh counter = Make("Counter", buttons[i].transform, 0, -1, typeof(TextMesh)).GetComponent<TextMesh>();
			buttons[i].GetComponent<ArrowButton>().counterText = counter;
		}
		// The tutorial hints point at the Key button and the UpArrow button.
		manager.tutorialArrowButton = buttons[0];
		manager.tutorial2ArrowButton = buttons[2];

		manager.ScrollViewCanvas = Make("ScrollViewCanvas", null, 0, 12);
		GameObject strip = Make("ArrowStrip", manager.ScrollViewCanvas.transform, -11, 0, typeof(RectTransform), typeof(ScrollRect));
		// Turned a quarter turn and scaled to a hundredth, the 85 by 2200 rect lies flat as a
		// strip 22 world units long and 0.85 high.
		strip.transform.localEulerAngles = new Vector3(0, 0, 90);
		strip.transform.localScale = new Vector3(0.01f, 0.01f, 1);
		((RectTransform)strip.transform).sizeDelta = new Vector2(85, 2200);
		manager.ArrowContainersBox = Make("ArrowContainersBox", strip.transform, 0, 0, typeof(RectTransform));
		manager.ArrowContainerScrollRect = strip.GetComponent<ScrollRect>();
		// The ScrollRect scrolls ArrowContainersBox, and Show reports its vertical position.
		manager.ArrowContainerScrollRect.content = (RectTransform)manager.ArrowContainersBox.transform;
		// The scroll buttons are touch buttons at each end of the strip, at x -12 and x 12.
		manager.ScrollUpButton = Make("ScrollUp", manager.ScrollViewCanvas.transform, -12, 0, typeof(RectTransform), typeof(BoxCollider2D), typeof(TrackScrollButton));
		manager.ScrollDownButton = Make("ScrollDown", manager.ScrollViewCanvas.transform, 12, 0, typeof(RectTransform), typeof(BoxCollider2D), typeof(TrackScrollButton));
		manager.ArrowsHUD = hud;
		manager.ResetButton = UIButton("ResetButton", canvas.transform, 12, 16, manager.ResetContainers);
		manager.MenuButton = UIButton("MenuButton", canvas.transform, -12, 16, manager.GoToMainMenu);
		// The zoom buttons pass 2 and 1 to ZoomCamera.
		UIButton("ZoomIn", canvas.transform, 12, 13, () => manager.ZoomCamera(2f));
		UIButton("ZoomOut", canvas.transform, 12, 11, () => manager.ZoomCamera(1f));
		manager.levelLabel = Label("LevelLabel", canvas.transform, "");
		manager.Lives = Hidden(Make("Lives", canvas.transform, 10, 9, typeof(RectTransform)));
		// The lives label starts as X followed by the manager's totalLives, read when the scene is
		// built.
		manager.livesLabel = Label("LivesLabel", manager.Lives.transform, "X" + manager.totalLives);
		manager.VictoryObject = Hidden(Make("Victory", canvas.transform, 0, 0, typeof(RectTransform)));
		// EndGameButton is a touch button outside the canvas, with its own collider.
		manager.EndGameButton = Hidden(Make("EndGameButton", null, 0, -4, typeof(BoxCollider2D), typeof(EndGameButton)));
		manager.tutorialHand = Hidden(Make("TutorialHand", null, -20, 0, typeof(Animator)));

		// Buying the full version in game.
		manager.internetErrorPopup = InternetPopup(canvas.transform);
		manager.equationMenu = Equation(canvas.transform);
		// The in-game buy button starts hidden and has BannerPrice as its child label.
		manager.IAPButton = Hidden(UIButton("IAPButton", canvas.transform, 12, 9, () => manager.ToggleIAPPopup(true)).gameObject);
		manager.BannerPrice = Label("BannerPrice", manager.IAPButton.transform, "");
		GameObject popup = Make("IAPPopup", canvas.transform, 0, 0, typeof(RectTransform));
		manager.IAPPrice = Label("IAPPrice", popup.transform, "");
		UIButton("IAPBuyButton", popup.transform, 0, -3, manager.BuyButtonPressed);
		UIButton("IAPClose", popup.transform, 5, 5, () => manager.ToggleIAPPopup(false));
		manager.IAPPopup = Hidden(popup);

		// The cars: the player's car is also the start button.
		manager.Player = Hidden(Car("Car", typeof(TrackCarController), typeof(CarButton)));
		// _gamecar is the TrackCarController on the same object as Player.
		manager._gamecar = manager.Player.GetComponent<TrackCarController>();
		// The motor loop plays through the AudioSource that Car adds to the car.
		manager._gamecar.motorLoopSource = manager.Player.GetComponent<AudioSource>();
		manager._gamecar.driftSounds = Clips("drift1", "drift2");
		// The computer car is built the same way and starts hidden, with AICarController as its
		// controller.
		manager.PlayerAI = Hidden(Car("ComputerCar", typeof(AICarController)));
		manager._aiCar = manager.PlayerAI.GetComponent<AICarController>();

		LevelSelect(manager, canvas.transform, competition);
	}

	/// <summary>
	/// Every car gets a body, a collider, an animator and an audio source before its controllers.
	/// One of the given types has to derive from BaseCarController, because the fields below are
	/// set through that lookup.
	/// </summary>
	static GameObject Car(string name, params Type[] controller) {
		GameObject car = Make(name, null, 0, 0, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(AudioSource));
		// The front bumper: wider than long, so that a turn made on leaving a tile (ShouldWaitToTurn) still meets
		// the next tiles' triggers.
		car.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.2f);
		foreach (Type t in controller) car.AddComponent(t);
		BaseCarController controls = car.GetComponent<BaseCarController>();
		// CarBody is the scalable child, and its VoitureExplosion child holds a Smoke child.
		controls.scalableCarObject = Make("CarBody", car.transform, 0, 0, typeof(SpriteRenderer));
		Make("Smoke", Make("VoitureExplosion", controls.scalableCarObject.transform, 0, 0).transform, 0, 0);
		controls.groundFumes = Hidden(Make("GroundFumes", car.transform, 0, 0));
		// The two trails sit 0.2 to either side of the centre and 0.3 behind it.
		controls.brakeTrails = new[] {
			Make("BrakeTrailLeft", car.transform, -0.2f, -0.3f, typeof(TrailRenderer)).GetComponent<TrailRenderer>(),
			Make("BrakeTrailRight", car.transform, 0.2f, -0.3f, typeof(TrailRenderer)).GetComponent<TrailRenderer>()
		};
		controls.crashSounds = Clips("crash1", "crash2");
		controls.startSound = Clip("car_start");
		controls.breakSound = Clip("brake");
		controls.landingSound = Clip("landing");
		return car;
	}

	/// <summary>Rows of five level buttons, each with its label, cup and padlock, and the little car that picks one.</summary>
	static void LevelSelect(TrackGameManager manager, Transform canvas, bool competition) {
		// The screen and its background are made first; Show checks the screen's activeInHierarchy
		// to decide whether to list levels.
		manager.levelSelectScreen = Make("LevelSelectScreen", canvas, 0, 0, typeof(RectTransform));
		manager.LevelSelectBackground = Make("LevelSelectBackground", manager.levelSelectScreen.transform, 0, 0, typeof(RectTransform), typeof(Image));
		// The buttons are not under levelSelectScreen: the level reads its button's label after hiding that screen.
		GameObject view = Make("LevelScroll", canvas, 0, 0, typeof(RectTransform), typeof(ScrollRect));
		((RectTransform)view.transform).sizeDelta = new Vector2(1600, 1200);
		GameObject content = Make("LevelContent", view.transform, 0, 0, typeof(RectTransform));
		view.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
		// LevelSelection is the grid that Show lists, starting at (-8, 6) inside the scroll
		// content.
		GameObject grid = Make("LevelSelection", content.transform, -8, 6, typeof(RectTransform), typeof(GridLayoutGroup));
		// Competition shows 2 level buttons and classic shows 11.
		int count = competition ? LastCompetitionLevel : LastLevel;
		for (int i = 0; i < count; i++) {
			// Buttons go five to a row: column i % 5 at x steps of 4, row i / 5 at y steps of 5
			// downward. So Level8 (i = 7) goes to (8, -5).
			GameObject level = Make("Level" + (i + 1), grid.transform, 4 * (i % 5), -5 * (i / 5), typeof(RectTransform));
			// Each button's off image holds a text label, a hidden cup and a hidden padlock, which
			// are the children Show inspects.
			GameObject off = Make("BtnSelectLevelOff", level.transform, 0, 0, typeof(RectTransform), typeof(Image));
			Label("Text", off.transform, "");
			Hidden(Make("Coupe", off.transform, 0, 1, typeof(RectTransform), typeof(Image)));
			Hidden(Make("Padlock", off.transform, 0, 0, typeof(RectTransform), typeof(Image)));
		}
		// LevelSelection is added only after all the level children exist under the grid.
		LevelSelection selection = grid.AddComponent<LevelSelection>();
		selection.scrollview = view.GetComponent<ScrollRect>();
		selection.ButtonOnPrefab = Prefab("UI/LevelButtonOn");
		selection.clickSound = Clip("click");
		selection.grayUnlockedLevelSprite = Art("level_gray");
		selection.grayLockedLevelSprite = Art("level_locked");
		// The car that picks a level lives under levelSelectScreen and starts hidden.
		selection.car = Hidden(Make("LevelSelectCar", manager.levelSelectScreen.transform, 0, 0, typeof(LevelSelectTrackCar))).GetComponent<LevelSelectTrackCar>();
		selection.car.startSound = Clip("car_start");
		selection.car.breakSound = Clip("brake");
	}
}
