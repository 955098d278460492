public interface ITrackItemProvider
{
	TrackItem FindPrefab(string name, LevelData.SegmentType type, LevelData.MirrorType mirror, int tiltAngle);
	TrackItem GetBackTrackPrefab();
}
