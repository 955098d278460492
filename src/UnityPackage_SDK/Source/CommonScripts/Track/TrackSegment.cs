/*
 * Stores the sequence of placed track pieces. Each entry keeps a world pose, a difficulty, a
 * distance from the start and the pool whose prefab supplies its length. When the world origin
 * shifts, every stored position is moved by the offset so the entries stay aligned with the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using TrailDI;

public struct TrackSegmentMetrics
{
    public float length;
    public float fwdLanesWidth;
    public float revLanesWidth;
    public float width { get { return fwdLanesWidth + revLanesWidth; } }
}

[AddComponentMenu("Scripts/Track/Endless/GeneratedTrack")]
public class GeneratedTrack : FloatingObject
{
    public class TrackItemData
    {
        public int index;
        public Vector3 position;
        public Quaternion rotation;
        public int difficulty;
        public float distanceFromStart;
        

        public ItemPool<TrackItem> pool;

        public TrackItem prefab { get { return pool.prefab; } }
        /// <summary>
        /// Read through the pool's prefab, so an entry without a pool throws here.
        /// </summary>
        public float segmentLength { get { return pool.prefab.trackSpline.length; } }
    }

    public List<TrackItemData> track = new List<TrackItemData>(100);
    public int startItemIndex = 0;

    public void Clear()
    {
        track.Clear();
        startItemIndex = 0;
    }

    public override void OnChangeWorldOrigin(Vector3 originOffset)
    {
        int count = track.Count;

        for(int i=0; i < count; ++i)
        {
            track[i].position -= originOffset;
        }
    }
}
