/*
 * Base card view that acts as both the viewable item and its own card: GetCard returns itself, Set
 * shows the object and Release hides it. The remaining hooks are no-ops or defaults for subclasses
 * to override.
 */
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

public class BasicItemView : MonoBehaviour, IViewableItemBase, IViewableItemCard
{
	public Image image;
	public Image background;
	
	protected void InitLayout()
	{
		// Pins the LayoutElement's minimum size to the current rect size so a layout cannot shrink
		// the card; the cast requires a RectTransform.
		RectTransform rectTransform = (RectTransform) transform;
		var layout = gameObject.GetOrAddComponent<LayoutElement>();
		layout.minWidth = rectTransform.GetWidth();
		layout.minHeight = rectTransform.GetHeight();		
	}
	
	public virtual Transform GetTransform()
	{
		return transform;
	}
	
	public virtual void Release()
	{
		gameObject.SetActive(false);
	}
	
	public virtual void Set(IViewableItemBase item, ContextOwner owner)
	{
		gameObject.SetActive(true);
	}

	public virtual bool IsFiltered(InventoryFilterType filterType)
	{
		return true;
	}
	
	public virtual void SetCount(int value) {}

	public virtual void SetDropChance(int percent) {}
	
	public virtual void SetCountActive(bool value) {}

	public virtual Sprite GetIcon()
	{
		return image.sprite;
	}

	public virtual Sprite GetBackground()
	{
		return background.sprite;
	}

	public virtual IViewableItemCard GetCard()
	{
		return this;
	}

	public virtual Transform GetMainView()
	{
		return image != null ? image.transform : null;
	}

	public virtual Transform GetCaption()
	{
		return null;
	}

	public virtual string GetStringId()
	{
		return null;
	}
}
