/*
 * Always creates a new Google Play platform, whose constructor activates Play Games again.
 */
using SaveData;
using DB.Globals;
using Facebook.Unity;

namespace SocialPlatforms
{
  public static class SocialPlatformFactory
  {
    public static ITokenizedSocialPlatform GetSocialPlatform()
    {
      return new GooglePlayTokenizedSocialPlatform();
    }
  }
}
