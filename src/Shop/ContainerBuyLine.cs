/*
 * Shows the total price for buying a fixed number of containers.
 */
using UnityEngine;
using UnityEngine.UI;
using DI;
using TMPro;

public class ContainerBuyLine : MonoBehaviour 
{
	public int containersCount;
	public TextMeshProUGUI buyText;
	public TextMeshProUGUI costText;
	public Button button;

    public void Link(int costValue)
    {
        // The total is the unit cost times the configured count, e.g. 50 × 3 shows "150".
        costText.text = (costValue * containersCount).ToString();
    }
}
