using UnityEngine;

namespace Example
{
    // The race screens' prefabs: UI throughout (their radars and markers place themselves in the screen's RectTransform).
    public static class RacePrefabs
    {
        public static void Register()
        {
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UIRaceWindowContext),
                () => new GameObject(nameof(UIRaceWindowContext), typeof(RectTransform), typeof(UIRaceWindowContext)));
            // The reward screen (level up, chapter, story rewards) animates itself; its cards lay out in a UI container.
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UIRewardContext), () =>
            {
                var reward = new GameObject(nameof(UIRewardContext), typeof(RectTransform), typeof(UI.Context.Finish.Animations.RewardsAnimation), typeof(UIRewardContext));
                ItemsViewer viewer = reward.GetComponent<UIRewardContext>().rewardPanel.itemsViewer;
                viewer.container.gameObject.AddComponent<RectTransform>();
                viewer.container = viewer.container.gameObject.transform;
                return reward;
            });
        }
    }
}
