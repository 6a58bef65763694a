/// <summary>
/// Kinds of timeline event, such as ending the game, playing a track or spawning a wave.
/// </summary>
public enum TimelineEventType {
	EndGame,
	ModifyClockSpeed,
	PlayTrack,
	PushBlenderState,
	RetreatTrolls,
	SpawnWave,
	OpenPortal
}
