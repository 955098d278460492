/*
 * Holds two serialized upgrade descriptors, a minimum and a maximum, each wrapping a
 * BaseCar.BaseDesc, and exposes them read-only to other code.
 */
using System;
using UnityEngine;

/// <summary> Информация об улучшениях машины</summary>
[AddComponentMenu("Scripts/Car/CarUpgradeInfo")]
public class CarUpgradeInfo : MonoBehaviour
{
    [Serializable]
    public class UpgradeDesc
    {
        public BaseCar.BaseDesc baseDesc;

        /// <summary>
        /// Returns a new UpgradeDesc whose baseDesc comes from baseDesc.Clone() rather than sharing
        /// this instance's wrapper.
        /// </summary>
        public UpgradeDesc Clone()
        {
            var desc = new UpgradeDesc
            {
                baseDesc = baseDesc.Clone()
            };

            return desc;
        }
    }

    public UpgradeDesc minUpgrade => m_minUpgrade;
    public UpgradeDesc maxUpgrade => m_maxUpgrade;

    //-----------------------------------------------------------------------------------------
    //内部字段
    [SerializeField]
    private UpgradeDesc m_minUpgrade;
    [SerializeField]
    private UpgradeDesc m_maxUpgrade;
}
