using System;
using System.IO;
using System.Linq;
using Ads;
using DI;
using DynamicModels;
using SaveData;
using SocialPlatforms;
using Tutors;
using UI.Previews;
using UnityEngine;

namespace Example
{
    // The scenes of the build, built from the real classes in the order their Awake needs (scene files are not written).
    public static class Scenes
    {
        public const string First = "CDN";

        public static void Register()
        {
            Engine.RegisterScene(First, BuildFirst);
            Engine.RegisterScene("Start", BuildStart);
            Prefabs.Register();
        }

        // The first scene of the build: the CDN managers refresh the content, then "Start" loads.
        static void BuildFirst()
        {
            var cdn = new GameObject("CDN");
            var managers = new CDNManagerBase[] { Add<CDNManagerCommon>(cdn), Add<CDNManagerDatabase>(cdn, m => m.mivatroDBContainer = Tables()), Add<CDNManagerStages>(cdn) };
            Add<CDNController>(cdn, c => c.managers = managers);
        }

        // The persistent core: KEEP ALIVE with the databases, the save data and the managers that DI finds, then the state machine.
        // As in a scene, every object is there before the first Awake runs, and the Awakes run in this order.
        static void BuildStart()
        {
            var keepAlive = new GameObject("KEEP ALIVE");
            keepAlive.SetActive(false);
            keepAlive.AddComponent<PlaceholderComponent>();
            Add<XMLDictionariesManager>(keepAlive, m => { m.globalParamsPath = "DB/GlobalParams"; m.tuningPath = "DB/CarTuning"; });
            Add<MivatroDictionariesManager>(keepAlive, m => m.mivatroDBContainer = Tables());
            Add<SaveDataProxy>(keepAlive, p => p.gameObject.AddComponent<BatchedDataSerializer>());
            Add<DB.BaseModel>(keepAlive);
            Add<Statistics>(keepAlive);
            Add<UserSettings>(keepAlive);
            Add<MusicPlayer>(keepAlive);
            Add<SoundManager>(keepAlive);
            Add<SoundFxManager>(keepAlive);
            Add<GameManager>(keepAlive);
            Add<TimeTracker>(keepAlive);
            Add<MoneyManager>(keepAlive);
            Add<PlayerManager>(keepAlive);
            Add<DynamicModelManager>(keepAlive);
            Add<UpgradeService>(keepAlive);
            Add<Inventory>(keepAlive);
            Add<FuelService>(keepAlive);
            Add<VIPService>(keepAlive);
            Add<BoostersManager>(keepAlive);
            Add<Custom.ChapterManager>(keepAlive);
            Add<XRace>(keepAlive);
            Add<RandomRace>(keepAlive);
            Add<FreeRaceManager>(keepAlive);
            Add<DifficultyCompensatorProxy>(keepAlive);
            Add<CarFactory>(keepAlive);
            Add<CarPreviews>(keepAlive);
            Add<RankManager>(keepAlive);
            Add<GameStoryManager>(keepAlive);
            Add<MonologueManager>(keepAlive);
            Add<GameNotifyManager>(keepAlive);
            Add<SpecialOffersManager>(keepAlive);
            Add<SalesService>(keepAlive);
            Add<CarServiceManager>(keepAlive);
            Add<AdsManager>(keepAlive);
            Add<IAPManager>(keepAlive, m => m.gameObject.AddComponent<PurchaseService>());
            Add<PelvaLixAnalyticsEventHandler>(keepAlive);
            Add<SocialManager>(keepAlive);
            Add<SyncManager>(keepAlive);
            Add<ResetAllController>(keepAlive);
            Add<NavigationHistoryManager>(keepAlive);
            Add<TutorialHelper>(keepAlive);

            Add<LoadingScreen>(keepAlive);

            var states = new GameObject("States");
            states.transform.SetParent(keepAlive.transform, false);
            AddState<StartState>(states, "Start");
            AddState<WorldMapState>(states, "WorldMap");
            AddState<GarageGUIState>(states, "Garage");
            AddState<MovieState>(states, "Movie");
            AddState<LoadRaceState>(AddState<LoadSceneState>(states, "LoadScene").gameObject, "LoadRace");
            GameObject race = AddState<RaceRootState>(states, "Race").gameObject;
            AddState<RaceStartState>(race, "RaceStart");
            AddState<RacePlayState>(race, "RacePlay");
            AddState<RaceEndState>(race, "RaceEnd");
            AddState<RaceResultState>(states, "RaceResult");
            AddState<RaceReloadState>(states, "RaceReload");
            AddState<RaceRestartState>(states, "RaceRestart");
            states.AddComponent<States>();
            keepAlive.SetActive(true);
        }

        // The game's tables: one ScriptableObject asset per schema, named after its type (Resources/DB/Tables).
        public static SOContainer Tables()
        {
            var container = ScriptableObject.CreateInstance<SOContainer>();
            container.array = Directory.GetFiles(Path.Combine(Resources.Root, "DB", "Tables"), "*.json")
                .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => (ScriptableObject)Resources.Load("DB/Tables/" + n, GenericUtils.GetTypeAtAnyPrice(n))).ToArray();
            return container;
        }

        // Adds a component as a scene would: its fields are set before its Awake runs.
        public static T Add<T>(GameObject parent, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(parent.transform, false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        static T AddState<T>(GameObject parent, string name) where T : Component
        {
            T state = Add<T>(parent);
            state.gameObject.name = name;
            return state;
        }
    }
}
