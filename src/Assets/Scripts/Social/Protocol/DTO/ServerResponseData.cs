/*
 * Generic serializable holder with one field of the type argument.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class ServerResponseData<T>
  {
    public T d;
  }
}
