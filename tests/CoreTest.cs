using System;
using DI;
using DynamicModels;
using SaveData;
using UnityEngine;

namespace Tests
{
    // The persistent core that the Start scene holds (databases, save data, the managers that DI finds), without screens,
    // built by the start's own Add in the order the Start scene builds it, then any more managers a test needs.
    public abstract class CoreTest : EngineTest
    {
        protected static void StartCore(Action<GameObject> more = null)
        {
            Example.Prefabs.Register();
            // The object stays inactive while components are added, so no Awake runs until all of
            // them are present. Activation then wakes them in the order they were added.
            var keepAlive = new GameObject("KEEP ALIVE");
            keepAlive.SetActive(false);
            keepAlive.AddComponent<PlaceholderComponent>();
            Example.Scenes.Add<XMLDictionariesManager>(keepAlive, m => { m.globalParamsPath = "DB/GlobalParams"; m.tuningPath = "DB/CarTuning"; });
            Example.Scenes.Add<MivatroDictionariesManager>(keepAlive, m => m.mivatroDBContainer = Example.Scenes.Tables());
            Example.Scenes.Add<SaveDataProxy>(keepAlive, p => p.gameObject.AddComponent<BatchedDataSerializer>());
            Example.Scenes.Add<DB.BaseModel>(keepAlive);
            Example.Scenes.Add<Statistics>(keepAlive);
            Example.Scenes.Add<TimeTracker>(keepAlive);
            Example.Scenes.Add<MoneyManager>(keepAlive);
            Example.Scenes.Add<PlayerManager>(keepAlive);
            Example.Scenes.Add<DynamicModelManager>(keepAlive);
            Example.Scenes.Add<VIPService>(keepAlive);
            Example.Scenes.Add<Inventory>(keepAlive);
            Example.Scenes.Add<CarFactory>(keepAlive);
            // TexturePreloader is given a Camera on its object.
            Example.Scenes.Add<TexturePreloader>(keepAlive, p => p.gameObject.AddComponent<Camera>());
            Example.Scenes.Add<UpgradeService>(keepAlive);
            Example.Scenes.Add<CarServiceManager>(keepAlive);
            more?.Invoke(keepAlive);
            keepAlive.SetActive(true);
            // Two frames let Start and the first updates run before a test reads state.
            Engine.RunFrames(2);
        }
    }
}
