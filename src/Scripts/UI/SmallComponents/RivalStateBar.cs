/*
 * Shows a rival's race position, a health bar and an arrest-progress bar. Link caches the rival's
 * CarHealth and CarResetToTrack and subscribes to the stand event, which drives the arrest fill.
 * UpdateState must be called to refresh health, because it is polled rather than pushed.
 */
using DI;
using DynamicModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RivalStateBar : MonoBehaviour
{
    public TextMeshProUGUI positionText;
    public Image healtBarFillImage;
    public Image arrestFillImage;
    public GameObject arrestedBadge;

    private RacerCarRaceInfo m_racerCarRaceInfo;
    private CarHealth m_racerCarHealth;
    private int m_maxHealth;
    private CarResetToTrack m_carResetToTrack;

    private int m_position;

    /// <summary>
    /// Reads as 0 when the rival has no CarHealth, which the bar then shows as arrested.
    /// </summary>
    public int health { get { return m_racerCarHealth == null ? 0 : m_racerCarHealth.health; } }

    public void Link(RacerCarRaceInfo racerCarRaceInfo, int position)
    {
        m_position = position;
        m_racerCarRaceInfo = racerCarRaceInfo;
        m_racerCarHealth = m_racerCarRaceInfo.racerCar.GetComponent<CarHealth>();
        // Falls back to a maximum of 1 when there is no CarHealth, so the fill division below
        // never divides by zero.
        m_maxHealth = m_racerCarHealth ? m_racerCarHealth.maxHealth: 1;
        m_carResetToTrack = racerCarRaceInfo.baseCar.GetComponent<CarResetToTrack>();
        m_carResetToTrack.StandEvent += OnStandEvent;

        SetStandProgress(0f);
        // The position is fixed at link time and is not updated afterwards.
        positionText.SetText(m_position.IntToStringNonAlloc(), syncTextInputBox:true);
    }

    public void UpdateState()
    {
        SetHealth(health, m_maxHealth);
    }

    public void SetHealth(int health, int maxHealth)
    {
        if (healtBarFillImage != null)
        {
            // Fill and colour share one ratio; for example, 50 out of 100 gives a half fill and an
            // even red-green blend, since Color.Lerp clamps the ratio to the 0–1 range.
            float fillValue = (float)health / (float)maxHealth;
            healtBarFillImage.fillAmount = fillValue;
            healtBarFillImage.color = Color.Lerp(Color.red, Color.green, fillValue);
        }

        // At zero or lower health both fills are emptied and the arrested badge is shown,
        // overriding any stand progress.
        if (health <= 0)
        {
            if (healtBarFillImage != null) healtBarFillImage.fillAmount = 0;
            if (arrestFillImage != null) arrestFillImage.fillAmount = 0;
            arrestedBadge.SetActive(true);
        }
        else
        {
            arrestedBadge.SetActive(false);
        }
    }

    private void OnStandEvent(bool stand, float progress)
    {
        // Only the progress value is used; the stand flag is ignored.
        SetStandProgress(progress);
    }

    private void SetStandProgress(float value)
    {
        if (arrestFillImage != null)
        {
            arrestFillImage.fillAmount = value;
        }
    }
}
