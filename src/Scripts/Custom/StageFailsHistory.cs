using System.Collections.Generic;
using DB.Meta;

public class StageFailsHistory
{
    private readonly Dictionary<int, int> m_fails = new Dictionary<int, int>();

    /// <returns> Сколько раз подряд проигран этот этап </returns>
    public int AddFail(StageMetaMivatro stage)
    {
        if (stage == null)
        {
            return 0;
        }

        int count;
        m_fails.TryGetValue(stage.id, out count);
        m_fails[stage.id] = ++count;
        return count;
    }

    public int GetFails(int stageId)
    {
        int count;
        return m_fails.TryGetValue(stageId, out count) ? count : 0;
    }

    public void Reset()
    {
        m_fails.Clear();
    }
}
