using UnityEngine;

namespace DI
{

    // Компонент объекта KEEP ALIVE на сцене Start: DependencyInjector ищет его, объект живёт между сценами
    public sealed class PlaceholderComponent : MonoBehaviour
    {
        void Awake()
        {
            DontDestroyOnLoad(transform.root.gameObject);
        }
    }

}
