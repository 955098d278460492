/*
 * Positions a box or circle highlight image over a tutorial target. Highlight picks the image and
 * padding from the shape, then either copies the target's rect (Move) or parents the image under
 * the target as its first child (Parenting), and finally sizes it with the padding; Restore moves
 * both images back under a given parent and forgets the target.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Math;

namespace Tutors
{
	public class TutorialComponentHighlighter
	{
		Image m_box;
		Image m_circle;
		Transform m_target;


		public TutorialComponentHighlighter(Image highlightBox, Image highlightCircle)
		{
			m_box = highlightBox;
			m_circle = highlightCircle;
		}


		public void HideAll()
		{
			m_box.gameObject.SetActive(false);
			m_circle.gameObject.SetActive(false);
		}


		public void Restore(Transform parent)
		{
			m_target = null;

			m_box.transform.SetParent(parent);
			m_circle.transform.SetParent(parent);
		}



		public void Highlight(Transform target, TutorHighlightShape highlightType, TutorHighlightMethod method)
		{
			m_target = target;
			if (m_target != null)
			{
				m_target.gameObject.SetActive(true);
			}

			if (highlightType == TutorHighlightShape.Circle)
			{
				// Padding is x then y: circle 25 and 20, small box 50 and 30, large box 60 and 60.
				// Any other shape shows no highlight, though the target is still activated.
				Highlight(m_circle, target, method, 25, 20);
			}
			else if (highlightType == TutorHighlightShape.SmallBox)
			{
				Highlight(m_box, target, method, 50, 30);
			}
			else if (highlightType == TutorHighlightShape.LargeBox)
			{
				Highlight(m_box, target, method, 60, 60);
			}
		}


		void Highlight(Image highlight, Transform target, TutorHighlightMethod method,
			float offsetX = 0, float offsetY = 0)
		{
			if (method == TutorHighlightMethod.Move)
			{
				highlight.transform.CopyRectTransformFrom(target);
			}
			else if (method == TutorHighlightMethod.Parenting)
			{
				highlight.transform.SetParent(target, false);
				// Index 0 makes the highlight draw before the target's other children, so it sits
				// behind them.
				highlight.transform.SetSiblingIndex(0);
				highlight.transform.ResetRectTransform();
			}

			highlight.transform.ScaleRectBy(target, offsetX, offsetY);
			highlight.gameObject.SetActive(true);
		}
	}
}
