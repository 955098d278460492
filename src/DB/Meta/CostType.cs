/*
 * Payment kinds; the later names are aliases with the same values, so Coin equals Soft, Hard and
 * Crystals equal Gold, and Real and Card equal RealMoney.
 */
namespace DB.Meta
{
    public enum CostType
    {
        None,
        Free,
        Soft,
        Gold,
        RealMoney,
        Ads,
        VIP,
        Coin = Soft,
        Hard = Gold,
        Crystals = Gold,
        Real = RealMoney,
        Card = RealMoney
    }
}
