/*
 * Carries the Game Center signature fields and player name, plus an old login token and a country
 * code, for authentication.
 */
namespace SocialProtocol
{
  public class GameCenterLoginData
  {
    public string publicKeyURLString;
    public string signature;
    public string salt;
    public string timeStamp;
    public string gameCenterPlayerId;
    public string userName;

    public string hwOldLoginToken;
    public string countryCode;
  }
}
