using System.Collections.Generic;
using DB;
using DB.Meta;

/// <summary> Отбирает машины соперников, подходящие этапу по рейтингу </summary>
public class RivalCarsSpawnFilter
{
    private readonly BaseModel m_model;
    private readonly StageMetaMivatro m_stageMeta;

    public RivalCarsSpawnFilter(BaseModel model, StageMetaMivatro stageMeta)
    {
        m_model = model;
        m_stageMeta = stageMeta;
    }

    public List<int> GetFilteredIds()
    {
        var result = new List<int>();
        var allCars = m_model.QueryAll<RivalCarMetaMivatro>();
        if (allCars == null)
        {
            return result;
        }

        int rating = RatingUtility.GetStageValidRequiredRating(m_stageMeta, RaceContextData.lastRaceType);
        foreach (var car in allCars)
        {
            if (car != null && rating >= car.minRating && (car.maxRating <= 0 || rating <= car.maxRating))
            {
                result.Add(car.id);
            }
        }

        if (result.Count == 0)
        {
            foreach (var car in allCars)
            {
                if (car != null)
                {
                    result.Add(car.id);
                }
            }
        }
        return result;
    }
}
