/*
 * Plays a UI sound whenever UpgradeService reports an installed upgrade, subscribing only while
 * enabled. Ecu, Exhaust and Dampers each have their own clip. Any other upgrade plays a random
 * clip from pistonCrankDifferClips.
 */
using DB.Meta;
using DI;
using UnityEngine;

public class UpgradeInstalledSoundPlayer : MonoBehaviour
{
	[Header("Sounds")]
	public AudioClip ecuClip;
	public AudioClip exhaustClip;
	public AudioClip[] pistonCrankDifferClips;
	public AudioClip damperClip;

	private void OnEnable()
	{
		UpgradeService upgradeService = DependencyInjector.Resolve<UpgradeService>();
		upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
	}

	private void OnDisable()
	{
		UpgradeService upgradeService = DependencyInjector.Resolve<UpgradeService>();
		// Unsubscribing allows for the service no longer resolving.
		if (upgradeService != null)
		{
			upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
		}
	}

	/// <summary>
	/// The car id and the third argument are not used, so only the upgrade type picks the sound.
	/// </summary>
	private void OnUpgradeInstalled(int carId, UpgradeName upgradeName, int arg3)
	{
		switch (upgradeName)
		{
		case UpgradeName.Ecu:
			SoundFxManager.PlayUI(ecuClip, false, 1f);
			break;
		case UpgradeName.Exhaust:
			SoundFxManager.PlayUI(exhaustClip, false, 1f);
			break;
		case UpgradeName.Dampers:
			SoundFxManager.PlayUI(damperClip, false, 1f);
			break;
		default:
			SoundFxManager.PlayUI(pistonCrankDifferClips.RandomItem(), false, 1f);
			break;
		}
	}
}
