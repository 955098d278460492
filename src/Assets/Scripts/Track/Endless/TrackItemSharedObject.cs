/*
 * An object shared by track pieces; TrackItem collects its renderers and random views when a piece
 * is spawned.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Track/Endless/TrackItemSharedObject")]
public class TrackItemSharedObject : FloatingObject
{
    public LevelData.SegmentType type;
    public LevelData.MirrorType  mirror;
    public int                   tiltAngle;
    public GameObject            sourcePrefab;

    /// <summary>
    /// A world origin shift only moves this transform back by the offset.
    /// </summary>
    public override void OnChangeWorldOrigin(Vector3 originOffset)
    {
        transform.position -= originOffset;
    }
}
