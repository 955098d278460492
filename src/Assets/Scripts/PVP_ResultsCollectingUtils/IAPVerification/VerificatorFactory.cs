/*
 * Always returns a new Google Play verificator, with no platform check.
 */
namespace SocialPlatforms.IapVerification
{
  public static class VerificatorFactory
  {
    public static BaseIAPVerificator GetIAPVerificator()
    {
      return new GooglePlayIAPVerificator();
    }
  }
}
