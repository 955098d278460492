/*
 * Holds the player's money and gold balances, reading and writing both through MoneySaveData from
 * an injected SaveDataProxy. Each balance read and each setter runs Init first, which injects
 * dependencies and sets the ObscuredInt crypto key once, so no separate setup call is needed. The
 * Add and Sub methods check the amount, write the clamped balance and raise the matching changed
 * event. They then raise MoneyIncreasedEvent or MoneyDecreasedEvent for both currencies.
 */
using DB;
using DI;
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[AddComponentMenu("Scripts/Custom/MoneyManager")]
public class MoneyManager : MonoBehaviour
{
    private BaseModel m_model;

    [SerializeField]
    private int m_cryptoKey = 0;

    [DI.Dependency]
    private SaveData.SaveDataProxy m_saveDataProxy;

    public int totalMoney
    {
        get
        {
            Init();
            return m_saveDataProxy.Get<SaveData.MoneySaveData>().money;
        }
    }

    public int totalGold
    {
        get
        {
            Init();
            return m_saveDataProxy.Get<SaveData.MoneySaveData>().gold;
        }
    }

    public event Action<int> OnMoneyChanged;
    public event Action<int> OnGoldChanged;

    public event Action MoneyIncreasedEvent;
    public event Action MoneyDecreasedEvent;

    public bool AddMoney(int money)
    {
        if (money <= 0) return false;
        SetMoney(totalMoney + money);
        MoneyIncreasedEvent.Call();
        return true;
    }

    public bool SubMoney(int money)
    {
        // Zero passes this check, unlike in SubGold: SubMoney(0) rewrites the same balance and
        // still raises MoneyDecreasedEvent.
        if (money < 0 || totalMoney < money)
        {
            return false;
        }
        SetMoney(totalMoney - money);
        MoneyDecreasedEvent.Call();
        return true;
    }

    void SetMoney(int money)
    {
        Init();
        // Clamps at zero; for example, SetMoney(-5) stores 0.
        int newMoney = Mathf.Max(0, money);
        m_saveDataProxy.Get<SaveData.MoneySaveData>().SetMoney(newMoney);
        OnMoneyChanged.Call<int>(newMoney);
    }

    public bool AddGold(int gold)
    {
        if (gold <= 0) return false;
        SetGold(totalGold + gold);
        MoneyIncreasedEvent.Call();
        return true;
    }

    public bool SubGold(int gold)
    {
        if (gold <= 0 || totalGold < gold) return false;
        SetGold(totalGold - gold);
        MoneyDecreasedEvent.Call();
        return true;
    }

    void SetGold(int gold)
    {
        Init();

        int newGold = Mathf.Max(0, gold);
        m_saveDataProxy.Get<SaveData.MoneySaveData>().SetGold(newGold);
        // Reports the balance read back after the write, where SetMoney passes newMoney.
        OnGoldChanged.Call<int>(totalGold);
    }

    public bool Sub(DB.Meta.CostType costType, int value)
    {
        if (costType == DB.Meta.CostType.Soft)
        {
            return SubMoney(value);
        }
        if (costType == DB.Meta.CostType.Gold)
        {
            return SubGold(value);
        }
        // Any other cost type is refused without charging.
        return false;
    }

    void Init()
    {
        if (!m_inited)
        {
            DependencyInjector.MakeDependenciesInjected(this);
            // Uses the inspector-set key, applied once, the first time any balance is touched.
            ObscuredInt.SetNewCryptoKey(m_cryptoKey);
            m_inited = true;
        }
    }

    bool m_inited = false;

    public static MoneyManager instance = null;

    void Awake()
    {
        instance = this.InitInstance<MoneyManager>(instance);
    }

    void OnDestroy()
    {
        instance = this.ReleaseInstance<MoneyManager>(instance);
    }

    public bool IsEnoughMoney(int value)
    {
        // Non-positive amounts count as not enough, so IsEnoughMoney(0) is false whatever the
        // balance.
        return value > 0 && totalMoney >= value;
    }

    public bool IsEnoughGold(int value)
    {
        return value > 0 && totalGold >= value;
    }
}
