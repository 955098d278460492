using UnityEngine;

namespace Example
{
    // The race screens' prefabs: UI throughout (their radars and markers place themselves in the screen's RectTransform).
    public static class RacePrefabs
    {
        public static void Register()
        {
            // The race window; the police mode's violator bars (the panel leaves itself out of the other modes).
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UIRaceWindowContext), () =>
            {
                var window = new GameObject(nameof(UIRaceWindowContext), typeof(RectTransform), typeof(UIRaceWindowContext));
                Scenes.Add<RivalStateBarsPanel>(window);
                return window;
            });
            // A violator's health bar (PoliceModeSettings.carHealthBar): its marker, with the bar's fill, moves to the UI root.
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + CarUtils.CarHealthBarName, () =>
            {
                var bar = new GameObject(CarUtils.CarHealthBarName).AddComponent<CarHealthBar>();
                bar.fillImage.transform.SetParent(bar.markerParent, false);
                return bar.gameObject;
            });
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
