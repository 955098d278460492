/*
 * Serializable reply to a saved-state post, holding only its type tag.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class ServerSaveDataPostResponse
  {
    public string _type;
  }
}
