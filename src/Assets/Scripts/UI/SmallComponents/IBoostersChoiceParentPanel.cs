/*
 * Contract a booster choice panel uses to reach its parent: the context owner, the free VIP
 * booster count, trying and removing used VIP boosters, and marking boosters selected.
 */
using DB.Meta;

namespace UI.SmallComponents
{
    public interface IBoostersChoiceParentPanel
    {
        ContextOwner GetContextOwner();

        int GetFreeVIPBoosters();

        bool TryUseVIPBooster(BoosterMetaMivatro booster);

        void RemoveUsedVIPBooster(BoosterMetaMivatro booster);

        void SetBoosterSelected(BoosterMetaMivatro booster, bool value);
    }
}
