/*
 * Lets static code run Unity coroutines on a lazily created hidden host object that survives scene
 * loads. RunCoroutine creates the host on first use. EndCoroutine acts only on an existing host
 * and never creates one. OnDestroy clears the static reference, so the next call builds a new
 * host.
 */
using System.Collections;
using UnityEngine;

public class TimeController : MonoBehaviour
{
    private static TimeController s_instance;

    private static TimeController instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("TimeController");
                go.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<TimeController>();
            }
            return s_instance;
        }
    }

    public static Coroutine RunCoroutine(IEnumerator routine)
    {
        if (routine == null)
        {
            return null;
        }
        return instance.StartCoroutine(routine);
    }

    public static void EndCoroutine(Coroutine coroutine)
    {
        if (coroutine != null && s_instance != null)
        {
            s_instance.StopCoroutine(coroutine);
        }
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
