/*
 * Plays one randomly chosen intro timeline centred on a target object and reports when it ends.
 * Play stops any previous intro and its pending callback, binds every Cinemachine track of the
 * timeline to the shared brain, and points its shots' virtual cameras at the target or a tagged
 * child before activating and starting the director. A coroutine waits while the director is
 * playing, then releases it by stopping, unbinding and deactivating it, and calls onComplete. Only
 * one director is current at a time, held in m_currentPlayableDirector.
 */
using System;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using Coroutine = UnityEngine.Coroutine;
using TimelineClip = UnityEngine.Timeline.TimelineClip;

public sealed class CutsceneManager : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector[] m_intros;
    [SerializeField]
    private CinemachineBrain m_cinemachineBrain;
    
    [SerializeField]
    private string m_focusPointTag = "Untagged";
    
    private Coroutine m_waitForCompleteCoroutine;

    private PlayableDirector m_currentPlayableDirector;

    public void PlayIntro(Transform targetObject, Action onComplete)
    {
        Play(m_intros.RandomItem(), targetObject, onComplete); 
    }

    private void Play(PlayableDirector playableDirector, Transform targetObject, Action onComplete)
    {
        // A null director plays nothing and never calls onComplete.
        if (playableDirector != null)
        {
            if (m_waitForCompleteCoroutine != null)
            {
                // Cancelling the old wait drops the previous intro's onComplete, so it is not
                // called when a new intro replaces it.
                StopCoroutine(m_waitForCompleteCoroutine);
                m_waitForCompleteCoroutine = null;
            }
            
            ReleaseCurrentPlayableDirector();
            
            m_currentPlayableDirector = playableDirector;
            
            SetBindings(m_currentPlayableDirector, GetFollowObject(targetObject));
            
            m_currentPlayableDirector.gameObject.SetActive(true);
            m_currentPlayableDirector.Play();

            if (m_currentPlayableDirector.state != PlayState.Playing)
            {
                // A failure to play is only logged; the wait below then ends almost at once and
                // onComplete still runs.
                Debug.LogError("[CutsceneManager] Cannot play on: " + targetObject);
            }


            m_waitForCompleteCoroutine = StartCoroutine(WaitForComplete(() =>
            {
                ReleaseCurrentPlayableDirector();
                onComplete.Call();
            }));
        }
    }

    private System.Collections.IEnumerator WaitForComplete(Action onComplete)
    {
        while (m_currentPlayableDirector.state == PlayState.Playing)
        {
            yield return null;
        }
        
        // The callback runs one frame after the director leaves the Playing state.
        yield return null;
        
        onComplete.Call();
    }

    private void Awake()
    {
        for (var i = 0; i < m_intros.Length; i++)
        {
            // All intros start inactive, and Play activates only the chosen one.
            m_intros[i].gameObject.SetActive(false);
        }
    }

    private void SetBindings(PlayableDirector playableDirector, Transform followObject)
    {
        var outputs = playableDirector.playableAsset.outputs;

        foreach (var output in outputs)
        {
            // Only outputs whose stream name starts with "Cinema" are treated as Cinemachine
            // tracks and bound to the brain.
            if (output.streamName.StartsWith("Cinema"))
            {
                var track = output.sourceObject as Cinemachine.Timeline.CinemachineTrack;
                playableDirector.SetGenericBinding(track, m_cinemachineBrain);

                foreach (var clip in track.GetClips())
                {
                    var shot = clip.asset as Cinemachine.Timeline.CinemachineShot;

                    bool resolved;
                    // Each shot names its virtual camera by an exposed reference resolved against
                    // this director, and shots that resolve to no camera are skipped.
                    var vCam = playableDirector.GetReferenceValue(shot.VirtualCamera.exposedName, out resolved) as CinemachineVirtualCameraBase;

                    if (vCam != null)
                    {
                        vCam.LookAt = followObject;
                        vCam.Follow = followObject;
                    }
                }
            }
        }
    }

    private void ReleaseCurrentPlayableDirector()
    {
        if (m_currentPlayableDirector != null)
        {
            m_currentPlayableDirector.Stop();
            // Passing null clears LookAt and Follow on the shot cameras.
            SetBindings(m_currentPlayableDirector, null);
            m_currentPlayableDirector.gameObject.SetActive(false);
            m_currentPlayableDirector = null;
        }
    }

    private Transform GetFollowObject(Transform target)
    {
        Transform result = target;
        // With the tag left at Untagged the target itself is followed; otherwise the first
        // transform carrying the tag in the target's hierarchy, the target included, is used,
        // falling back to the target.
        if (m_focusPointTag != "Untagged")
        {
            var transforms = target.GetComponentsInChildren<Transform>();
            foreach (var child in transforms)
            {
                if (child.CompareTag(m_focusPointTag))
                {
                    result = child;
                    break;
                }
            }
        }

        return result;
    }
}
