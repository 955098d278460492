/*
 * Race kinds; Campaign and MainCampaign equal Race, and Ladder equals Tournament.
 */
namespace DB.Meta
{
    public enum RaceType
    {
        None,
        Race,
        FreeRace,
        RandomRace,
        MonoRace,
        XRace,
        Tournament,
        Campaign = Race,
        MainCampaign = Race,
        Ladder = Tournament
    }
}
