/*
 * Builds race checkpoints from a list of distance ratios and reports car entries as (car,
 * checkpoint index) events. Init removes old checkpoints, sorts the ratios and scales each by the
 * finish distance. Each checkpoint is placed on the nearest visible track item, oriented from its
 * basis vectors and sized to its road width. The last checkpoint is built as the finish line, and
 * IsFinish tests that same index. The TrackBuilder is injected in Awake, which Init relies on.
 */
using System;
using System.Collections.Generic;
using DB.Meta.SmallSerializables;
using DI;
using UnityEngine;

public sealed class CheckpointManager : MonoBehaviour, ITransientDependency {
    /********************************************************************/
    public event Action<RacerCar, int> OnCheckpointCarReachedEvent;

    /********************************************************************/
    [SerializeField] Checkpoint   m_checkpointPrefab;
    
    Checkpoint[] m_checkpoints;

    [Dependency] TrackBuilder m_trackBuilder;

    /********************************************************************/
    public int checkpointCount { get { return m_checkpoints.Length; } }

    /********************************************************************/
    public void Init(List<CheckPointInfo> checkPointInfos, float finishDistance) {
        Cleanup();

        GenerateCheckpoints(checkPointInfos, finishDistance);
    }
    
    public void Cleanup() {
        DestroyCheckpoints();
    }

    public bool IsFinish(int checkpointIndex) {
        // Example: with 5 checkpoints, only index 4 is the finish.
        return checkpointIndex == m_checkpoints.Length - 1;
    }

    /********************************************************************/
    void Awake() {
        DependencyInjector.MakeDependenciesInjected(this);
    }

    void OnCheckpointCarEnterEvent(Checkpoint checkpoint, RacerCar car) {        
        if(checkpoint && car) {
            OnCheckpointCarReachedEvent.SafeCall(car, checkpoint.index);
        }
    }
    /********************************************************************/
    void GenerateCheckpoints(List<CheckPointInfo> checkPointInfos, float finishDistance) {
        // Sorts the caller's list in place, so indices follow ascending ratio. Example: ratio 0.5
        // with a finish distance of 2000 gives 1000.
        checkPointInfos.Sort((x, y) => x.distanceRatio.CompareTo(y.distanceRatio));

        int   num = checkPointInfos.Count;
        m_checkpoints = new Checkpoint[num];

        for(int i = 0; i < num; ++i) {
            CheckPointInfo info = checkPointInfos[i];

            float chekpointDistance = info.distanceRatio * finishDistance;

            // A failed creation leaves a null slot, but i still advances, so later indices and
            // IsFinish keep their list positions.
            var checkpointObj = CreateCheckpoint(chekpointDistance, i == num-1);
            if(checkpointObj != null) {
                checkpointObj.index = i;
                checkpointObj.OnCarEnterEvent += OnCheckpointCarEnterEvent;
            }

            m_checkpoints[i] = checkpointObj;
        }
    }

    void DestroyCheckpoints() {
        if(m_checkpoints != null) {
            for(int i = 0; i < m_checkpoints.Length; ++i) {
                if(m_checkpoints[i] != null) {
                    // Unsubscribes before destroying, so a destroyed checkpoint cannot call back
                    // into this manager.
                    m_checkpoints[i].OnCarEnterEvent -= OnCheckpointCarEnterEvent;
                    Destroy(m_checkpoints[i].gameObject);
                }
            }
            m_checkpoints = null;
        }
    }

    Checkpoint CreateCheckpoint(float distance, bool isFinish) {
        Checkpoint checkpointObj = Instantiate(m_checkpointPrefab);
        checkpointObj.transform.SetParent(transform);

        TrackBuilder.TrackItemInfo trackItemInfo = m_trackBuilder.GetNearestVisibleTrackItem(distance);
        if(trackItemInfo == null) {
            Debug.LogWarning("CheckpointManager->CreateCheckpoint: trackItem not forund with distance " + distance);

            return null;
        }
		
		// Converts to a distance inside the item. Example: 1000 on an item starting at 950 gives
		// 50.
		float localDistance = distance - trackItemInfo.data.distanceFromStart;	

        Vector3 position, right, up, forward;
        trackItemInfo.instance.GetBasisVectors(localDistance, out position, out right, out up, out forward);
        
        float leftWidth; float leftCenterOffset; float rightWidth; float rightCenterOffset;
        trackItemInfo.instance.GetRoadWidth(out leftWidth, out leftCenterOffset, out rightWidth, out rightCenterOffset);

        checkpointObj.transform.position = position;
        // LookRotation(up, right) points the checkpoint's local forward along the track's up and
        // its local up along the track's right.
        checkpointObj.transform.rotation = Quaternion.LookRotation(up, right);
        
        checkpointObj.Setup(leftWidth, leftCenterOffset, rightWidth, rightCenterOffset, isFinish);

        return checkpointObj;
    }
}
