/*
 * Drives a tachometer from a PlayerCar: a gear label and a bar whose width follows engine RPM
 * between 1000 and 10000.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaLix;
using UI;
using UI.SmallComponents;

namespace Utils.UI.SmallComponents
{
	public class Tachometer : MonoBehaviour
	{
		private const float MIN_RPM = 1000f;
		private const float MAX_RPM = 10000f;

		public TextMeshProUGUI gearNumber;
		public RectTransform foregroundMasterTransform;
		public RectTransform sliderTransform;

		[Space(15)]
		public TextMeshProUGUI rpmDebug;

		private float m_maxWidth;
		private float m_prevWidth;

		private Vector3 normalScale = Vector3.one;
		private Vector3 flipScale = new Vector3(-1f, 1f, 1f);

		void Start()
		{
			m_maxWidth = foregroundMasterTransform.rect.width;
			m_prevWidth = m_maxWidth;
		}

		public void UpdateWithCar(PlayerCar car)
		{
			var baseCar = car.baseCar;
			var pelvaLixCar = baseCar.pelvaLix;

			// The index is offset by one, so gear -1 reads R, 0 reads N and 1 reads 1.
			gearNumber.text = s_speedList[pelvaLixCar.gear + 1];

			// Example: 5500 rpm gives t = 0.5, so the bar is half the width measured in Start.
			// Values outside the range clamp to empty or full.
			float t = Mathf.Clamp01((pelvaLixCar.rpm - MIN_RPM) * (1f / (MAX_RPM - MIN_RPM)));
			float width = m_maxWidth * t;
			// The slider is mirrored while the width grows, and shown normally otherwise.
			sliderTransform.localScale = width > m_prevWidth ? flipScale : normalScale;
			foregroundMasterTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			m_prevWidth = width;
		}

		static readonly string[] s_speedList = new string[]
		{
			"R", "N",
			"1", "2", "3", "4", "5", "6", "7", "8", "9", "10",
		};
	}
}
