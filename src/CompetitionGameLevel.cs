using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A competition level: a track level plus the computer car's route, one direction for each
/// intersection it enters.
/// </summary>
public class CompetitionGameLevel : TrackGameLevel {

	public List<ArrowDirection> aiDirections = new List<ArrowDirection>();
}
