/*
 * Passes each origin shift on to every skidmark component found under this object in Awake, and
 * moves those skidmark objects onto layer 12 at the same time.
 */
using UnityEngine;

[AddComponentMenu("")]
public sealed class SkidmarksFloating : FloatingObject {

	PELVALIXWheelSkidmark[] m_skidmarks;

	void Awake() {
		m_skidmarks = GetComponentsInChildren<PELVALIXWheelSkidmark>();

		// 12 - layerWheelCollider
		for (int i = 0; i < m_skidmarks.Length; i++)
			m_skidmarks[i].gameObject.layer = 12;

	}

	#region Public methods  

	/// <summary>
	/// Функция вызывается при перемещении начала координат
	/// </summary>
	/// <param name="originOffset">Смещение мира</param>
	public override void OnChangeWorldOrigin(Vector3 originOffset) {
		for (int i = 0, count = m_skidmarks.Length; i < count; i++) {
			m_skidmarks[i].OnChangeWorldOrigin(originOffset);
		}
	}

	#endregion
}
