/*
 * Captures the source car's pose into a GhostData. Record starts a fresh GhostData tagged with the
 * context's player car id and level seed, each FixedUpdate call then appends one frame, Stop ends
 * capture and GetRecordedData hands out the result.
 */
using UnityEngine;

namespace Races
{
    /// <summary> Пишет положение машины каждый физический кадр в GhostData </summary>
    public class GhostRecorder
    {
        private BaseCar m_source;
        private GhostData m_data = new GhostData();
        private bool m_recording;
        private float m_time;

        public bool isRecording { get { return m_recording; } }

        public void SetRecordSource(BaseCar car)
        {
            m_source = car;
        }

        public void Record()
        {
            // A new instance, so data handed out earlier is not changed by the next recording.
            m_data = new GhostData();
            var ctx = RaceGameCtx.instance;
            if (ctx != null)
            {
                m_data.carId = ctx.playerCarId;
                m_data.seed = ctx.levelData != null ? ctx.levelData.seed : 0;
            }
            m_time = 0f;
            m_recording = true;
        }

        public void Stop()
        {
            m_recording = false;
        }

        /// <summary> floatingOffset - сдвиг начала мира, чтобы писать позиции в исходных координатах </summary>
        public void FixedUpdate(Vector3 floatingOffset)
        {
            if (!m_recording || m_source == null)
            {
                return;
            }
            var t = m_source.cachedTransform;
            // Position (1005,0,2) with offset (1000,0,0) is stored as (5,0,2);
            // GhostData.PlaybackRaceCar adds an offset back.
            m_data.AddFrame(m_time, t.position - floatingOffset, t.rotation);
            // Time advances after the frame is added, so the first frame is at 0.
            m_time += Time.deltaTime;
        }

        public GhostData GetRecordedData()
        {
            return m_data;
        }
    }
}
