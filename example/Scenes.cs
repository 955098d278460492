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
            Engine.RegisterScene("Race", BuildRace);
            // The world map's and the garage's scene: their screens are in the persistent core, it holds nothing of its own.
            Engine.RegisterScene("Menu", () => { });
            Engine.RegisterPrefab(TrackSegmentList.g_prefabDirectory + "Road", BuildRoadSeason);
            Engine.RegisterPrefab("TrackRender", () =>
            {
                var render = new GameObject("TrackRender", typeof(Rendering.CullingSystem), typeof(Rendering.ImposterSystem), typeof(Rendering.ShadowmapSystem), typeof(Rendering.TrackRender));
                Field(render.GetComponent<Rendering.ShadowmapSystem>(), "m_preferredTextureFormats", new[] { RenderTextureFormat.ARGB32 });
                return render;
            });
            // The checkpoint's box spans the road along its z (Checkpoint.Setup sets it to the road's width): turned across the track.
            Engine.RegisterPrefab("Race/Checkpoint", () => Triggered<Checkpoint, BoxCollider>("Checkpoint", "m_boxCollider", c =>
            {
                c.size = new Vector3(1f, 5f, 16f);
                c.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            }));
            foreach (string car in new[] { "ai_car_01", "ai_car_02", "ai_car_03", "ai_car_04" }) Engine.RegisterPrefab(CarFactory.RivalCarsFolder + car, () => BuildCar(car));
            // The tutorial's fader: each tip box shows its tip in the text under it.
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + "UITutorFadeContext", () =>
            {
                var fader = new GameObject("UITutorFadeContext", typeof(RectTransform), typeof(CanvasGroup), typeof(UITutorFadeContext)).GetComponent<UITutorFadeContext>();
                foreach (Transform box in new[] { fader.tipBox_Top, fader.tipBox_Center, fader.tipBox_Custom1 })
                    new GameObject("tipText", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).transform.SetParent(box, false);
                return fader.gameObject;
            });
            // The tutorial's highlight frames (UI prefabs) that the intro's nitro tip and the garage story hint place on their targets.
            foreach (string frame in new[] { "Intro_Nitro", "Rect_Button_Bottom_L" })
                Engine.RegisterPrefab("Prefabs/UI/Tutorial/" + frame, () => new GameObject(frame, typeof(RectTransform)));
            Engine.RegisterPrefab("Race/RacePoint", () => RaceModePrefabs.RacePoint(Triggered<RacePoint, CapsuleCollider>("RacePoint", "m_collider", c => { })));
            Prefabs.Register();
            CampaignPrefabs.Register();
            EconomyPrefabs.Register();
            SettingsPrefabs.Register();
            RenderPrefabs.Register();
            RacePrefabs.Register();
            TrafficPrefabs.Register();
            CarEffectPrefabs.Register();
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
            // The music's playlists: the menus' (SoundManager's default, "Garage") and the race's, a blank two-minute track each.
            Add<MusicPlayer>(keepAlive, p => Field(p, "m_playlists", new[] { "Garage", "Race" }.Select(n => new MusicPlayer.Playlist { name = n, clips = new[] { AudioClip.Create(n.ToLower() + "_theme", 44100 * 120, 2, 44100, false) } }).ToArray()));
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
            Add<TexturePreloader>(keepAlive, p => p.gameObject.AddComponent<Camera>());
            Add<CarPreviews>(keepAlive);
            Add<RankManager>(keepAlive);
            Add<GameNotifyManager>(keepAlive);
            Add<GameStoryManager>(keepAlive);
            Add<MonologueManager>(keepAlive);
            Add<SpecialOffersManager>(keepAlive);
            Add<SalesService>(keepAlive);
            Add<CarServiceManager>(keepAlive);
            Add<AdsManager>(keepAlive);
            Add<IAPManager>(keepAlive, m => m.gameObject.AddComponent<PurchaseService>());
            Add<PushNotificationsManager>(keepAlive);
            Add<PelvaLixAnalyticsEventHandler>(keepAlive);
            Add<Rendering.QualityManager>(keepAlive);
            Add<SocialManager>(keepAlive);
            Add<SyncManager>(keepAlive);
            Add<BugReportingManager>(keepAlive);
            Add<ResetAllController>(keepAlive);
            Add<NavigationHistoryManager>(keepAlive);
            Add<TutorialHelper>(keepAlive);

            RenderPrefabs.Start(keepAlive);
            CarEffectPrefabs.Start(keepAlive);

            Add<LoadingScreen>(keepAlive);
            new GameObject("RootCanvas", typeof(RectTransform), typeof(Canvas), typeof(RootCanvas)).transform.SetParent(keepAlive.transform, false);

            var states = new GameObject("States");
            states.transform.SetParent(keepAlive.transform, false);
            AddState<StartState>(states, "Start");
            Field(AddState<WorldMapState>(states, "WorldMap"), "m_sceneName", "Menu");
            Field(AddState<GarageGUIState>(states, "Garage"), "m_sceneName", "Menu");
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

        // The race scene: the track (segments from the level data), the cars, their AI, the race and its checkpoints and cutscenes.
        static void BuildRace()
        {
            var race = new GameObject("Race");
            race.SetActive(false);
            Add<Camera>(race, c => c.gameObject.AddComponent<TexturePreloader>()).gameObject.name = "TexturePreloader";
            Add<TrackSegmentList>(race, l => l.seasons = new[] { new TrackSegmentList.SeasonInfo { listPrefabName = "Road", segmentNames = new[] { "road_straight" } } });
            GameObject track = Add<MemSegmentGenerator>(race).gameObject;
            track.SetActive(false);
            track.AddComponent<TrackBuilderData>();
            track.AddComponent<TrackBuilder>();
            track.SetActive(true);
            Add<CarXAIManager>(race);
            Add<CarsManager>(race);
            Add<CheckpointManager>(race, m => Prefab(m, "m_checkpointPrefab", "Race/Checkpoint"));
            Add<RacePointsManager>(race, m => Prefab(m, "m_racePointPrefab", "Race/RacePoint"));
            Add<RaceManager>(race);
            Add<CameraSwitch>(race);
            Add<UIInputControl>(race, InputViews);
            Add<CutsceneManager>(race, m => Field(m, "m_intros", new[] { Intro(m.gameObject) }));

            RenderPrefabs.Race(race);
            TrafficPrefabs.Race(race);
            race.SetActive(true);
        }

        // The road's segment list (a prefab): one straight 50 m segment, two lanes each way (the opposite
        // lanes' splines run back towards the start, the way their cars drive), with its splines and connect point.
        static GameObject BuildRoadSeason()
        {
            var season = new GameObject("Road");
            var segment = new GameObject("road_straight");
            segment.transform.SetParent(season.transform, false);
            TrackItemGenParams genParams = segment.AddComponent<TrackItemGenParams>();
            genParams.laneCountIn = genParams.laneCountOut = 2;
            new GameObject("connect_point").transform.SetParent(segment.transform, false);
            segment.transform.Find("connect_point").localPosition = new Vector3(0f, 0f, 50f);
            // its road: a blank mesh with the road's bounds and its renderer, the track item that culling, imposters and shadow maps process
            var road = new GameObject("road", typeof(MeshFilter), typeof(MeshRenderer));
            road.transform.SetParent(segment.transform, false);
            road.GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0f, 25f), new Vector3(16f, 0.5f, 50f)) };
            Spline(segment, "trackspline", 0f);
            Spline(segment, "fwd_left_border", 0.5f);
            Spline(segment, "fwd_right_border", 8f);
            Spline(segment, "inv_left_border", -8f);
            Spline(segment, "inv_right_border", -0.5f);
            foreach (var lane in new[] { ("lane_f_1", 2.25f), ("lane_f_2", 5.75f), ("lane_b_1", -2.25f), ("lane_b_2", -5.75f) })
                Spline(segment, lane.Item1, lane.Item2, lane.Item2 < 0f ? 50f : 0f).gameObject.AddComponent<TrackLane>();
            SeasonSegmentList list = season.AddComponent<SeasonSegmentList>();
            list.segments = new[] { genParams };
            list.backTrackSegment = genParams;
            return season;
        }

        // The on-screen controls: a view per steering type (buttons, device tilt), each with its control scheme; its nitro button
        // is the NitroActivate that the intro's nitro tip points at.
        public static void InputViews(UIInputControl control)
        {
            control.inputProfilesViews = new[] { PelvaLix.InputControl.Enums.SteeringType.Buttons, PelvaLix.InputControl.Enums.SteeringType.DeviceTilt }.Select(steering =>
            {
                var view = new GameObject(steering.ToString(), typeof(RectTransform));
                view.transform.SetParent(control.transform, false);
                view.SetActive(false);
                OnScreenControlScheme scheme = view.AddComponent<OnScreenControlScheme>();
                scheme.inputProfileType = steering;
                scheme.nitro.gameObject.name = "NitroActivate";
                SettingsPrefabs.FlexTags(scheme);
                return (RectTransform)view.transform;
            }).ToArray();
        }

        // The race's intro cutscene: a 5 s timeline that the cars wait through before the start.
        static UnityEngine.Playables.PlayableDirector Intro(GameObject parent)
        {
            var director = new GameObject("intro").AddComponent<UnityEngine.Playables.PlayableDirector>();
            director.transform.SetParent(parent.transform, false);
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.CreateTrack<UnityEngine.Timeline.TrackAsset>(null, "Intro").CreateDefaultClip();
            director.playableAsset = timeline;
            return director;
        }

        // A car prefab: the physics (BaseCar brings PelvaLix.Car, Rigidbody, BoxCollider) and its upgrade range,
        // from the stock description up to half again the engine's torque and rpm.
        static GameObject BuildCar(string name)
        {
            var car = new GameObject(name);
            BaseCar baseCar = car.AddComponent<BaseCar>();
            car.AddComponent<SimpleFloatingObject>();
            CarEffectPrefabs.Car(car);
            CarUpgradeInfo upgrades = car.AddComponent<CarUpgradeInfo>();
            CarUpgradeInfo.UpgradeDesc max = new CarUpgradeInfo.UpgradeDesc { baseDesc = baseCar.GetBaseDesc() };
            max.baseDesc.pelvaLixDesc.engine.maxTorque *= 1.5f;
            max.baseDesc.pelvaLixDesc.engine.rpmAtMaxTorque *= 1.2f;
            max.baseDesc.pelvaLixDesc.engine.revLimiter *= 1.2f;
            Field(upgrades, "m_minUpgrade", new CarUpgradeInfo.UpgradeDesc { baseDesc = baseCar.GetBaseDesc() });
            Field(upgrades, "m_maxUpgrade", max);
            return car;
        }

        // A prefab whose trigger collider (on a child, with TriggerRedirect) reports the cars that enter it.
        static GameObject Triggered<T, TCollider>(string name, string colliderField, Action<TCollider> setup) where T : Component where TCollider : Collider
        {
            var go = new GameObject(name);
            var trigger = new GameObject("trigger");
            trigger.transform.SetParent(go.transform, false);
            TCollider collider = trigger.AddComponent<TCollider>();
            collider.isTrigger = true;
            setup(collider);
            trigger.AddComponent<TriggerRedirect>();
            Field(go.AddComponent<T>(), colliderField, collider);
            return go;
        }

        // A prefab reference set in the scene: the field points at the prefab asset (not at a placeholder child).
        static void Prefab(Component owner, string field, string path)
        {
            Transform placeholder = owner.transform.Find(field);
            if (placeholder != null) UnityEngine.Object.DestroyImmediate(placeholder.gameObject);
            System.Reflection.FieldInfo info = owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            info.SetValue(owner, ((GameObject)Resources.Load(path)).GetComponent(info.FieldType));
        }

        static void Field(Component owner, string field, object value)
        {
            owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(owner, value);
        }

        static TrackSpline Spline(GameObject segment, string name, float x, float z0 = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(segment.transform, false);
            TrackSpline spline = go.AddComponent<TrackSpline>();
            spline.SetLocalPoints(new[] { new Vector3(x, 0f, z0), new Vector3(x, 0f, 25f), new Vector3(x, 0f, 50f - z0) });
            return spline;
        }

        // The game's tables: one ScriptableObject asset per schema, named after its type (Resources/DB/Tables), in the one container asset that both scenes reference.
        public static SOContainer Tables()
        {
            var container = Resources.Load<SOContainer>("DB/Tables");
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
