/*
 * Compares a car's overall rating with a stage rating and shows both numbers, the localized
 * difficulty name, and the difficulty's star image and color. The difficulty comes from
 * StageDifficultyMetaExt.GetDifficulty applied to the two ratings. The two-argument overload
 * resolves UpgradeService through the dependency injector; the other takes it from the caller.
 */
using DB.Meta;
using DI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    public class CarAndStageRatingComparisionView : MonoBehaviour
    {
        public TextMeshProUGUI ratingValue;
        public UnifiedDifficultyImage ratingStar;
        public TextMeshProUGUI difficultyName;
        public Image difficultyBackround;

        public TextMeshProUGUI stageRatingValue;

        public void Link(int carId, int stageRating)
        {
            var carUpgradeService = DependencyInjector.Resolve<UpgradeService>();
            Link(carId, stageRating, carUpgradeService);
        }
        public void Link(int carId, int stageRating, UpgradeService carUpgradeService)
        {
            var overallCarRaging = carUpgradeService.GetOveralCarRating(carId);
            string overallCarRagingText = overallCarRaging.ToString();

            var profitablettyDifficulty = StageDifficultyMetaExt.GetDifficulty(overallCarRaging, stageRating);

            UIUtils.SetText(ratingValue, overallCarRagingText, true);
            UIUtils.SetText(stageRatingValue, stageRating.ToString());
            UIUtils.SetText(difficultyName, StageDifficultyMetaExt.GetLocDifficulty(profitablettyDifficulty));
            // The star image and the background are optional and are left untouched when not
            // assigned.
            if (ratingStar != null)
                ratingStar.SetImageByDifficulty(profitablettyDifficulty);
            if (difficultyBackround != null)
                difficultyBackround.color = profitablettyDifficulty.color;
        }


    }
}
