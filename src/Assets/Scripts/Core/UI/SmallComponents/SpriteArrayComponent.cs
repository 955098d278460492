/*
 * Holds a list of sprites and puts one of them on the sibling Image by index. When the index has
 * no sprite, the Image is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
	[RequireComponent(typeof(Image))]
	public class SpriteArrayComponent : MonoBehaviour
	{
		public Sprite[] sprites;
		
		protected Image m_image;

		public Image image => m_image;
		
		private void Awake()
		{
			m_image = GetComponent<Image>();
		}

		// SET IMAGE //
		
		public void UnsafeSetImageByIndex(int index)
		{
			SetImage(GetImageByIndex(index));
		}

		protected virtual void SetImageByIndex(int index)
		{
			SetImage(GetImageByIndex(index));
		}
		
		protected virtual void SetImage(Sprite sprite)
		{
			// The Image is fetched lazily here, so setting a sprite before Awake still works.
			m_image = m_image ?? GetComponent<Image>();
			m_image.enabled = sprite != null;
			m_image.sprite = sprite;
		}

		protected virtual Sprite GetImageByIndex(int index)
		{
			// An index out of range, such as -1 or sprites.Length, gives null. SetImage then
			// disables the Image.
			return index >= 0 && index < sprites.Length ? sprites[index] : null;
		}
		
		// UTILS //

		public void SetAlpha(float a)
		{
			m_image.SetAlpha(a);
		}
	}
}
