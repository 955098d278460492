/*
 * Defers saves: SaveType only queues data objects, and LateUpdate forwards the queue to the
 * wrapped serializer once no save request has arrived for framesToRealSave frames, the start delay
 * has passed and no race state is active. Entering a state whose name starts with "Race" sets a
 * lock that holds queued saves until another state is entered. Pausing, losing focus or quitting
 * writes the queue at once, ignoring both the lock and the delay. Loads go straight to the wrapped
 * serializer. Init must run before any save or load, because it creates the buffer and sets the
 * wrapped serializer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SaveData
{
    public class BatchedDataSerializer : MonoBehaviour, ISaveDataSerializer
    {
        private ISaveDataSerializer m_serializer;
        /// <summary>
        /// Holds each queued object once, by reference, so the object's state when the queue is
        /// written is what gets saved.
        /// </summary>
        private List<ISaveData> m_bufferToSave;
        private int m_lastSaveFrame;
        private int m_saveCallCounter;
        private bool m_temporarySaveLock = false;

        /// <summary>
        /// Quiet period in frames: with 10, a save requested on frame 100 is written on the first
        /// LateUpdate at frame 110 or later, and each new request restarts the count.
        /// </summary>
        public int framesToRealSave = 10;
        /// <summary>
        /// Compared with Time.realtimeSinceStartup, so LateUpdate writes nothing during the first
        /// seconds after launch.
        /// </summary>
        public float startDelaySec = 5.0f;

        public void Init(ISaveDataSerializer serializer)
        {
            m_bufferToSave = new List<ISaveData>();
            m_serializer = serializer;
            States.onEnterToNewState += OnEnterToNewState;
        }

        public ISaveData LoadType(System.Type dataType)
        {
            return m_serializer.LoadType(dataType);
        }

        public void SaveType(ISaveData data)
        {
            AddSaveToBuffer(data);
        }

        public void AddSaveToBuffer(ISaveData data)
        {
            m_saveCallCounter += 1;
            if (m_bufferToSave.IndexOf(data) == -1)
            {
                m_bufferToSave.Add(data);
            }
            m_lastSaveFrame = Time.frameCount;
        }

        private void LateUpdate()
        {
            if (Time.realtimeSinceStartup < startDelaySec)
                return;

            if (m_temporarySaveLock)
                return;

            if (m_bufferToSave.Count == 0)
                return;

            int diffAfterLastSave = Time.frameCount - m_lastSaveFrame;
            if (diffAfterLastSave < framesToRealSave)
                return;

            DoRealSave();
            m_bufferToSave.Clear();
            m_saveCallCounter = 0;
        }

        void DoRealSave()
        {
            for (int i = 0; i < m_bufferToSave.Count; i++)
            {
                ISaveData data = m_bufferToSave[i];
                m_serializer.SaveType(data);
            }
        }

        void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                DoRealSave();
            }
        }

        void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                DoRealSave();
            }
        }

        void OnApplicationQuit()
        {
            DoRealSave();
        }

        private void OnEnterToNewState(BaseState state)
        {
            if (state.name.IndexOf("Race") == 0)
            {
                m_temporarySaveLock = true; // All saves should occur after race is finished
            }
            else
            {
                m_temporarySaveLock = false;
            }
        }
    }
}
