/*
 * Static helpers that carry out story-hint actions from their string parameters: switching to the
 * garage or world map, enqueueing another hint by tag, and adding soft currency. Parameters are
 * parsed as ints where needed. Unparsable values mean no car preference, and unparsable or
 * non-positive amounts grant nothing.
 */
using DB.Meta.SmallSerializables;
using DynamicModels;

public static class GameStoryHintActions
{
    public static bool OpenGarage(GameStoryHintAction action)
    {
        int carId;

        if (!int.TryParse(action.actionParams, out carId))
        {
            carId = -1;
        }

        return OpenGarage(action, carId);
    }


    /// <summary>
    /// The car preference is set before the state changes, so the garage opens with it. The result
    /// is true only when a change was requested; already in the garage, the preference is still
    /// set.
    /// </summary>
    public static bool OpenGarage(GameStoryHintAction action, int carId)
    {
        if (carId >= 0)
        {
            CarSelection.PreferStartWithCar(carId);
        }

        if (!States.IsCurrent<GarageGUIState>())
        {
            States.Change<GarageGUIState>();
            return true;
        }

        return false;
    }


    public static bool OpenWorldMap(GameStoryHintAction action)
    {
        if (!States.IsCurrent<WorldMapState>())
        {
            States.Change<WorldMapState>();
            return true;
        }

        return false;
    }


    public static void EnqueueNextStoryHint(string tag)
    {
        var gameStoryManager = DI.DependencyInjector.Resolve<GameStoryManager>();
        gameStoryManager.AddStoryHintByTag(tag);
    }


    public static void GrantSoftAction(GameStoryHintAction action)
    {
        int amount;
        if (int.TryParse(action.actionParams, out amount) && (amount > 0))
        {
            var moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
            moneyManager.AddMoney(amount);
        }
    }
}
