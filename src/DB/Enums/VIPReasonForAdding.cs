/*
 * Reasons for adding VIP, from purchase kinds to chapter and race wins; Buy is zero.
 */
namespace DB.Enums
{
    public enum VIPReasonForAdding
    {
        Buy,
        BuyForHard,
        BuyForReal,
        BuyForScores,
        ChaptersComplete,
        FirstRealBuy,
        WinsSpecRaces,
        WinsSpecRacesFirstAttempt,
        WinsSpecRacesNoBoosters
    }
}
