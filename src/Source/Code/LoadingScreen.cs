/*
 * Loading overlay that survives scene loads and is reached through a static instance. Show
 * activates it at once, and Hide only arms a frame countdown that Update runs; -1 means no hide is
 * pending.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    private static LoadingScreen s_instance;

    public int defferedHideSkipFrames = 3;
    private int m_framesToHide = -1;

    private void Start()
    {
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static void Show()
    {
        if (s_instance != null)
        {
            s_instance.m_framesToHide = -1;
            s_instance.gameObject.SetActive(true);
        }
    }

    public static void Hide()
    {
        if (s_instance != null)
        {
            s_instance.m_framesToHide = s_instance.defferedHideSkipFrames;
        }
    }

    void Update()
    {
        if (m_framesToHide == -1)
            return;

        // With the default 3, the count goes 3→2→1→0→-1, so the overlay turns off on the fourth
        // Update after Hide.
        m_framesToHide--;
        if (m_framesToHide == -1)
            gameObject.SetActive(false);
    }
}
