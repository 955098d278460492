// Stand-in for the PelvaLix vehicle physics SDK: the helper components that sit on a car (base script, wheel accessor,
// skidmarks, material data).
using UnityEngine;
using PelvaLix;

public class PELVALIXBaseScript : MonoBehaviour
{
    protected virtual bool OnEnableHandler()
    {
        return true;
    }

    protected virtual void OnDisableHandler()
    {
    }

    protected virtual void UpdateHandler(float dt)
    {
    }

    void OnEnable()
    {
        if (!OnEnableHandler())
        {
            enabled = false;
        }
    }

    void OnDisable()
    {
        OnDisableHandler();
    }

    void Update()
    {
        UpdateHandler(Time.deltaTime);
    }
}

public class PELVALIXWheelAccessor : MonoBehaviour
{
    private Car m_car;
    private WheelIndex m_index;

    public Car car { get { return m_car; } }
    public WheelIndex index { get { return m_index; } }
    public Car.Wheel wheel { get { return m_car != null ? m_car.GetWheel(m_index) : null; } }
    public Transform getTransform
    {
        get
        {
            Transform wheelTransform = m_car != null ? m_car.GetWheelTransform(m_index) : null;
            return wheelTransform != null ? wheelTransform : transform;
        }
    }

    public void Init(Car car, WheelIndex index)
    {
        m_car = car;
        m_index = index;
    }
}

public class PELVALIXWheelSkidmark : MonoBehaviour
{
    public void OnChangeWorldOrigin(Vector3 offset)
    {
    }
}

public class PELVALIXMaterialDataProvider : MonoBehaviour
{
    [System.Serializable]
    public class MaterialData
    {
        public string name;
        public AudioClip tyreRollClip;
        public AudioClip tyreSkidClip;
    }

    [SerializeField]
    private MaterialData[] m_materialData = new MaterialData[0];

    public int totalMaterialDataCount { get { return m_materialData.Length; } }

    public MaterialData GetMaterialDataByIndex(int index)
    {
        return m_materialData[index];
    }

    public static PELVALIXMaterialDataProvider instance { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
