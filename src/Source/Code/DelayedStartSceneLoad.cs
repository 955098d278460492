/*
 * Starts an asynchronous load of the configured scene ("Start" by default) on this object's first
 * active frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DelayedStartSceneLoad : MonoBehaviour
{
    public string sceneName = "Start";

    void Start()
    {
        SceneManager.LoadSceneAsync(sceneName);
    }
}
