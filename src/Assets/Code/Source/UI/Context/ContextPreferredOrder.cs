/*
 * Stacking preference of a UI context: default, modal window, or always on top.
 */
namespace UI.Context
{
	public enum ContextPreferredOrder
	{
		Default,
		ModalWindow,
		AlwaysOnTop
	}
}
