/*
 * Data holder for an upgrade being installed: its name and level stored as integers, plus a setup
 * time.
 */
using UnityEngine;
using FTRuntime;

public class NowInstallingUpgrade
{
	public int UpgradeName;
	public int UpgradeLevel;
	public float SetupTime;

	public NowInstallingUpgrade(){}
	public NowInstallingUpgrade(int uname, int ulevel, float setupTime)
	{
		UpgradeName = uname;
		UpgradeLevel = ulevel;
		SetupTime = setupTime;
	}
}
