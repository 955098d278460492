/*
 * Carries a Google ID token plus an optional old login token and country code.
 */
namespace SocialProtocol
{
  public class GoogleLoginData
  {
    public string googleIdToken;
    public string hwOldLoginToken;
    public string countryCode;
  }
}
