/*
 * Three named conditions for showing an ad, each tied to wins.
 */
namespace Ads
{
    public enum AdShowingCondition
    {
        AthWin,
        BthWin,
        EveryCthWin
    }
}
