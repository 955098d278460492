/*
 * Serializable reply to a saved-state fetch: type tag, user id and state string.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class SaveDataGetResponse
  {
    public string _type;
    public string userId;
    public string hwUserState;
  }
}
