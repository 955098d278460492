/*
 * Draws a gizmo sphere of radius 3 in the color last given to Draw, and clears the flag two
 * seconds after the first gizmo pass that sees it.
 */
using System.Collections;
using UnityEngine;

public class DebugCircleDrawer : MonoBehaviour
{
	public bool isDrawing;

	private bool m_isAleradyCountingDown;

	private Color m_color;

	public void Draw(Color color)
	{
		m_color = color;
		if (!isDrawing)
		{
			isDrawing = true;
		}
	}

	private void OnDrawGizmos()
	{
		if (isDrawing)
		{
			Gizmos.color = m_color;
			Gizmos.DrawSphere(base.transform.position, 3f);
			// The flag stops repeated gizmo passes from starting extra timers, and calling Draw
			// again during the countdown does not extend it; the coroutine starts only on an
			// active object.
			if (!m_isAleradyCountingDown && base.gameObject.activeSelf)
			{
				m_isAleradyCountingDown = true;
				StartCoroutine(ResetCoroutine());
			}
		}
	}

	private IEnumerator ResetCoroutine()
	{
		yield return new WaitForSeconds(2f);
		m_isAleradyCountingDown = false;
		isDrawing = false;
	}
}
