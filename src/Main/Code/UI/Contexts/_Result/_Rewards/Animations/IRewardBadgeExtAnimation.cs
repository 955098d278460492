/*
 * Extra reward badge animation driven by Prepare, Animate or Skip, then Release.
 */
namespace UI.Context.Rewards.Animations
{
	public interface IRewardBadgeExtAnimation
	{
		void Prepare(object animationParams);

		void Animate(float timeScale, object animationParams);

		void Skip(float timeScale);

		void Release();
	}
}
