/*
 * Spawns the wheel prefab under this object on Awake. If a CarCameraSwitchHandler exists above, it
 * registers every active child MeshRenderer on layer 9 with it as an outside-view object.
 */
using UnityEngine;

[AddComponentMenu("Car/CarWheelInstantiator")]
public class WheelInstantiator : MonoBehaviour
{
    [SerializeField]
    private GameObject m_wheelPrefab;

    private void Awake()
    {
        GameObject wheelObj = GameObject.Instantiate(m_wheelPrefab);
        // Kept inactive until AddChildResetPRS attaches it, so its own Awake and OnEnable run only
        // once it is already in place.
        wheelObj.SetActive(false);
        transform.AddChildResetPRS(wheelObj.transform);
        wheelObj.SetActive(true);

        var camHandler = GetComponentInParent<CarCameraSwitchHandler>();
        if (camHandler)
        {
            MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
            for (int i = 0, cnt = meshes.Length; i < cnt; ++i)
            {
                MeshRenderer mesh = meshes[i];
                if (mesh.gameObject.layer == 9)
                {
                    camHandler.AddToOutsideViewObjects(mesh.gameObject);
                }
            }
        }
    }
}
