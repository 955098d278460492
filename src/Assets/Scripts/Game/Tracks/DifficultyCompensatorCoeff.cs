/*
 * Tracks one stage type's difficulty value and restart counter. Wins and fails move the value by
 * steps from the meta, and the result is clamped to the meta's constraints. Those constraints are
 * first narrowed to the global min and max at construction. GetState and SetState copy the value
 * and counter out and back in, and SetState clamps the restored value.
 */
using DB.Globals;
using DB.Meta;
using UnityEngine;

public class DifficultyCompensatorCoeff {
    public DifficultyCompensatorCoeff(CompensatorCoeffMetaMivatro meta) {
		m_meta = meta;
		
		value = 0;
		restartCounter = 0;
		
		Validate();
	}

    CompensatorCoeffMetaMivatro m_meta;

    public float value { get; private set; }
    /// <summary>
    /// Example: a value of 2 with modifier 5 gives 10.
    /// </summary>
    public float modifiedValue { get { return modifier * value; } }
    public int restartCounter { get; private set; }

    static int numRestartsEqualsFail {
		get {
			return DifficultyCompensator.settings.numRestartsEqalsFail;
		}
	}

    static float minPossibleValue {
		get {
			return DifficultyCompensator.settings.coeffMinValue;
		}
	}
    
	static float maxPossibleValue {
		get {
			return DifficultyCompensator.settings.coeffMaxValue;
		}
	}
    
	float modifier {
		get {
			return m_meta.modifier;
		}
	}
    
	DB.Meta.SmallSerializables.FloatValueChangeConstraints constraints {
	   get {
	       return m_meta.constraints;
	   }
	}

    void Validate() {
		// Changes the meta's constraint object itself, not a copy. Anything else holding that meta
		// sees the narrowed range too.
		if(constraints.minValue < minPossibleValue) {
			constraints.minValue = minPossibleValue;
		}
		
		if(constraints.maxValue > maxPossibleValue) {
			constraints.maxValue = maxPossibleValue;
		}
	}

	public DifficultyCompensatorCoeffState GetState() {
		return new DifficultyCompensatorCoeffState { 
			value = this.value,
			counter = this.restartCounter
		};
	}
	
	public void SetState(DifficultyCompensatorCoeffState state) {
		this.value = state.value;
		this.restartCounter = state.counter;
		Clamp();
	}

	public void Win() {
		restartCounter = 0;
		
		// A win from a negative value resets it to zero without adding the step. Example: -1.5
		// becomes 0, while 0 with a step of 0.5 becomes 0.5.
		if(value < 0) {
			value = 0;
		} else {
			value += constraints.addValueStep;
		}
		
		Clamp();
	}

	public void Restart() {
		restartCounter += 1;
		// Example: with a threshold of 3, the third restart clears the counter and counts as a
		// fail.
		if(restartCounter == numRestartsEqualsFail) {
			restartCounter = 0;
			Fail();
		}
	}

	public void Fail() {
		// The step is added, so this lowers the value only if the meta's subValueStep is negative.
		value += constraints.subValueStep;
		Clamp();
	}
	
	private void Clamp() {
	    value = Mathf.Clamp(value, constraints.minValue, constraints.maxValue);
	}
}
