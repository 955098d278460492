/*
 * Keeps a Slider's value at or above minValue, every frame in play mode and in the editor too; for
 * example, a value of 0 is raised to 0.05 by default.
 */
namespace Utils.UI.SmallComponents
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Slider))]
    [ExecuteInEditMode]
    public class SliderValueGuard : MonoBehaviour
    {
        public float minValue = 0.05f;

        private Slider m_linkedSlider;

        private void OnEnable()
        {
            m_linkedSlider = GetComponent<Slider>();
        }

        private void Update()
        {
            m_linkedSlider.value = m_linkedSlider.value < minValue ? minValue : m_linkedSlider.value;
        }
    }
}
