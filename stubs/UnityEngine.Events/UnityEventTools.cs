// Stand-in for Unity's UnityEditor.Events.UnityEventTools: wires a persistent (scene or prefab) listener, as the inspector does.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentListener((UnityEngine.Object)call.Target, call.Method.Name);
        }
    }
}
