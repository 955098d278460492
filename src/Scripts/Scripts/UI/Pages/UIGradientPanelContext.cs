/*
 * A context with no members of its own; all of its behaviour comes from BaseContext.
 */
using UnityEngine;

namespace UI.Context {
    public class UIGradientPanelContext : BaseContext {
    }
}
