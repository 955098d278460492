/*
 * Supplies the compensator coefficient constraints meta for a given stage type.
 */
using DB.Meta;

public interface IDifficultyCoeffsDataProvider
{
    CompensatorCoeffMetaMivatro GetConstraintsFor(StageType stageType);
}
