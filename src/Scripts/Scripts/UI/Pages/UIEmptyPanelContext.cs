/*
 * A context with no members of its own; all of its behaviour comes from BaseContext.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UIEmptyPanelContext : BaseContext
{
}
