/*
 * Makes the car flash by switching its renderers, projector and pop exhaust off and on every
 * blinkSpeed seconds for about blinkTime seconds. StartBlinking starts the coroutine unless one is
 * already running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerCarBlinker : MonoBehaviour
{
    public float blinkTime = 2;
    public float blinkSpeed = .2f;

    WaitForSeconds m_blinkSpeedWait;
    [SerializeField]
    MeshRenderer[] m_meshRenderers;
    Projector m_projector;
    CarPopExhaust m_popExaust;

    private bool m_isAlreadyBlinking;

    void Awake()
    {
        // Inactive children are included, so renderers whose objects are switched off stay in the
        // list.
        m_meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        m_projector = GetComponentInChildren<Projector>();
        m_popExaust = GetComponentInChildren<CarPopExhaust>();

        // The wait is built once, so later changes to blinkSpeed have no effect.
        m_blinkSpeedWait = new WaitForSeconds(blinkSpeed);
    }

    public void StartBlinking()
    {
        if(!m_isAlreadyBlinking)
            StartCoroutine(BlinkCoroutine ());
    }

    private IEnumerator BlinkCoroutine()
    {
        m_isAlreadyBlinking = true;
        float blinkingTime = 0;
        float lastSpecimenTime = Time.time;
        // Each pass is one off-then-on cycle of about 2 × blinkSpeed seconds, measured with
        // Time.time. With the defaults of 2 and 0.2, the loop ends after about six cycles and
        // leaves everything enabled.
        while (blinkingTime <= blinkTime)
        {
            EnableDisableLogic(false);
            yield return m_blinkSpeedWait;
            EnableDisableLogic(true);
            yield return m_blinkSpeedWait;
            blinkingTime += Time.time - lastSpecimenTime;
            lastSpecimenTime = Time.time;
        }
        m_isAlreadyBlinking = false;
    }

    private void EnableDisableLogic(bool isEnabled)
    {
        for (int i = 0; i < m_meshRenderers.Length; i++)
        {
            var meshRender = m_meshRenderers[i];
            // Child renderers are hidden by deactivating their GameObject. The renderer on this
            // object is only disabled, because deactivating this GameObject would stop the
            // coroutine.
            if (meshRender.gameObject != gameObject)
                meshRender.gameObject.SetActive(isEnabled);
            else
                meshRender.enabled = isEnabled;
        }
        if (m_projector)
            m_projector.enabled = isEnabled;
        if (m_popExaust)
            m_popExaust.enabled = isEnabled;
    }
}
