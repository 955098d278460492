/*
 * Records and replays a race ghost: a list of timed position and rotation frames plus the car id,
 * seed, distance and race time, written as JSON under the app's persistent data path.
 * GhostRecorder fills the frames; SaveBest writes the file and LoadBest reads it back over the
 * same instance. PlaybackRaceCar then places a car at the recorded pose for a given time, stepping
 * an index forward through the frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DB.Meta;

namespace Races
{
    /// <summary> Запись заезда (призрак): кадры положения машины по времени, лучший заезд хранится в файле </summary>
    [Serializable]
    public class GhostData
    {
        [Serializable]
        public struct Frame
        {
            public float time;
            public Vector3 position;
            public Quaternion rotation;
        }

        public int carId;
        public int seed;
        public int distance;
        public int raceTime;
        public List<Frame> frames = new List<Frame>();

        /// <summary>
        /// Playback cursor, left out of the JSON; kept between calls so each PlaybackRaceCar scans
        /// forward from the last frame used instead of from the start.
        /// </summary>
        [NonSerialized]
        private int m_playbackIndex;

        public void AddFrame(float time, Vector3 position, Quaternion rotation)
        {
            frames.Add(new Frame { time = time, position = position, rotation = rotation });
        }

        /// <summary>
        /// Stores distance and race time, then writes the whole object, frames included, to the
        /// path for this name, order and race type, overwriting any file there without comparing;
        /// errors are logged as warnings, not thrown.
        /// </summary>
        public void SaveBest(int distance, int raceTime, string baseName, int order, RaceType raceType)
        {
            this.distance = distance;
            this.raceTime = raceTime;
            try
            {
                string path = GetPath(baseName, order, raceType);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonUtility.ToJson(this));
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Ghost] Can't save: " + e.Message);
            }
        }

        /// <summary>
        /// False when no file exists, reading or parsing fails, or the loaded list is empty; on
        /// success the fields are overwritten in place and playback restarts from the first frame.
        /// </summary>
        public bool LoadBest(string baseName, int order, RaceType raceType)
        {
            string path = GetPath(baseName, order, raceType);
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(path), this);
                m_playbackIndex = 0;
                return frames != null && frames.Count > 0;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Ghost] Can't load: " + e.Message);
                return false;
            }
        }

        public static bool HasBestData(string baseName, int order, RaceType raceType)
        {
            return File.Exists(GetPath(baseName, order, raceType));
        }

        /// <summary> Ставит машину-призрак в положение записи на момент time (с интерполяцией) </summary>
        public void PlaybackRaceCar(float time, BaseCar car, Vector3 offset)
        {
            if (car == null || frames == null || frames.Count == 0)
            {
                return;
            }

            // Rewinds to the first frame when the requested time goes backwards or the index is
            // past the end of the list.
            if (m_playbackIndex >= frames.Count || frames[m_playbackIndex].time > time)
            {
                m_playbackIndex = 0;
            }
            // Advances to the last frame whose time is not after the requested time.
            while (m_playbackIndex < frames.Count - 1 && frames[m_playbackIndex + 1].time <= time)
            {
                m_playbackIndex++;
            }

            Frame a = frames[m_playbackIndex];
            // At the last frame b equals a, so span is zero, t is zero and the car holds that
            // final pose.
            Frame b = m_playbackIndex < frames.Count - 1 ? frames[m_playbackIndex + 1] : a;
            float span = b.time - a.time;
            // Example: frames at 1.0 s and 1.5 s with time 1.2 give t = 0.4; the clamp holds times
            // before the first frame at that frame.
            float t = span > 1e-5f ? Mathf.Clamp01((time - a.time) / span) : 0f;
            Vector3 position = Vector3.Lerp(a.position, b.position, t) + offset;
            Quaternion rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
            // Velocity between the two frames, e.g. 5 m apart over 0.5 s gives 10 m/s; it goes
            // only to car.state, while the rigidbody and pelvaLix velocities and inputs are
            // zeroed, so the car is posed rather than driven.
            Vector3 velocity = span > 1e-5f ? (b.position - a.position) / span : Vector3.zero;

            var carTransform = car.cachedTransform;
            carTransform.position = position;
            carTransform.rotation = rotation;
            if (car.cachedRigidbody != null)
            {
                car.cachedRigidbody.velocity = Vector3.zero;
            }
            car.pelvaLix.accelerate = 0f;
            car.pelvaLix.brake = 0f;
            car.pelvaLix.SetVelocity(Vector3.zero);
            car.state.velocity = velocity;
        }

        private static string GetPath(string baseName, int order, RaceType raceType)
        {
            // For baseName "track", FreeRace and order 3 this is Ghosts/track_FreeRace_3.json
            // under persistentDataPath; the race type appears by its enum name.
            return Path.Combine(Application.persistentDataPath, "Ghosts", baseName + "_" + raceType + "_" + order + ".json");
        }
    }
}
