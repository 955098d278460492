/*
 * Base for reward cells; every time the object is enabled, it tints the optional glow image with a
 * random opaque colour.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class RewardItem : MonoBehaviour
{
    public Image glowImage;

	protected virtual void OnEnable()
	{
	    PaintGlow();
	}

    protected virtual void PaintGlow()
    {
        if (glowImage != null)
        {
            glowImage.color = new Color(Random.value, Random.value, Random.value);
        }
    }
}
