/*
 * Serializable sign-in reply carrying the login token, user id, user state and sync period.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class ServerAuthenticationResponse
  {
    public string _type;
    public string hwLoginToken;
    public string hwUserId;
    public string hwUserState;
    public string conflictingUserState;
    public int desiredAutoSynchronizationPeriodInSec;

    /// <summary>
    /// A conflict exists whenever conflictingUserState is non-null and non-empty.
    /// </summary>
    public bool IsConflict()
    {
      return !string.IsNullOrEmpty(conflictingUserState);
    }
  }
}
