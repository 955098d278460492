using UnityEngine;

// Точка трека, на которой при генерации появляется объект окружения (если его категория и время суток разрешены)
public abstract class ObjectRandomView : MonoBehaviour
{
    public bool enableDirectionMirroring = true;

    protected bool       m_isSpawned;
    protected GameObject m_spawnedObj;

    private bool m_isVisible = true;

    public abstract bool GetBounds(out Bounds bounds);

    protected abstract void SpawnObject();

    protected abstract LevelObjectCategory GetLevelObjectCategory();

    protected abstract DayNightSwitcher GetDayNightSwitcher();

    public void Show(TrackItem trackItem, bool visible)
    {
        if (CanSpawn(trackItem))
        {
            SpawnObject();
        }

        SetVisible(visible, true);
    }

    public void SetVisible(bool visible, bool force)
    {
        if (visible == m_isVisible && !force)
        {
            return;
        }

        m_isVisible = visible;

        if (m_isSpawned && m_spawnedObj != null)
        {
            m_spawnedObj.SetActive(visible);
        }
    }

    private bool CanSpawn(TrackItem trackItem)
    {
        var dayNightSwitcher = GetDayNightSwitcher();
        if (dayNightSwitcher != null && !dayNightSwitcher.ShouldBeActive())
        {
            return false;
        }

        var category = GetLevelObjectCategory();
        if (category == null)
        {
            return true;
        }

        var ctx = RaceGameCtx.instance;
        var trackBuilder = ctx != null ? ctx.trackBuilder : null;
        if (trackBuilder == null)
        {
            return true;
        }

        return trackBuilder.CanSpawnObject(trackItem, category, transform.position);
    }
}
