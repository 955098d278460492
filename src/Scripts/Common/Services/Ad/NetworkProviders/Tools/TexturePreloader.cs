/*
 * Renders a given object once into a tiny offscreen texture through the camera on this GameObject.
 * Awake registers the static instance, disables the camera and gives it a 4x4 render target.
 * PreloadObject forwards to that instance, so a TexturePreloader must have awoken first. The
 * object is activated for the render and then returned to its previous active state.
 */
using UnityEngine;

public class TexturePreloader : MonoBehaviour
{
    static TexturePreloader m_instance = null;

    Camera m_activeCamera;
    RenderTexture m_rt;

    public static void PreloadObject(GameObject root)
    {
        m_instance.SnapshotObject(root);
    }

    void Awake()
    {
        m_instance = this;

        m_activeCamera = gameObject.GetExistingComponent<Camera>();
        m_activeCamera.enabled = false;
        
        m_rt = new RenderTexture(4, 4, 24);
        m_rt.Create();
        m_activeCamera.targetTexture = m_rt;
    }

    void OnDestroy()
    {
        if (m_activeCamera)
        {
            m_activeCamera.targetTexture = null;
        }

        if (m_rt)
        {
            m_rt.Release();
            m_rt = null;
        }
    }

    void SnapshotObject(GameObject obj)
    {
        if (obj == null)
            return;

        bool wasActiveSelf = obj.activeSelf;
        obj.SetActive(true);

        // RenderTexture.active is restored after the render, so other rendering keeps its previous
        // target.
        RenderTexture prev_rt = RenderTexture.active;
        RenderTexture.active = m_rt;

        Vector3 p = obj.transform.position;
        // The camera sits 0.5 units above the object and looks down at its position.
        p = p + new Vector3(0f, 0.5f, 0f);
        m_activeCamera.transform.position = p;
        m_activeCamera.transform.LookAt(obj.transform.position);

        m_activeCamera.enabled = true;
        m_activeCamera.Render();

        RenderTexture.active = prev_rt;
        m_activeCamera.enabled = false;

        if (!wasActiveSelf)
        {
            obj.SetActive(false);
        }
    }
}
