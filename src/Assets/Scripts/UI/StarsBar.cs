/*
 * Activates the stars with an index below count and hides the rest, so count 3 shows three.
 */
using UnityEngine;

public class StarsBar : MonoBehaviour
{
    public GameObject[] stars;

    public void Set(int count)
    {
        for (int i = stars.Length, j = 0; j < i; j++)
        {
            UIUtils.SetActive(stars[j], j <= count - 1);
        }
    }
}
