/*
 * Holds the enums and serializable records that describe a track layout. Tile, half-tile object,
 * switch-gate, teleporter and wall entries each pair grid positions with a type and an orientation
 * or colour. TrackGameTile.Init consumes KeyTrackTile.
 */
using UnityEngine;

//NOTE: o angulo que estao os portoes 

public enum TileType { 
	StartTile = 1, IntersectionTile = 2, EndTile = 3, DeadEnd = 4, Obstacle = 5
};

/// <summary>
/// Values run clockwise from Up at 0 to Left at 3.
/// </summary>
public enum ArrowDirection { Up = 0, Right = 1, Down = 2, Left = 3 }; 

public enum WallOrientation { Vertical = 0, Horizontal = 90, BottomLeft = 180, BottomRight = 270, TopRight = 360, TopLeft = 450 }; 
public enum GateOrientation { Top = 0, Left = 90, Bottom = 180, Right = 270 }; 
public enum GateRotation { Clockwise = 0, CounterClockwise = 1 }; 
public enum RaceObjectOrientation { Top = 0, Left = 90, Bottom = 180, Right = 270 }; 

public enum TileOrientation {Right = 0, Up = 90, Left = 180, Down = 270}; 

public enum WallType {Normal = 0, Corner = 1};

public enum RaceObjectType {Obstacle = 0, Boost = 1, Stain = 2};

public enum TeleporterColor {Red = 0, Blue = 1, Green = 2, Yellow = 3};

/// <summary>
/// Impossible, the zero value, is where every tile side starts. TrackGameTile.Init raises sides to
/// Possible, and its AdjustSprite methods test for Exists.
/// </summary>
public enum NeighborState {Impossible = 0, Possible = 1, Exists = 2}

/// <summary>
/// Signed so that an int cast gives the scroll velocity's sign in TrackScrollButton.
/// </summary>
public enum ScrollDirection { Up = -1, Down = 1 };

[System.Serializable]
public struct KeyTrackTile {
	public Vector2 position;
	public TileType type;
	public TileOrientation orientation;
}

[System.Serializable]
public struct KeyHalfObject {
	public Vector2 gridPosition;
	public RaceObjectType type;

	public RaceObjectOrientation tileLocation;
	public RaceObjectOrientation direction;
}

[System.Serializable]
public struct KeySwitchGate {
	public Vector2 switchPosition;
	/// <summary>
	/// Holds a switch's grid position and its gate's grid position separately, plus the gate's
	/// opening movement vector.
	/// </summary>
	public Vector2 gatePosition;
    
	public Vector2 openingMovement;
	
	public GateOrientation gateLocationOnTile;
}

[System.Serializable]
public struct KeyTrackTeleporter {
	public Vector2 position;
	public TeleporterColor color;
}

[System.Serializable]
public struct KeyTrackWall {
	public Vector2 position;
	public WallOrientation orientation;
    public WallType type;
}
