/*
 * Serializable extra spawn options for the player car: its total upgrade level.
 */
using System;
using DB.Meta;

[Serializable]
public class PlayerCarAdvancedSpawnParams
{
    public TotalUpgradeLevel upgradesLevel;
}
