/*
 * Holds serializable per-stage counters of results and attempts, each starting at zero.
 */
namespace DB.Meta.NonStatic
{
    [System.Serializable]
    public class StageStatistics
    {
        public int finishRank = 0;                  
        public int numberOfTries = 0;              
        public int numberOfSuccessfullTries = 0;   
        public int winsNoBoosters = 0;
        public int winsFirstAttempt = 0;
        public int numberOfFailedTries = 0;
        public int numberOfLeftTries = 0;

        public int usedVIPBoosters = 0;

        /// <summary>
        /// Returns true only when all eight fields are zero. Any nonzero value, even a negative
        /// one, makes the record non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return finishRank == 0 &&
                   numberOfTries == 0 &&
                   numberOfSuccessfullTries == 0 &&
                   winsNoBoosters == 0 &&
                   winsFirstAttempt == 0 &&
                   numberOfFailedTries == 0 &&
                   numberOfLeftTries == 0 &&
                   usedVIPBoosters == 0;
        }
    }
}
