/*
 * Carries Facebook credentials plus an optional old login token and country code for sign-in.
 */
namespace SocialProtocol
{
  public class FacebookLoginData
  {
    public string facebookAccessToken;
    public string faceBookUserId;

    public string hwOldLoginToken;
    public string countryCode;
  }
}
