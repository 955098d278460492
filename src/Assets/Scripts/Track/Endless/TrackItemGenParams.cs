/*
 * Authoring settings that TrackItem reads: lane counts for CreateFromGenParams and tree variants
 * for OnAfterInstanceSpawned.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Track/Endless/TrackItemGenParams")]
public class TrackItemGenParams : MonoBehaviour
{
    public bool      isEnabled        = true;
    public int       laneCountIn      = 4;
    public int       laneCountOut     = 4;
    public bool      canUseAtRasing;
    public bool      useAsBackSegment;
    public MeshRenderer[] treeVariants;
    public GameObject[]   sharedPrefabs;
}
