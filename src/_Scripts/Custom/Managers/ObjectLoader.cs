using UnityEngine;

/// <summary>
/// Instantiates objects set via serializeField as children of this object
/// </summary>
[AddComponentMenu("Scripts/Custom/ObjectLoader")]
public class ObjectLoader : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_prefabs;
    
    void Awake()
    {       
        foreach(var prefab in m_prefabs)
        {
            if (prefab == null)
                continue;

            // Null entries are skipped. Each prefab is instantiated once in Awake and attached as
            // a child through AddChildResetPRS.
            var obj = Object.Instantiate(prefab);
            if(obj == null)
                continue;
            
            gameObject.AddChildResetPRS(obj);
        }
    }
}
