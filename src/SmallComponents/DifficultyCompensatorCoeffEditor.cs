/*
 * Edits one difficulty compensation coefficient for the stage type set on the component. Awake
 * injects the compensator and labels the row, OnEnable loads the current value into the input
 * field with two decimals, and ApplyChanges writes the edited value back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DB.Meta;

namespace UI.SmallComponents
{
    public class DifficultyCompensatorCoeffEditor : MonoBehaviour
    {
        public StageType stageType;
        public TextMeshProUGUI stageTypeText;
        public InputField valueEditor;

        [DI.Dependency]
        private DifficultyCompensatorProxy m_compensator;

        private void Awake()
        {
            DI.DependencyInjector.MakeDependenciesInjected(this);
            stageTypeText.text = StageUtils.GetStageCaption(stageType);
        }

        void OnEnable()
        {
            UpdateValue();
        }

        void UpdateValue()
        {
            float value = m_compensator.compensator.GetCoeffValue(stageType);
            valueEditor.text = value.ToString("F2");
        }
        
        /// <summary>
        /// Returns true only when the text parses and differs from the stored value; the
        /// coefficient's state is then replaced with the new value and a counter of 0. With 1.00
        /// stored, the text "1.25" is saved and returns true, and "abc" resets the field to "1.00"
        /// and returns false.
        /// </summary>
        public bool ApplyChanges()
        {
            float value;
            if (float.TryParse(valueEditor.text, out value))
            {
                DifficultyCompensatorCoeff coeff = m_compensator.compensator.coeffs[stageType];
                // The field shows two decimals, so a stored 1.234 reads back as 1.23 and counts as
                // a change.
                if (!Mathf.Approximately(coeff.value, value))
                {
                    coeff.SetState(new DifficultyCompensatorCoeffState() { value = value, counter = 0 });
                    return true;
                }
            }
            else
            {
                UpdateValue();
            }
            return false;
        }
    }
}
