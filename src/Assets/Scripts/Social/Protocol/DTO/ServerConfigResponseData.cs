/*
 * Config reply: the API server base, a CDN root, and three relative file paths that are joined to
 * that root.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class ServerConfigResponseData
  {
    public string server;
    public string cdnRoot;
    public string dictionaryFilePath;
    public string stageFilePath;
    public string commonFilePath;
  }
}
