using System;
using DB.Meta;

public struct HashedUpgrade : IEquatable<HashedUpgrade>
{
    public int carId;
    public UpgradeName upgradeName;
    public int upgradeLevel;

    public HashedUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        this.carId = carId;
        this.upgradeName = upgradeName;
        this.upgradeLevel = upgradeLevel;
    }

    public int hash
    {
        get { return MakeUpgradeHash(carId, upgradeName, upgradeLevel); }
    }

    public static int MakeUpgradeHash(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        return (carId * 100 + (int)upgradeName) * 10 + upgradeLevel;
    }

    public bool Equals(HashedUpgrade other)
    {
        return carId == other.carId && upgradeName == other.upgradeName && upgradeLevel == other.upgradeLevel;
    }

    public override bool Equals(object obj)
    {
        return obj is HashedUpgrade && Equals((HashedUpgrade)obj);
    }

    public override int GetHashCode()
    {
        return hash;
    }
}
