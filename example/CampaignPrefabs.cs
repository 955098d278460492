using System.Reflection;
using Assets.Scripts.UI.SmallComponents;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Example
{
    // The campaign screens' prefab content that the code finds by hierarchy rather than through serialized fields.
    public static class CampaignPrefabs
    {
        public static void Register()
        {
            Prefabs.Screen<UICampaignMapContext>(p => CampaignMap(p.gameObject));
            Prefabs.Screen<UIRacePreviewPanelContext>(RacePreview);
        }

        // The chapter pages: a horizontal scroll snap whose content holds the chapter template; the stage point templates.
        static void CampaignMap(GameObject root)
        {
            GameObject content = Child(root, "ScrollSnap/Content");
            ScrollRect scroll = content.transform.parent.gameObject.AddComponent<ScrollRect>();
            scroll.content = (RectTransform)content.transform;
            scroll.gameObject.AddComponent<HorizontalScrollSnap>();
            UIChapter chapter = Child(content, "Chapter").AddComponent<UIChapter>();
            chapter.lineGenerator.line = chapter.mainLine;
            foreach (UIRacePoint point in root.GetComponentsInChildren<UIRacePoint>(true)) RacePoint(point);
        }

        // A stage point: its icon shows the stage type or the boss, its title the stage type's name; boss markers in their row.
        static void RacePoint(UIRacePoint point)
        {
            Child(point.mainIcon.gameObject, "stageType").AddComponent<Image>().gameObject.AddComponent<StageTypeImage>();
            Child(point.mainIcon.gameObject, "boss").AddComponent<Image>().gameObject.AddComponent<BossAvatarImage>();
            point.bossRaceMarker.transform.SetParent(Child(point.gameObject, "bossMarkers").transform, false);
            LocalizedTextMeshPro text = point.titleLabel.gameObject.AddComponent<LocalizedTextMeshPro>();
            StageTypeDetails details = point.titleLabel.gameObject.AddComponent<StageTypeDetails>();
            Object.DestroyImmediate(details.detailsText.gameObject);
            details.detailsText = text;
        }

        // The start button that spends the stage's fuel; the three boosters' choices; the reward's item card, nested deeper than the blank placeholders reach;
        // a free race's checkpoints.
        static void RacePreview(UIRacePreviewPanelContext preview)
        {
            DropRewardPanel reward = preview.rewardPanel;
            foreach (TextBadge badge in new[] { reward.rewardCoinsBadge, reward.rewardGoldBadge, reward.rewardExperienceBadge, reward.rewardVIPScoresBadge })
            {
                Object.DestroyImmediate(badge.container);
                badge.container = badge.gameObject;
                badge.countText = Child(badge.gameObject, "countText").AddComponent<TMPro.TextMeshProUGUI>();
            }
            ItemsViewer items = reward.itemsViewer;
            items.container = Child(items.gameObject, "container").transform;
            items.itemTemplate = Child(items.container.gameObject, "itemTemplate").AddComponent<InventoryItemCard>();
            for (int i = 0; i < 3; i++)
            {
                BoosterChoiceItem booster = Child(preview.boostersFrame.gameObject, "booster" + i).AddComponent<BoosterChoiceItem>();
                preview.boostersFrame.items.Add(booster);
                booster.notInstalledState.AddComponent<CanvasGroup>();
                booster.notInstalledFreeState.AddComponent<CanvasGroup>();
            }
            // a free race's checkpoint floats its reward card in a holder
            UICheckPoint checkPoint = preview.checkPointsPanel.checkPointTemplate;
            checkPoint.itemCard.transform.SetParent(Child(checkPoint.gameObject, "itemCardHolder").transform, false);
            GameObject button = Child(preview.gameObject, "startRaceButton");
            button.AddComponent<Button>();
            button.AddComponent<StageFuelButton>();
        }

        static GameObject Child(GameObject parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(parent.transform, false);
                parent = go;
            }
            return parent;
        }
    }
}
