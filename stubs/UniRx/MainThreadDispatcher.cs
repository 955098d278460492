// Stand-in for UniRx's MainThreadDispatcher: a kept-alive MonoBehaviour that runs the operators' coroutines on the frame loop.
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher s_instance;

        public static MainThreadDispatcher Instance
        {
            get
            {
                if (s_instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    s_instance = go.AddComponent<MainThreadDispatcher>();
                    DontDestroyOnLoad(go);
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Runs the routine as an ordinary Unity coroutine on this object, rather than on UniRx's
        /// own micro-coroutine runner.
        /// </summary>
        public static Coroutine StartUpdateMicroCoroutine(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
