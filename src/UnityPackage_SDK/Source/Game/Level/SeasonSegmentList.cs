/*
 * Holds a season's segment generation parameters plus one separate back-track segment.
 */
using UnityEngine;

public class SeasonSegmentList : MonoBehaviour {

    public TrackItemGenParams[] segments;
    public TrackItemGenParams backTrackSegment;
}
