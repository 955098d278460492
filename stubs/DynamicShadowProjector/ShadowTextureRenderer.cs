// Stand-in for Dynamic Shadow Projector's ShadowTextureRenderer (DynamicShadowProjector.ShadowTextureRenderer): holds the shadow texture size; nothing is rendered.
using UnityEngine;

namespace DynamicShadowProjector
{
	public class ShadowTextureRenderer : MonoBehaviour
	{
		[SerializeField]
		private int m_textureSize = 256;

		public int textureSize
		{
			get { return m_textureSize; }
			set { m_textureSize = Mathf.Max(1, value); }
		}
	}
}
