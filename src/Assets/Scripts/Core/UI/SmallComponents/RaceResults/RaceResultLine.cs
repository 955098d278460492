/*
 * Sets the texts of one race result row: a localized label, a main value, an optional second value
 * and an optional bonus.
 */
using TMPro;
using UnityEngine;

namespace UI.SmallComponents.RaceResults
{
    public class RaceResultLine : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public TextMeshProUGUI value;
        public TextMeshProUGUI secondValue;
        public TextMeshProUGUI bonusAddValue;

        /// <summary>
        /// Toggles the parent's GameObject, so the whole container around this line shows or hides.
        /// </summary>
        public void ActivateWithParent(bool flag)
        {
            UIUtils.SetActive(this.transform.parent.gameObject, flag);
        }

        public void SetLabelValue(string locIDwithValue, int labelValue)
        {
            // The localized string is used as a format, with labelValue in place of {0}.
            UIUtils.SetText(label, string.Format(LocDB.Get(locIDwithValue), labelValue), true);
        }

        public void SetValue(int v)
        {
            // Formatted as cash, whereas SetPlusValue writes the same field as "+" followed by the
            // number.
            UIUtils.SetText(value, GeneralExtensions.FormatCash(v), true);
        }

        public void SetPlusValue(int v)
        {
            UIUtils.SetText(value, "+" + v, true);
        }

        public void ShowSecondValue(bool flag)
        {
            UIUtils.SetActive(secondValue, flag);
        }

        public void SetSecondValue(int v)
        {
            UIUtils.SetText(secondValue, v.ToString(), true);
        }

        public void SetBonusAdd(int v)
        {
            // Only a positive bonus is shown, as "+v", while zero or a negative value hides the
            // field.
            if (v > 0)
            {
                UIUtils.SetActive(bonusAddValue, true);
                UIUtils.SetText(bonusAddValue, string.Format("+{0}", v), true);
            }
            else
            {
                UIUtils.SetActive(bonusAddValue, false);
            }
        }
    }
}
