/*
 * Information settings sub-screen built on BaseSettingsContext that exposes public click handlers
 * for its about, agreement, privacy, services, support and developer buttons.
 */
using UnityEngine;
using GameServices;
using DI;

public class UISettingsMenuInformationContext : BaseSettingsContext
{
    public void OnAboutClick()
    {
    }

    public void OnAgreementClick()
    {
    }

    public void OnPrivacyPolicyClick()
    {
    }

    public void OnServicesClick()
    {
    }

    public void OnSupportClick()
    {
    }

    public void OnDevelopersClick()
    {
    }
}
