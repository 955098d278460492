using System;
using DB.Meta;

namespace Prefs
{
    [Serializable]
    public class PlayerCarPrefs
    {
        public int carId;
        public bool isPurchased;
        public bool isSeen;
        public int customColorId = -1;
        public CarUpgrades upgrades = new CarUpgrades();

        public bool isSeenProcessedUpgrades { get; private set; } = true;

        [NonSerialized]
        public int cachedRating = -1;

        public void Init(int carId)
        {
            this.carId = carId;
            if (upgrades == null)
            {
                upgrades = new CarUpgrades();
            }
            upgrades.Init(carId);
        }

        public void InvalidateCachedRating()
        {
            cachedRating = -1;
        }

        public void SetSeenProcessedUpgrades(bool seen)
        {
            isSeenProcessedUpgrades = seen;
        }

        public void SetCustomColor(CarColorMetaMivatro color)
        {
            customColorId = color != null ? color.id : -1;
        }
    }
}
