// The rules the first commit's classes hold that need no scene: tile sides, teleporter pairing, turn delays, slot shifts.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
	/// <summary>
	/// xUnit builds a new instance for each test case, so the engine is reset before every case,
	/// and the assembly attribute runs the cases one at a time.
	/// </summary>
	public RulesTests() { Engine.Reset(); }

	/// <summary>
	/// Each row gives a type, an orientation and the sides expected to be Possible, in the order
	/// Left, Right, Up, Down. For example, an EndTile facing Right opens only Left, and type 0
	/// opens none, giving an empty string.
	/// </summary>
	[Theory]
	[InlineData(TileType.StartTile, TileOrientation.Up, "Up")]
	[InlineData(TileType.EndTile, TileOrientation.Right, "Left")]
	[InlineData(TileType.EndTile, TileOrientation.Down, "Up")]
	[InlineData(TileType.DeadEnd, TileOrientation.Left, "Right")]
	[InlineData(TileType.Obstacle, TileOrientation.Up, "Up Down")]
	[InlineData(TileType.Obstacle, TileOrientation.Left, "Left Right")]
	[InlineData(TileType.IntersectionTile, TileOrientation.Down, "Left Right Up Down")]
	[InlineData((TileType)0, TileOrientation.Right, "")]
	public void TileInitOpensTheSidesOfItsTypeAndOrientation(TileType type, TileOrientation orientation, string open) {
		// Type 0 loads the IntersectionTile prefab rather than a path built from the type name.
		string prefab = type == 0 ? "Tiles/IntersectionTile" : "Tiles/" + type;
		var tile = Object.Instantiate(Resources.Load<GameObject>(prefab)).GetComponent<TrackGameTile>();
		tile.Init(new KeyTrackTile { type = type, orientation = orientation });
		// The checks run in a fixed order, so the joined string must match the row's text exactly,
		// spaces included.
		var sides = new List<string>();
		if (tile.neighborLeft == NeighborState.Possible) sides.Add("Left");
		if (tile.neighborRight == NeighborState.Possible) sides.Add("Right");
		if (tile.neighborUp == NeighborState.Possible) sides.Add("Up");
		if (tile.neighborDown == NeighborState.Possible) sides.Add("Down");
		Assert.Equal(open, string.Join(" ", sides));
		// Only the end tile facing Right is also checked for a horizontally flipped FinishLine
		// sprite.
		if (type == TileType.EndTile && orientation == TileOrientation.Right)
			Assert.True(tile.transform.FindChild("FinishLine").GetComponent<SpriteRenderer>().flipX);
	}

	/// <summary>
	/// The x position lets each case place teleporters along one axis, and the rotation check
	/// depends on it.
	/// </summary>
	static GameObject Teleporter(TeleporterColor color, float x) {
		var teleporter = new GameObject("Teleporter" + color, typeof(Teleporter));
		teleporter.transform.position = new Vector3(x, 0, 0);
		teleporter.GetComponent<Teleporter>().Init(new KeyTrackTeleporter { color = color });
		return teleporter;
	}

	[Fact]
	public void ATeleporterPairsOnlyWithTheOneOtherOfItsColour() {
		GameObject red = Teleporter(TeleporterColor.Red, 0), blue = Teleporter(TeleporterColor.Blue, 4);
		// Red is offered only itself and a blue teleporter, so with no second red it does not
		// pair.
		Assert.False(red.GetComponent<Teleporter>().PairTeleporter(new List<GameObject> { red, blue }));

		GameObject partner = Teleporter(TeleporterColor.Red, -8);
		// The one other red sits 8 units to the left at x = -8, pairing succeeds, and red's z
		// angle must be 180 degrees to three decimal places.
		Assert.True(red.GetComponent<Teleporter>().PairTeleporter(new List<GameObject> { red, blue, partner }));
		Assert.Equal(180f, red.transform.eulerAngles.z, 3);

		GameObject third = Teleporter(TeleporterColor.Red, 8);
		// A third red at x = 8 means more than one partner is on offer, and pairing fails again.
		Assert.False(red.GetComponent<Teleporter>().PairTeleporter(new List<GameObject> { red, blue, partner, third }));
	}

	/// <summary>
	/// The override does nothing, so only the base class's ShouldWaitToTurn is under test.
	/// </summary>
	class Car : BaseCarController
	{
		public override void ChangeDirection(TrackGameTile collidedTile) { }
		/// <summary>
		/// The velocity is set on the body that Moving itself fetches, and Moving returns the car
		/// so it can be chained after AddComponent.
		/// </summary>
		public Car Moving(float x, float y) {
			_physicBody = GetComponent<Rigidbody2D>();
			_physicBody.velocity = new Vector2(x, y);
			return this;
		}
	}

	/// <summary>
	/// Each row gives computer or player, velocity, turn direction and whether the car waits. A
	/// player moving right at (4,0) waits to turn down, not up, while a computer car moving right
	/// does the reverse.
	/// </summary>
	[Theory]
	[InlineData(false, 4, 0, 0, -1, true)]
	[InlineData(false, 4, 0, 0, 1, false)]
	[InlineData(false, 0, 4, 1, 0, true)]
	[InlineData(true, 4, 0, 0, 1, true)]
	[InlineData(true, 4, 0, 0, -1, false)]
	public void ATurnWaitsForTheFarLaneOfTheCrossing(bool computer, float vx, float vy, float ax, float ay, bool waits) {
		Car car = new GameObject("Car", typeof(Rigidbody2D)).AddComponent<Car>().Moving(vx, vy);
		car.isComputer = computer;
		Assert.Equal(waits, car.ShouldWaitToTurn(new Vector2(ax, ay)));
	}

	[Fact]
	public void ShiftDownOpensASlotByPushingTheQueueDownAndKeepsTheKeyBackground() {
		// The manager is disabled and its container list is filled by hand.
		var manager = new GameObject("Manager").AddComponent<TrackGameManager>();
		manager.enabled = false;
		manager._arrowContainers = new List<GameObject>();
		var directions = new[] { new Vector2(0, 1), new Vector2(-1, 0), Vector2.zero };
		for (int i = 0; i < 3; i++) {
			var slot = new GameObject("Slot" + i, typeof(Image), typeof(ArrowContainer));
			// The slots sit at x = 0, 2 and 4, and only slot 2 is empty.
			slot.transform.position = new Vector3(2 * i, 0, 0);
			slot.GetComponent<ArrowContainer>().arrowDirection = directions[i];
			slot.GetComponent<ArrowContainer>()._isEmpty = i == 2;
			manager._arrowContainers.Add(slot);
		}
		manager._arrowContainers[0].GetComponent<Image>().sprite = new Sprite { name = "key slot" };
		GameObject first = manager._arrowContainers[0], second = manager._arrowContainers[1], empty = manager._arrowContainers[2];
		Engine.Step(1 / 60f);

		// Shifting at the empty slot's own index 2 leaves the order as it was.
		empty.GetComponent<ArrowContainer>().ShiftDown(2);
		Assert.Equal(new[] { first, second, empty }, manager._arrowContainers);

		// Shifting at index 0 moves the empty slot to the front and pushes the rest down one. It
		// then takes x = 0, second takes x = 4, and the key sprite stays at the front.
		first.GetComponent<ArrowContainer>().ShiftDown(0);
		Assert.Equal(new[] { empty, first, second }, manager._arrowContainers);
		Assert.Equal(0f, empty.transform.position.x);
		Assert.Equal(4f, second.transform.position.x);
		Assert.Equal("key slot", empty.GetComponent<Image>().sprite.name);
		Assert.Null(first.GetComponent<Image>().sprite);
	}
}
