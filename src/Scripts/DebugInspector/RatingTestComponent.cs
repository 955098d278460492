/*
 * Debug helper whose context menu entries log the rivals weakness modifier for delta, or for each
 * value from minDelta to maxDelta inclusive. It uses the BaseModel resolved in Awake.
 */
using UnityEngine;
using DB;
using DB.Meta;
using DI;

public class RatingTestComponent : MonoBehaviour
{
    private BaseModel m_baseModel;
    public int delta             = 20;
    public int maxDelta          = 20;
    public int minDelta          = -20;
    /* Unity messages */
    void Awake()
    {
        m_baseModel = DependencyInjector.Resolve<BaseModel>();
    }

    [ContextMenu("Check Rival correction One")]
    public void CheckRiavalOne()
    {
        CheckRivalDelta(delta);
    }

    [ContextMenu("Check Rival correction Range")]
    public void CheckRiavalRange()
    {
        for (int i = minDelta; i <= maxDelta; i++)
        {
            CheckRivalDelta(i);
        }
    }

    private void CheckRivalDelta(int delta)
    {
        var k = RivalsDifficultyMultiplierMetaExt.CalculateRivalsWeaknessModifier(m_baseModel, delta);
        // The modifier is logged as a percentage next to 1 - k. For example, k = 0.25 prints 25%
        // and 0.75.
        Debug.LogFormat("[RATING TEST] Delta:{0} = {1}% (k = {2})", delta, k * 100f, 1f - k);
    }
}
