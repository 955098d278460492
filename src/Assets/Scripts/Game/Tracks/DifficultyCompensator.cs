/*
 * Keeps one difficulty coefficient per stage type and turns it into AI copy-ratio or race-time
 * adjustments. Construction builds coefficients for six stage types from the data provider. Win,
 * restart and fail results go to the matching coefficient. Lookups index the dictionary directly,
 * so any other stage type throws KeyNotFoundException unless HasCoeffFor is checked first.
 */
using System.Collections.Generic;
using DB;
using DB.Globals;
using DB.Meta;
using UnityEngine;

public class DifficultyCompensator {
    /// <summary>
    /// Used whenever GlobalParams.instance is null.
    /// </summary>
    private static readonly GlobalParams.CompensatorParams DefaultParams = new GlobalParams.CompensatorParams();

    public DifficultyCompensator(IDifficultyCoeffsDataProvider dataProvider) {
        m_coeffDataProvider = dataProvider;
		Init();
	}
	
    public DifficultyCompensator(BaseModel model)
    : this(new DifficultyCoeffsMivatroDataProvider(model)) {
	}
	
	private IDifficultyCoeffsDataProvider m_coeffDataProvider;

	public static GlobalParams.CompensatorParams settings {
		get {
			return GlobalParams.instance == null ? DefaultParams : GlobalParams.instance.compensator;
		}
	} 

	public Dictionary<StageType, DifficultyCompensatorCoeff> coeffs { get; private set; }

	private void Init() {
		// Coefficients exist only for the six stage types listed below.
		coeffs = new Dictionary<StageType, DifficultyCompensatorCoeff>(6);

		InitCoeff(StageType.SoloRace);
		InitCoeff(StageType.Race);
		InitCoeff(StageType.Knockout);
		InitCoeff(StageType.Duel);
		InitCoeff(StageType.CleanRide);
		InitCoeff(StageType.Points);
	}
	
	private void InitCoeff(StageType stageType) {
		coeffs[stageType] = new DifficultyCompensatorCoeff(m_coeffDataProvider.GetConstraintsFor(stageType));
	}

	public float GetCoeffValue(StageType stageType) {
		return coeffs[stageType].value;
	}

	public DifficultyCompensatorCoeffState GetCoeffState(StageType stageType) {
		return coeffs[stageType].GetState();
	}
	
	public int GetCoeffRestartCounter(StageType stageType) {
		return coeffs[stageType].restartCounter;
	}

	public bool HasCoeffFor(StageType stageType) {
	    return coeffs.ContainsKey(stageType);
	}
    
	public void Win(StageType stageType) {
		coeffs[stageType].Win();
	}

	public void Restart(StageType stageType) {
		coeffs[stageType].Restart();
	}

	public void Fail(StageType stageType) {
		coeffs[stageType].Fail();
	}
	
	public float CompensateAICopyRatio(StageType stageType, float basicRatio) {
		switch(stageType) {
            case StageType.Race:
            case StageType.Knockout:
            case StageType.Duel:
				var coeff = coeffs[stageType];
				// Adds a hundredth of the scaled value. Example: value 2 with modifier 5 gives 10,
				// so a ratio of 0.5 becomes 0.6.
				float val = basicRatio + (coeff.modifiedValue / 100);
				LogFormat("AI copy ratio compensation (K={0:F2}): {1:F2} --> {2:F2}", coeff.value, basicRatio, val);
				return val;
			// Other stage types pass the ratio through unchanged.
			default: return basicRatio;
		}
	}
	
	public float CompensateRaceTime(StageType stageType) {
		switch(stageType) {
			case StageType.SoloRace:
			case StageType.CleanRide:
            case StageType.Points:
				var coeff = coeffs[stageType];
				// Floored to whole seconds, so 7.8 gives 7 and -2.5 gives -3. The result is
				// returned as a float.
				int val = Mathf.FloorToInt(coeff.modifiedValue);
				LogFormat("Race time compensation (K={0:F2}): {1} sec.", coeff.value, val);
				return val;
			default: return 0f;
		}
	}
	
	public void LogState(StageType stageType) {
		LogFormat("Coeff. for stage type <i>{0}</i>: {1:F2}", stageType, coeffs[stageType].value);
	}

	private static void LogFormat(string text, params object[] args) {
	}
}
