/*
 * Loads all CompensatorCoeffMetaMivatro rows from the model once, at construction. Lookups by
 * stage type return the first match, or null if none matches.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;

public class DifficultyCoeffsMivatroDataProvider : IDifficultyCoeffsDataProvider {
	private List<CompensatorCoeffMetaMivatro> m_cachedData;
	
	public DifficultyCoeffsMivatroDataProvider(BaseModel model) {
		m_cachedData = model.QueryAll<CompensatorCoeffMetaMivatro>();
	}
	
    public CompensatorCoeffMetaMivatro GetConstraintsFor(StageType stageType) {
        return m_cachedData.Find(data => data.stageType == stageType);
    }
}
