/*
 * Reward cell base with caption and description texts, which subclasses fill through the protected
 * setters.
 */
using TMPro;

public class RewardInfoItem : RewardItem
{
    public TextMeshProUGUI captionText;

    public TextMeshProUGUI descriptionText;

    protected void SetCaption(string text)
    {
        captionText.SetText(text, true);
    }

    protected void SetDescription(string text)
    {
        descriptionText.SetText(text, true);
    }
}
