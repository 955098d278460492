/*
 * Swaps an image's sprite to match the player's VIP level, for levels 0 to 3. After injection in
 * Awake, OnEnable subscribes to level changes and applies the current level at once, and OnDisable
 * unsubscribes.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;

public class VIPStatusIcon : MonoBehaviour
{
    public Image targetImage;

    public Sprite vip0Sprite;
    public Sprite vip1Sprite;
    public Sprite vip2Sprite;
    public Sprite vip3Sprite;

    [DI.Dependency]
    protected VIPService m_vipService;

    void Awake()
    {
        DI.DependencyInjector.MakeDependenciesInjected(this);
    }

    void OnEnable()
    {
        m_vipService.VIPLevelChangedEvent += OnUpdateVIPLevel;

        UpdateImage(m_vipService.currentVIPLevel);
    }

    void OnDisable()
    {
        m_vipService.VIPLevelChangedEvent -= OnUpdateVIPLevel;
    }

    private void OnUpdateVIPLevel(VIPLevelsMetaMivatro newVip, VIPLevelsMetaMivatro oldVip)
    {
        // A null new level is treated as level 0.
        UpdateImage(newVip != null ? newVip.id : 0);
    }

    void UpdateImage(int vipLevel)
    {
        // Levels outside 0 to 3 leave the current sprite unchanged.
        switch (vipLevel)
        {
            case 0:
                targetImage.sprite = vip0Sprite;
                break;
            case 1:
                targetImage.sprite = vip1Sprite;
                break;
            case 2:
                targetImage.sprite = vip2Sprite;
                break;
            case 3:
                targetImage.sprite = vip3Sprite;
                break;
        }
    }
}
