/*
 * Serializable account records: each kid has an id, a pending-update flag and its last unlocked
 * and played levels for each mode, all starting at 1.
 */
using System;

[Serializable]
public class KidState
{
	public int lastUnlockedTrackLevel = 1;
	public int lastPlayedTrackLevel = 1;
	public int lastUnlockedCompetitionLevel = 1;
	public int lastPlayedCompetitionLevel = 1;
}

[Serializable]
public class Kid
{
	public int id = 1;
	public KidState state = new KidState();
	public KidFlagUpdate FlagUpdate = KidFlagUpdate.STATE_NONE;
}
