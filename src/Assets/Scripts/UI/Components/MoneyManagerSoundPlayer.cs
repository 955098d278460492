/*
 * Plays an increase or decrease clip on one AudioSource whenever the assigned MoneyManager reports
 * a money change, hooking its events only while enabled.
 */
using DB.Globals;
using UnityEngine;

public class MoneyManagerSoundPlayer : MonoBehaviour 
{
    public AudioSource source;

    public MoneyManager moneyManager;

    public AudioClip increaseClip, decreaseClip;

    void OnEnable () 
    {
        moneyManager.MoneyIncreasedEvent += PlayMoneyIncreasedEffect;
        moneyManager.MoneyDecreasedEvent += PlayMoneyDecreasedEffect;
    }

    void OnDisable () 
    {
        moneyManager.MoneyIncreasedEvent -= PlayMoneyIncreasedEffect;
        moneyManager.MoneyDecreasedEvent -= PlayMoneyDecreasedEffect;
    }

    #region [ INTERNAL METHODS ]
    void PlayMoneyIncreasedEffect()
    {
        // Money gains make no sound while the race end or race result state is current.
        if (States.current is RaceEndState || States.current is RaceResultState)
        {
            return;
        }

        // Both effects share one source, so a new change restarts it with the new clip and cuts
        // off one still playing.
        source.clip = increaseClip;
        source.Play();
    }

    void PlayMoneyDecreasedEffect()
    {
        source.clip = decreaseClip;
        source.Play();
    }
    #endregion
}
