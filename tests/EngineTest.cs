using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The server stand-in that a test starts in this process keeps its users in a file of this run's own.
    internal static class TestRun
    {
        /// <summary>
        /// One folder per test run, so runs in parallel processes do not share the server's users.
        /// </summary>
        private static readonly string s_serverDataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            System.Environment.SetEnvironmentVariable(GameServer.Server.DATA_PATH_VARIABLE, Path.Combine(s_serverDataPath, "users.json"));
            // The folder may never have been created, hence the check.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (Directory.Exists(s_serverDataPath)) Directory.Delete(s_serverDataPath, true); };
        }
    }

    // Each test starts from an empty engine, with its own PlayerPrefs folder.
    public abstract class EngineTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            // Set before Engine.Reset, so the reset engine reads PlayerPrefs from this test's
            // folder.
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            Engine.Reset();
            ForgetEventSubscribers();
            // AudioListener.pause is static, and a pausing test leaves it set to true.
            AudioListener.pause = false;
        }

        // The objects of the last test are gone; so are their subscriptions to the game's events, as in a new launch.
        internal static void ForgetEventSubscribers()
        {
            // Each struct event type in Utils.CustomEvents has a static EventHappened delegate.
            // Setting it to null drops handlers of objects from earlier tests. If the field were
            // renamed, GetField would return null and this would throw.
            foreach (Type e in typeof(GameManager).Assembly.GetTypes())
                if (e.IsValueType && e.Namespace == "Utils.CustomEvents")
                    typeof(GlobalEventSystem.GlobalEventSystem<>).MakeGenericType(e)
                        .GetField("EventHappened", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
