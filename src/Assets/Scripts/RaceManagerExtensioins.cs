/*
 * Ends the current race at once: ForceExit sets a force-exit flag on the shared race scores and
 * then calls EndRace on the context's race manager.
 */
using DynamicModels;

public static class RaceManagerExtensioins
{
    public static void ForceExitAndChangeState<TState>(this RaceManager raceManager) where TState : BaseState
    {
        ForceExit(raceManager);
        // Runs only after the race has ended and been flagged.
        States.Change<TState>();
    }

    /// <summary>
    /// End current race immediately without any delays.
    /// </summary>
    public static void ForceExit(this RaceManager raceManager)
    {
        RaceScores scores = DynamicModelManager.Get<RaceScores>();
        scores.raceSummary.forceExit = true;
        RaceGameCtx.instance.raceManager.EndRace();
    }
}
