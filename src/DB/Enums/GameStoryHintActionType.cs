/*
 * Action kinds a story hint can run; GrantSoft is the zero default.
 */
namespace DB.Enums
{
    public enum GameStoryHintActionType
    {
        GrantSoft,
        OpenGarage,
        OpenGarageWithHiddenCar,
        OpenWorldMap,
        EnqueueNextStoryHint
    }
}
