/// <summary>
/// Tutorial identifiers with explicit values, TutorialStage 0 through MeetPolice 6.
/// </summary>
public enum TutorialKeys
{
    TutorialStage = 0,
    FirstStage = 1,
    BuyCar = 2,
    Upgrades = 3,
    Inventory = 4,
    VIP = 5,
    MeetPolice = 6
}
