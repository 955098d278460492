/*
 * Interface through which UI code reads one race entry: its stage meta record, counters, limits,
 * stage and race types, car ids and status checks, with Select and Cleanup actions and a
 * parameterless RefreshEvent. Implementers decide how each value is derived.
 */
using System;

namespace UI.Helpers.Wrappers
{
    public interface IRaceMetaWrapper
    {
        int id { get; }

        event Action RefreshEvent;

        DB.Meta.StageMetaMivatro GetMeta();
        DB.Meta.StageMetaMivatro meta { get; }

        int raceChainId { get; }
        int orderInView { get; }
        int attemptsLeft { get; }
        int requiredRating { get; }
        float timeLeft { get; }

        DB.Meta.StageType stageType { get; }
        DB.Meta.RaceType raceType { get; }

        int hardcodedCarId { get; }
        int GetPlayerCarID();

        bool IsNew();
        bool IsLocked();
        bool IsWon();
        bool HasFinishRank();

        void Select();
        void Cleanup();
    }
}
