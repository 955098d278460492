using Gameplay.Race;

namespace Races
{
    /// <summary> Результат старта (драг): как игрок стартовал и за какое время </summary>
    public class RaceStartingInfo
    {
        public RaceCountDownResultType type;
        public bool playerCarStarted;
        public float time;
    }
}
