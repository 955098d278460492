using UnityEngine;
using DB.Meta;
using DI;
using SaveData;

namespace DB
{
    /// <summary> Рейтинг машин и этапов: разница рейтинга машины и требуемого, подстройка соперников по ней </summary>
    public static class RatingUtility
    {
        // на сколько метров смещается целевая дистанция соперника за единицу разницы рейтинга
        const float RubberTargetMetersPerRating = 0.1f;
        const int MaxRubberRatingDelta = 200;

        public static bool IsRatingIgnoredForRaceType(RaceType raceType)
        {
            return raceType == RaceType.FreeRace || raceType == RaceType.None;
        }

        public static int GetStageValidRequiredRating(StageMetaMivatro stage, RaceType raceType)
        {
            if (stage == null || IsRatingIgnoredForRaceType(raceType))
            {
                return 0;
            }
            return stage.requiredRating;
        }

        public static int GetCarRating(int carId)
        {
            var upgradeService = DependencyInjector.Resolve<UpgradeService>();
            return upgradeService != null ? upgradeService.GetOveralCarRating(carId) : 0;
        }

        /// <summary> Рейтинг машины минус требуемый рейтинг этапа (плюс - машина сильнее) </summary>
        public static int CalcRatingDelta(StageMetaMivatro stage, int carId, RaceType raceType)
        {
            if (stage == null || carId < 0 || IsRatingIgnoredForRaceType(raceType))
            {
                return 0;
            }
            return GetCarRating(carId) - GetStageValidRequiredRating(stage, raceType);
        }

        /// <summary> Лучший рейтинг среди купленных машин, -1 если машин нет </summary>
        public static int GetBestCarRating()
        {
            var saveData = DependencyInjector.Resolve<SaveDataProxy>();
            if (saveData == null)
            {
                return -1;
            }
            int best = -1;
            var cars = saveData.Get<PlayerCarsSaveData>();
            foreach (var kv in cars.GetCarsData())
            {
                if (kv.Value != null && kv.Value.isPurchased)
                {
                    best = Mathf.Max(best, GetCarRating(kv.Key));
                }
            }
            return best;
        }

        /// <summary> Кривая целевой дистанции соперника, сдвинутая по разнице рейтинга: чем сильнее машина игрока, тем дальше впереди держится соперник </summary>
        public static AnimationCurve GetTunedRubberTargetCurve(RivalsBehaviourModelMeta behaviourModel, int ratingDelta, RaceType raceType)
        {
            if (behaviourModel == null || behaviourModel.targetCurve == null)
            {
                return null;
            }
            var source = behaviourModel.targetCurve.keys;
            if (IsRatingIgnoredForRaceType(raceType))
            {
                ratingDelta = 0;
            }
            float shift = Mathf.Clamp(ratingDelta, -MaxRubberRatingDelta, MaxRubberRatingDelta) * RubberTargetMetersPerRating;
            var keys = new Keyframe[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                var key = source[i];
                key.value += shift;
                keys[i] = key;
            }
            return new AnimationCurve(keys);
        }
    }
}
