/*
 * Owns three groups of runtime models. Global models are created once in Start and ticked every
 * frame. Garage models are rebuilt on every garage or showroom load and once at start, and are
 * never ticked. Race models live from before a race starts until it ends and are ticked every
 * frame. Static Get and Has go through the one instance, searching race, then global, then garage
 * models by exact type.
 */
using System.Collections.Generic;
using DynamicModels.Data;
using UnityEngine;
using Utils.CustomEvents;

namespace DynamicModels
{
    public class DynamicModelManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, so Get returns null and Has false until Start has run.
        /// </summary>
        private static DynamicModelManager s_instance = null;

        List<DynamicModel> m_globalModels;

        List<DynamicModel> m_raceModels;
        List<DynamicModel> m_garageModels;


        private void Start()
        {
            s_instance = this;
            // CarDelivery finishes pending deliveries in its constructor, before any OnStart call
            // below.
            m_globalModels = new List<DynamicModel>()
            {
                new CurrentLevelData(),
                new CarDelivery()
            };

            for (int i = 0, count = m_globalModels.Count; i < count; i++)
            {
                var model = m_globalModels[i];
                model.OnStart(DynamicModel.StartMode.Global);
            }

            GlobalEventSystem.GlobalEventSystem<BeforeRaceStartedEvent>.EventHappened += OnBeforeRaceStarted;
            GlobalEventSystem.GlobalEventSystem<AfterRaceFinishedEvent>.EventHappened += OnAfterRaceFinished;
            // These lambdas drop the event data and pass the mode matching the scene that loaded.
            GlobalEventSystem.GlobalEventSystem<GarageLoadedEvent>.EventHappened += (x) => OnGarageLoaded(DynamicModel.StartMode.Garage);
            GlobalEventSystem.GlobalEventSystem<ShowroomLoadedEvent>.EventHappened += (x) => OnGarageLoaded(DynamicModel.StartMode.Showroom);
            // Garage models exist from the start, started in Global mode.
            OnGarageLoaded(DynamicModel.StartMode.Global);
        }


        private void OnGarageLoaded(DynamicModel.StartMode startMode)
        {
            // The previous garage models are destroyed before being replaced.
            if(m_garageModels != null)
            {
                for (int i = 0, count = m_garageModels.Count; i < count; i++)
                {
                    m_garageModels[i].OnDestroy();
                }
            }
            
            m_garageModels = new List<DynamicModel>()
            {
                new CarSelection(),

            };

            for (int i = 0, count = m_garageModels.Count; i < count; i++)
            {
                var model = m_garageModels[i];
                model.OnStart(startMode);
            }
        }

        private void OnBeforeRaceStarted(BeforeRaceStartedEvent eventData)
        {
            // Ends any race still running first, so its models are destroyed and two race sets
            // never exist together. With no race running this only sets the list to null.
            OnAfterRaceFinished(new AfterRaceFinishedEvent());

            m_raceModels = new List<DynamicModel>()
            {
                new RaceTimer(),
                new RaceScores(),
            };

            for (int i = 0, count = m_raceModels.Count; i < count; i++)
            {
                var model = m_raceModels[i];
                model.OnStart(DynamicModel.StartMode.Race);
            }
        }

        private void OnAfterRaceFinished(AfterRaceFinishedEvent eventData)
        {
            if (m_raceModels != null)
            {
                for (int i = 0, count = m_raceModels.Count; i < count; i++)
                {
                    var model = m_raceModels[i];

                    // For every model other than RaceScores, the RaceScores summary is copied to
                    // RaceSummary.current before that model is destroyed. With RaceTimer first and
                    // RaceScores second, the copy happens once, on RaceTimer's turn, while
                    // RaceScores is still alive and findable.
                    if (model is RaceScores == false)
                        RaceSummary.current = Get<RaceScores>().raceSummary;

                    model.OnDestroy();
                }
            }

            // Clearing the list stops Update ticking race models and removes them from lookups.
            m_raceModels = null;
        }

        public static T Get<T>() where T : DynamicModel
        {
            if(s_instance != null)
                return s_instance.GetDynamicModel<T>();

            return null;
        }

        public static bool Has<T>() where T : DynamicModel
        {
            if(s_instance != null)
                return s_instance.HasDynamicModel<T>();

            return false;
        }

        private void Update()
        {
            // Race models tick before global models, both with the same frame delta.
            float dt = Time.deltaTime;

            if (m_raceModels != null)
            {
                for (int i = 0, count = m_raceModels.Count; i < count; i++)
                {
                    var model = m_raceModels[i];
                    model.Update(dt);
                }
            }
            

            if (m_globalModels != null)
            {
                for (int i = 0, count = m_globalModels.Count; i < count; i++)
                {
                    var model = m_globalModels[i];
                    model.Update(dt);
                }
            }
        }

        public T GetDynamicModel<T>()
            where T : DynamicModel
        {
            // Returns null when no model of that exact type is active.
            T model = GetDynamicModelNoErrors<T>();
            return model;
        }

        public bool HasDynamicModel<T>()
            where T : DynamicModel
        {
            return GetDynamicModelNoErrors<T>() != null;
        }

        /// <summary>
        /// Uses exact GetType equality, so a subclass of T is not returned. Because race models are
        /// searched first, a race model shadows a global or garage model of the same type.
        /// </summary>
        private T GetDynamicModelNoErrors<T>()
            where T : DynamicModel
        {
            var tType = typeof(T);
            if (m_raceModels != null)
            {
                for (int i = 0, count = m_raceModels.Count; i < count; i++)
                {
                    var model = m_raceModels[i];

                    if (model.GetType() == tType)
                        return model as T;
                }
            }

            if (m_globalModels != null)
            {
                for (int i = 0, count = m_globalModels.Count; i < count; i++)
                {
                    var model = m_globalModels[i];

                    if (model.GetType() == tType)
                        return model as T;
                }
            }

            if (m_garageModels != null)
            {
                for (int i = 0, count = m_garageModels.Count; i < count; i++)
                {
                    var model = m_garageModels[i];

                    if (model.GetType() == tType)
                        return model as T;
                }
            }

            return null;
        }
    }
}
