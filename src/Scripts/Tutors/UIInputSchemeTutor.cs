/*
 * A tutorial panel shown inside a UITutorFadeContext that lets the player pick a steering type or
 * an acceleration and brake scheme. Show remembers the owning context, hides its tap zone and
 * other input tutor screens and activates the panel, and disabling the panel turns the tap zone
 * back on. Each button handler saves the choice, raises InputSchemeChangeEvent, reports it to
 * analytics and closes the owner's fader, so Show must run before any handler.
 */
using PelvaLix.InputControl;

using SaveData;

using UnityEngine;

using Utils.CustomEvents;

using F = PelvaLix.InputControl.Enums;

namespace Tutors
{
	public class UIInputSchemeTutor : MonoBehaviour
	{
		UITutorFadeContext m_tutorRoot;


		public void Show(UITutorFadeContext owner)
		{
			m_tutorRoot = owner;
			m_tutorRoot.tapZone.SetActive(false);

			m_tutorRoot.inputTutorScreens.HideAll();
			gameObject.SetActive(true);
		}


		public void Hide()
		{
			if (gameObject.activeSelf)
				gameObject.SetActive(false);
		}


		void OnDisable()
		{
			if (m_tutorRoot != null)
			{
				m_tutorRoot.tapZone.SetActive(true);
				m_tutorRoot = null;
			}
		}


		static void SetSteeringType(F.SteeringType steering)
		{
			var saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
			var saveData = saveDataProxy.Get<InputControlSaveData>();
			// Choosing steering first resets the saved input data to defaults, then reloads the
			// on-screen controls from the selected profile; choosing a scheme only changes
			// acceleration and brake.
			saveData.ResetToDefaults(invalidate: false);
			saveData.SelectControlProfile(steering);

			UIInputControl.instance.LoadFromProfile(saveData.GetSelectedProfile());
			GlobalEventSystem.GlobalEventSystem<InputSchemeChangeEvent>.Raise(new InputSchemeChangeEvent());

			DI.DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>().OnSteeringTypeSelected(steering);
		}


		static void SetInputScheme(F.AccelerationType accelerationType, F.BrakeType brakeType)
		{
			var saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
			var saveData = saveDataProxy.Get<InputControlSaveData>();
			saveData.SetControlScheme(accelerationType, brakeType);

			GlobalEventSystem.GlobalEventSystem<InputSchemeChangeEvent>.Raise(new InputSchemeChangeEvent());

			DI.DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>().OnInputSchemeSelected(accelerationType);
		}


		public void OnTiltSteering()
		{
			SetSteeringType(F.SteeringType.DeviceTilt);

			m_tutorRoot.OnCloseFader();
		}


		public void OnArrowsSteering()
		{
			SetSteeringType(F.SteeringType.Buttons);

			m_tutorRoot.OnCloseFader();
		}


		public void OnPedalsInputScheme()
		{
			SetInputScheme(F.AccelerationType.Pedal, F.BrakeType.Pedal);

			m_tutorRoot.OnCloseFader();
		}


		public void OnAutoInputScheme()
		{
			// Auto acceleration is paired with an on-screen brake.
			SetInputScheme(F.AccelerationType.Auto, F.BrakeType.OnScreen);

			m_tutorRoot.OnCloseFader();
		}
	}
}
