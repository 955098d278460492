/*
 * Holds one custom stage setup: the car, chain, stage order and level resource location.
 * SetCustomStageData replaces all of it at once and raises DataInvalidatedEvent.
 */
using System;

namespace SaveData
{
    [System.Serializable]
    public class CustomStageCheatSaveData : ISaveData
    {
        #region Properties
        public event Action<ISaveData> DataInvalidatedEvent;

        public int carId { get; private set; }

        public int chainId { get; private set; }

        public int stageOrder { get; private set; }

        public string folderName { get; private set; }

        public string fileName { get; private set; }

        /// <summary>
        /// Joins the parts as folder/file, so "A" and "B" give "A/B"; the result is empty if either
        /// part is null or empty.
        /// </summary>
        public string levelResourcePath
        {
            get
            {
                if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(fileName))
                    return string.Empty;

                return folderName + "/" + fileName;
            }
        }
        #endregion

        /// <summary>
        /// A carId of 0 or below counts as no custom stage set.
        /// </summary>
        public bool IsEmpty()
        {
            return carId <= 0;
        }

        public void SetCustomStageData(int carId, int chainId, int stageOrder, string folderName, string fileName)
        {
            this.carId = carId;
            this.chainId = chainId;
            this.stageOrder = stageOrder;
            this.folderName = folderName;
            this.fileName = fileName;

            DataInvalidatedEvent?.Invoke(this);
        }
    }
}
