/*
 * Builds a level's track at run time from serialized layout records, as local children of this
 * object. Init sizes a grid from the furthest tile and wall and places the tiles. It then matches
 * each tile's open sides with its neighbours to pick a T, corner or straight sprite, and
 * afterwards adds walls, switch-gate pairs, teleporters and race objects and starts the music.
 * Some prefabs come from TrackGameManager.Instance, so that manager must exist first, and
 * ResetGates and ResetTeleporters walk lists that only Init creates.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The level prefab's component. Init builds the track from the layout records: grid cell (x, y)
/// sits at (4x, -4y) under the level root, so grid y grows downward.
/// </summary>
public class TrackGameLevel : MonoBehaviour {

	public int _levelID;
	public int _availableUpArrows;
	public int _availableDownArrows;
	public int _availableLeftArrows;
	public int _availableRightArrows;

	public List<KeyTrackTile> tiles = new List<KeyTrackTile>();
	public List<KeyTrackWall> walls = new List<KeyTrackWall>();
	public List<KeySwitchGate> switchGates = new List<KeySwitchGate>();
	public List<KeyTrackTeleporter> teleporters = new List<KeyTrackTeleporter>();
	public List<KeyHalfObject> raceObjects = new List<KeyHalfObject>();

	// Indexed by TileType - 1, as the enum starts at 1.
	public GameObject[] tilePrefabs;
	public GameObject wallPrefab;
	// Indexed by RaceObjectType.
	public GameObject[] raceObjectPrefabs;

	public List<GameObject> arrowGuides = new List<GameObject>();
	public AudioSource levelMusic;

	/// <summary>
	/// Placed tile and wall objects indexed [x, y]; a cell with neither stays null, and IsOpen
	/// treats it as closed.
	/// </summary>
	public GameObject[,] _allTiles;

	private const float TILE_SIZE = 4f;
	private const float GATE_DISTANCE = 1.5f;
	private const float RACE_OBJECT_DISTANCE = 1f;

	private List<Gate> gates;
	private List<Switch> switches;
	private List<GameObject> teleporterObjects;

	/// <summary>
	/// Each call instantiates a fresh set of objects without removing earlier ones, so a second
	/// call leaves two copies of the track.
	/// </summary>
	public void Init () {
		TrackGameManager gameManager = TrackGameManager.Instance;
		// Each size is the largest coordinate plus one: tiles up to x 5 and a wall at x 7 give a
		// width of 8. With no tiles or walls the grid is 0 by 0.
		int width = 0;
		int height = 0;
		foreach (KeyTrackTile tile in tiles) {
			width = Mathf.Max (width, (int)tile.position.x + 1);
			height = Mathf.Max (height, (int)tile.position.y + 1);
		}
		foreach (KeyTrackWall wall in walls) {
			width = Mathf.Max (width, (int)wall.position.x + 1);
			height = Mathf.Max (height, (int)wall.position.y + 1);
		}
		_allTiles = new GameObject[width, height];

		foreach (KeyTrackTile tile in tiles) {
			// TileType 1 takes tilePrefabs[0], and the orientation's numeric value is used
			// directly as the rotation in degrees.
			GameObject tileObject = Place (tilePrefabs [(int)tile.type - 1], tile.position, Vector2.zero, (int)tile.orientation);
			_allTiles [(int)tile.position.x, (int)tile.position.y] = tileObject;
			// This pass must finish before the next loop, because IsOpen reads the states that
			// each TrackGameTile.Init sets.
			tileObject.GetComponent<TrackGameTile> ().Init (tile);
		}

		// Every tile's Possible sides are set before any is matched with its neighbour's.
		foreach (KeyTrackTile tile in tiles) {
			int x = (int)tile.position.x;
			int y = (int)tile.position.y;
			TrackGameTile trackTile = _allTiles [x, y].GetComponent<TrackGameTile> ();
			// A side becomes Exists only when both tiles allow it: for the tile at (2, 3), Left
			// needs the tile at (1, 3) to be open on its Right. Up looks at y - 1 because grid y
			// grows downward. A side that fails keeps the state Init gave it.
			if (trackTile.neighborLeft != NeighborState.Impossible && IsOpen (x - 1, y, ArrowDirection.Right))
				trackTile.neighborLeft = NeighborState.Exists;
			if (trackTile.neighborRight != NeighborState.Impossible && IsOpen (x + 1, y, ArrowDirection.Left))
				trackTile.neighborRight = NeighborState.Exists;
			if (trackTile.neighborUp != NeighborState.Impossible && IsOpen (x, y - 1, ArrowDirection.Down))
				trackTile.neighborUp = NeighborState.Exists;
			if (trackTile.neighborDown != NeighborState.Impossible && IsOpen (x, y + 1, ArrowDirection.Up))
				trackTile.neighborDown = NeighborState.Exists;

			bool up = trackTile.neighborUp == NeighborState.Exists;
			bool down = trackTile.neighborDown == NeighborState.Exists;
			bool left = trackTile.neighborLeft == NeighborState.Exists;
			bool right = trackTile.neighborRight == NeighborState.Exists;
			trackTile.neighborCount = (up ? 1 : 0) + (down ? 1 : 0) + (left ? 1 : 0) + (right ? 1 : 0);
			// Two sides give a corner only when exactly one is vertical, such as Up with Right. Up
			// with Down, Left with Right, and 0, 1 or 4 sides all use the regular sprite.
			if (trackTile.neighborCount == 3) {
				trackTile.AdjustSpriteT ();
			} else if (trackTile.neighborCount == 2 && up != down) {
				trackTile.AdjustSpriteCorner ();
			} else {
				trackTile.AdjustSpriteRegular ();
			}
		}

		foreach (KeyTrackWall wall in walls) {
			// Corner values run past 270; the sprite turns the same modulo a full turn.
			GameObject wallObject = Place (wallPrefab, wall.position, Vector2.zero, (int)wall.orientation % 360);
			// Walls are placed after the matching, so their cells were still null then and counted
			// as closed.
			_allTiles [(int)wall.position.x, (int)wall.position.y] = wallObject;
			TrackGameWall trackWall = wallObject.GetComponent<TrackGameWall> ();
			trackWall.isCorner = wall.type == WallType.Corner;
			trackWall.orientationName = wall.orientation.ToString ();
		}

		gates = new List<Gate> ();
		switches = new List<Switch> ();
		// The first pair uses the default prefabs and every later pair the green ones.
		for (int i = 0; i < switchGates.Count; i++) {
			KeySwitchGate keySwitchGate = switchGates [i];
			bool horizontal = keySwitchGate.gateLocationOnTile == GateOrientation.Top || keySwitchGate.gateLocationOnTile == GateOrientation.Bottom;
			GameObject gatePrefab;
			GameObject switchPrefab;
			if (i == 0) {
				gatePrefab = horizontal ? gameManager.gateHorizPrefab : gameManager.gatevertPrefab;
				switchPrefab = gameManager.switchPrefab;
			} else {
				gatePrefab = horizontal ? gameManager.gateGreenHorizPrefab : gameManager.gateGreenvertPrefab;
				switchPrefab = gameManager.switchGreenPrefab;
			}

			// Gate.Init moves a Right gate off the centre itself; the other sides are placed here.
			Vector2 gateOffset = Vector2.zero;
			if (keySwitchGate.gateLocationOnTile != GateOrientation.Right)
				gateOffset = SideOffset ((int)keySwitchGate.gateLocationOnTile, GATE_DISTANCE);
			GameObject gateObject = Place (gatePrefab, keySwitchGate.gatePosition, gateOffset, 0);
			Gate gate = gateObject.GetComponent<Gate> ();
			gate.Init (keySwitchGate, GATE_DISTANCE);
			gates.Add (gate);

			GameObject switchObject = Place (switchPrefab, keySwitchGate.switchPosition, Vector2.zero, 0);
			Switch levelSwitch = switchObject.GetComponent<Switch> ();
			levelSwitch.Init (gateObject);
			switches.Add (levelSwitch);
		}

		// Indexed by the colour's numeric value: 0 red, 1 blue, 2 green, 3 yellow.
		GameObject[] teleporterPrefabs = {
			gameManager.redTeleporterPrefab,
			gameManager.blueTeleporterPrefab,
			gameManager.greenTeleporterPrefab,
			gameManager.yellowTeleporterPrefab
		};
		teleporterObjects = new List<GameObject> ();
		foreach (KeyTrackTeleporter keyTeleporter in teleporters) {
			GameObject teleporterObject = Place (teleporterPrefabs [(int)keyTeleporter.color], keyTeleporter.position, Vector2.zero, 0);
			teleporterObject.GetComponent<Teleporter> ().Init (keyTeleporter);
			teleporterObjects.Add (teleporterObject);
		}
		// Pairing runs only after every teleporter is placed, so each one sees the complete list.
		foreach (GameObject teleporterObject in teleporterObjects) {
			teleporterObject.GetComponent<Teleporter> ().PairTeleporter (teleporterObjects);
		}

		foreach (KeyHalfObject halfObject in raceObjects) {
			// Each race object sits one unit from its cell's centre toward tileLocation and is
			// turned by its direction value.
			Place (raceObjectPrefabs [(int)halfObject.type], halfObject.gridPosition, SideOffset ((int)halfObject.tileLocation, RACE_OBJECT_DISTANCE), (int)halfObject.direction);
		}

		levelMusic.Play ();
	}

	/// <summary>
	/// Before Init has run, these lists are null.
	/// </summary>
	public void ResetGates () {
		foreach (Gate gate in gates) {
			gate.Close ();
		}
		foreach (Switch levelSwitch in switches) {
			levelSwitch.Reset ();
		}
	}

	public void ResetTeleporters () {
		foreach (GameObject teleporterObject in teleporterObjects) {
			teleporterObject.GetComponent<CircleCollider2D> ().enabled = true;
		}
	}

	/// <summary>
	/// Whether the tile at (x, y) is open on the given side. Walls and cells off the grid are not.
	/// </summary>
	bool IsOpen (int x, int y, ArrowDirection side) {
		// The bounds are checked first, so the array access stays in range.
		if (x < 0 || y < 0 || x >= _allTiles.GetLength (0) || y >= _allTiles.GetLength (1) || _allTiles [x, y] == null)
			return false;
		TrackGameTile neighbor = _allTiles [x, y].GetComponent<TrackGameTile> ();
		// A wall cell has no TrackGameTile, so it is closed on every side.
		if (neighbor == null)
			return false;
		switch (side) {
			case ArrowDirection.Up:
				return neighbor.neighborUp != NeighborState.Impossible;
			case ArrowDirection.Down:
				return neighbor.neighborDown != NeighborState.Impossible;
			case ArrowDirection.Left:
				return neighbor.neighborLeft != NeighborState.Impossible;
			default:
				return neighbor.neighborRight != NeighborState.Impossible;
		}
	}

	/// <summary>
	/// The offset toward a side given as an angle counterclockwise from the top (Top 0, Left 90,
	/// Bottom 180, Right 270).
	/// </summary>
	static Vector2 SideOffset (float angle, float distance) {
		// Rotates (0, distance) about z: 90 gives (-distance, 0), which is left, and 270 gives
		// (distance, 0), which is right, give or take float rounding.
		return Quaternion.Euler (0, 0, angle) * new Vector3 (0, distance, 0);
	}

	GameObject Place (GameObject prefab, Vector2 gridPosition, Vector2 offset, float angle) {
		// The clone is parented to the level, and the next line replaces its position.
		GameObject placed = Instantiate (prefab, transform.position, Quaternion.identity, transform) as GameObject;
		// Grid (3, 2) with an offset of (0, -1) lands at (12, -9, 0).
		placed.transform.localPosition = new Vector3 (gridPosition.x * TILE_SIZE + offset.x, -gridPosition.y * TILE_SIZE + offset.y, 0);
		placed.transform.localEulerAngles = new Vector3 (0, 0, angle);
		return placed;
	}
}
