/*
 * Shop icon that chooses its sprite from an id and can resize itself to the sprite's native size.
 */
namespace UI.SmallComponents
{
	using UnityEngine;
	using UnityEngine.UI;


    public class ShopItemSpriteArray : SpriteArrayComponent
    {
		public bool needNativeSize = true;	

        public void SetIcon(int id)
        {
			// For example, id 203 gives index 2, and an id ending in 00 gives -1.
			int idx = (id % 100 - 1);
            SetImageByIndex(idx);
        }

		protected override void SetImage(Sprite sprite)
		{
			base.SetImage(sprite);

			if(needNativeSize)
			{
				m_image.SetNativeSize();
			}
		}
    }
}
