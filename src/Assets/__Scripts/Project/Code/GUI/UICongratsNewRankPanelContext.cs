/*
 * Context with no members of its own; everything it does is inherited from BaseContext.
 */
using UI;

public class UICongratsNewRankPanelContext : BaseContext
{
}
