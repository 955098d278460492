/*
 * Empty subclass of UpgradeTypeSpriteArray that adds no members of its own.
 */
namespace UI.SmallComponents
{
	public class ActiveUpgradeTypeSpriteArray : UpgradeTypeSpriteArray
	{
	}
}
