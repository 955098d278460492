/*
 * Per-chapter flag that ChapterCompletionSaveData moves into its collected list.
 */
using System;

namespace SaveData.DataObjects
{
    #region Serialized class
    [Serializable]
    public struct CompletedChapterData
    {
        public bool isRewardCollected { get; set; }
    }
    #endregion
}
