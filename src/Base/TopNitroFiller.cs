/*
 * Each frame, maps the player car's nitro ratio onto a fill image and a rotating glow bar.
 */
using UnityEngine;

public class TopNitroFiller : MonoBehaviour
{
	public ImageCustomFill fill;
	
	[Header("Glow bar")]
	public RectTransform   glowBar;

	public float minRotation    = 10.85f;
	public float maxRotation    = -9.88f;

	[Header("Fill ofsset and scaling")]
	public float fillOffset = 0.08f;
	public float fillScale  = 0.86f;

	CarNitro m_playerCarNitro;

	void Start()
	{
		m_playerCarNitro = RaceGameCtx.instance.playerCar.GetComponent<CarNitro>();
	}

	void Update()
	{
		float ratio = m_playerCarNitro.nitroRatio;
		UpdateFill(ratio);
	}

	/// <summary>
	/// A ratio of 0 gives a fill of 0.08 and a rotation of 10.85 degrees. A ratio of 1 gives 0.94
	/// and -9.88 degrees, and values in between are linear; 0.5 gives a fill of 0.51 and about 0.49
	/// degrees.
	/// </summary>
	void UpdateFill(float ratio)
	{
		// update fill
		fill.fillAmount = fillOffset + ratio * fillScale;
		
		// update glow bar
		var rot = Quaternion.Euler(0f, 0f, minRotation + ratio * (maxRotation - minRotation));
		glowBar.localRotation = rot;
	}
}
