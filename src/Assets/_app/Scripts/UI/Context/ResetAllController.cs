/*
 * Wipes local progress by raising a reset event, deleting all PlayerPrefs and writing the emptied
 * prefs to disk, then quits the application.
 */
using GlobalEventSystem;
using UnityEngine;
using Utils.CustomEvents;

public class ResetAllController : MonoBehaviour
{
    public void ResetAll()
    {
        GlobalEventSystem<ResetAllEvent>.Raise(new ResetAllEvent());
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        QuitApplication();
    }

    public static void QuitApplication()
    {
        Application.Quit();
    }
}
