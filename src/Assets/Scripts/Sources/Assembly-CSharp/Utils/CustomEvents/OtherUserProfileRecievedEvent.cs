/*
 * Fieldless event struct; its type marks that another user's profile was received.
 */
namespace Utils.CustomEvents
{
	public struct OtherUserProfileRecievedEvent
	{
	}
}
