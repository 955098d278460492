/*
 * Debug panel for the player car. It shows upside-down reset progress from
 * PlayerCarUpsideDownEvent, and button handlers flip the car forward or sideways or spin it. Each
 * handler swallows every exception, so when there is no car or race context the button does
 * nothing.
 */
using System;
using Utils.CustomEvents;

using UnityEngine.UI;
using UnityEngine.SceneManagement;

using UnityEngine;
using Object = UnityEngine.Object;

public class DebugUpsideDownPanel : MonoBehaviour
{
    public GameObject progressContainer;
    public Image progressImage;

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription even if enable runs twice without a
        // disable in between.
        GlobalEventSystem.GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened -= OnPlayerCarUpsideDown;
        GlobalEventSystem.GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened += OnPlayerCarUpsideDown;

        SetProgress(0.0f);
    }

    private void OnDisable()
    {
        GlobalEventSystem.GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened -= OnPlayerCarUpsideDown;
    }

    private void OnPlayerCarUpsideDown(PlayerCarUpsideDownEvent e)
    {
        SetProgress(e.resetProgress);
    }

    private void SetProgress(float value)
    {
        // The progress container is hidden when the value is zero or less.
        UIUtils.SetActive(progressContainer, value > 0);
        progressImage.fillAmount = value;
    }

    public void OnUpsideDownCarForward()
    {
        try
        {
            Transform p = RaceGameCtx.instance.playerCar.baseCar.cachedTransform;
            var e = p.rotation.eulerAngles;
            p.localPosition += Vector3.up;
            // Integer Range excludes its maximum, so the pitch change is 80..179 degrees, with a
            // 50/50 chance of either sign.
            int angle = UnityEngine.Random.Range(80, 180);
            e.x += UnityEngine.Random.value < 0.5f ? angle : -angle;
            p.rotation = Quaternion.Euler(e);
        }
        catch
        {
        }
    }

    public void OnUpsideDownCarSide()
    {
        try
        {
            // Same as the forward flip but around z (roll), and it reads transform rather than
            // cachedTransform.
            Transform p = RaceGameCtx.instance.playerCar.baseCar.transform;
            var e = p.rotation.eulerAngles;
            p.localPosition += Vector3.up;
            int angle = UnityEngine.Random.Range(80, 180);
            e.z += UnityEngine.Random.value < 0.5f ? angle : -angle;
            p.rotation = Quaternion.Euler(e);
        }
        catch
        {
        }
    }

    public void OnCarRotateForward()
    {
        try
        {
            Rigidbody p = RaceGameCtx.instance.playerCar.baseCar.GetComponent<Rigidbody>();
            // VelocityChange ignores mass, so 5000 is added straight to the angular velocity
            // around x.
            p.AddTorque(5000, 0, 0, ForceMode.VelocityChange);
        }
        catch
        {
        }
    }
}
