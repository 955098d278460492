/*
 * Sets a race-chain cup sprite from a finishing rank, and declares a component that holds a race
 * chain id.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    public class RaceChainCupBadgeImage : MonoBehaviour
    {
        public Sprite goldCup;
        public Sprite silverCup;
        public Sprite bronzeCup;

        public Image targetImage;

        /// <summary>
        /// Ranks 1, 2 and 3 pick gold, silver and bronze. Any other rank, such as 0 or 4,
        /// deactivates the image's GameObject, and the first three branches only swap the sprite.
        /// </summary>
        public void SetCupBadgeBasedOnStoredData(int finishRank)
        {
            if (finishRank == 1)
            {
                targetImage.sprite = goldCup;
            }
            else if (finishRank == 2)
            {
                targetImage.sprite = silverCup;
            }
            else if (finishRank == 3)
            {
                targetImage.sprite = bronzeCup;
            }
            else
            {
                targetImage.gameObject.SetActive(false);
            }
        }
    }


    public class RaceChainMapPositionDummy : MonoBehaviour
    {
        public int raceChainId;
    }
}
