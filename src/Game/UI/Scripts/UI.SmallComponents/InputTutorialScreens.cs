/*
 * Switches between the input tutorial views: two selection tutors, for steering type and for input
 * scheme, and two tip objects, for arrows and for tilt. Init must run first, because it stores the
 * fade context that the Show methods pass on or use to show the tap zone. Each Show hides the
 * selection tutor it replaces.
 */
using DB.Meta;
using DG.Tweening;
using Tutors;
using UI.MenuSurface;
using UI.SmallComponents;
using UnityEngine;

namespace UI.SmallComponents
{
	public class InputTutorialScreens : MonoBehaviour
	{
		public UIInputSchemeTutor steeringTypeTutor;
		public UIInputSchemeTutor inputSchemeTutor;
		public GameObject arrowsInputTutor;
		public GameObject tiltInputTutor;
		private UITutorFadeContext m_tutor;

		public void Init(UITutorFadeContext tutor)
		{
			m_tutor = tutor;
			HideAll();
		}

		public void HideAll()
		{
			arrowsInputTutor.SetActive(false);
			tiltInputTutor.SetActive(false);
			steeringTypeTutor.Hide();
			inputSchemeTutor.Hide();
		}

		public void ShowTiltSteeringTipTutor()
		{
			ShowSteeringTipTutor(tiltInputTutor);
		}

		public void ShowArrowsSteeringTipTutor()
		{
			ShowSteeringTipTutor(arrowsInputTutor);
		}

		/// <summary>
		/// Hides both selection tutors, then activates the given tip and shows the tap zone through
		/// m_tutor.
		/// </summary>
		private void ShowSteeringTipTutor(GameObject tip)
		{
			inputSchemeTutor.Hide();
			steeringTypeTutor.Hide();
			tip.SetActive(true);
			m_tutor.ShowTapZone();
		}

		public void ShowSteeringTypeSelectionTutor()
		{
			inputSchemeTutor.Hide();
			steeringTypeTutor.Show(m_tutor);
		}

		public void ShowInputSchemeSelectionTutor()
		{
			steeringTypeTutor.Hide();
			inputSchemeTutor.Show(m_tutor);
		}
	}
}
