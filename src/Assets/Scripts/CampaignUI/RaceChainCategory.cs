/// <summary>
/// Exposes the story campaign id as a race chain category constant.
/// </summary>
public static class RaceChainCategory
{
    public const int Story = CampaignsIds.STORY_ID;
}
