/*
 * Places a prefab in the ObjectRandomView scheme: it spawns one copy of the prefab as a sibling
 * with this transform's local position, rotation and scale, reports the combined renderer bounds
 * of that copy, and reads category and day/night components straight from the prefab asset. When
 * bounds are requested before spawning, a temporary copy is built with the same placement and
 * destroyed immediately after it is measured.
 */
using UnityEngine;

public class ttGizmoRef : ObjectRandomView
{
    public GameObject prefab;

    public override bool GetBounds(out Bounds bounds)
    {
        if (prefab == null)
        {
            bounds = new Bounds();
            return false;
        }

        GameObject go;
        // The spawned copy is measured directly and kept.
        if (m_isSpawned)
        {
            go = m_spawnedObj;
        }
        else
        {
            go = GameObject.Instantiate(prefab);
            go.transform.parent = this.transform.parent;
            go.transform.localPosition = this.transform.localPosition;
            go.transform.localRotation = this.transform.localRotation;
            go.transform.localScale = this.transform.localScale;
        }

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            if (!m_isSpawned)
            {
                // DestroyImmediate removes the temporary copy before the method returns, which
                // also works outside play mode.
                GameObject.DestroyImmediate(go);
            }
            bounds = new Bounds();
            return false;
        }

        // Starts from the first renderer's bounds, since an empty Bounds would wrongly pull the
        // origin into the result.
        bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        if (!m_isSpawned)
        {
            GameObject.DestroyImmediate(go);
        }

        return true;
    }

    override protected void SpawnObject()
    {
        if (m_isSpawned || prefab == null)
        {
            return;
        }
        m_spawnedObj = GameObject.Instantiate(prefab);
        m_spawnedObj.transform.parent = this.transform.parent;
        m_spawnedObj.transform.localPosition = this.transform.localPosition;
        m_spawnedObj.transform.localRotation = this.transform.localRotation;
        m_spawnedObj.transform.localScale = this.transform.localScale;
        m_isSpawned = true;
    }

    override protected LevelObjectCategory GetLevelObjectCategory()
    {
        // Read from the prefab asset, not from a spawned copy, so this works before spawning.
        return prefab != null ? prefab.GetComponent<LevelObjectCategory>() : null;
    }

    override protected DayNightSwitcher GetDayNightSwitcher()
    {
        return prefab != null ? prefab.GetComponent<DayNightSwitcher>() : null;
    }

    public void PreloadObject()
    {
        if (prefab == null)
        {
            return;
        }

        // An active copy is made only so TexturePreloader can process it; Destroy then removes the
        // copy at the end of the frame.
        GameObject obj = Instantiate(prefab);
        obj.SetActive(true);
        TexturePreloader.PreloadObject(obj);
        
        obj.SetActive(false);
        Destroy(obj);
    }
}
