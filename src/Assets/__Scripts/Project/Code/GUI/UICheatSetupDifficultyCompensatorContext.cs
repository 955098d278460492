/*
 * Modal window over the DifficultyCompensatorCoeffEditor children. Reset only rewrites each
 * editor's text to zero with two decimals in the current culture. Apply runs ApplyChanges on all
 * editors, saves the compensator once if any of them reported a change, then goes back.
 */
using UI;
using UI.Context;
using UI.SmallComponents;

public class UICheatSetupDifficultyCompensatorContext : BaseContext
{
	public override ContextPreferredOrder preferredDisplayOrder {get{return ContextPreferredOrder.ModalWindow;}}

	public void OnReset()
	{
		DifficultyCompensatorCoeffEditor[] editors = GetComponentsInChildren<DifficultyCompensatorCoeffEditor>();
		string defaultValue = (0.0f).ToString( "F2" );
		
		foreach ( var editor in editors )
		{
			editor.valueEditor.text = defaultValue;
		}
	}
	
	public void OnApply()
	{
		DifficultyCompensatorCoeffEditor[] editors = GetComponentsInChildren<DifficultyCompensatorCoeffEditor>();
		bool edited = false;
		
		foreach ( var editor in editors )
		{
			// There is no early exit, so every editor gets its ApplyChanges call.
			if ( editor.ApplyChanges() )
				edited = true;
		}

		if ( edited )
		{
			DifficultyCompensatorProxy compensator = DI.DependencyInjector.Resolve<DifficultyCompensatorProxy>();
			compensator.Save();
		}

		Back();
	}
}
