using UnityEngine;

/// <summary>
/// Public fields are serialized, so values set in the Inspector override these initializers.
/// </summary>
[AddComponentMenu("Scripts/Track/Endless/TrackBuilderData")]
public class TrackBuilderData : MonoBehaviour
{
    public int maxSeqOneSideAngle = 90; // maximum side angle per sequence
    public int maxOneSideAngle = 90; // maximum side angle per each segment
    public int maxOneSideAngleDetectLen = 100; // define maximum side angle on this distance, if second segment is greater, decrease distance
    public Range roadRaiseChange = new Range(10, 20);
}
