/*
 * Contract for a social platform that authenticates the local player with the server and reports
 * the server response or a failure string.
 */
using System;

namespace SocialPlatforms
{
	public interface ITokenizedSocialPlatform
	{
		void AuthenticateLocalPlayer(Action<SocialProtocol.DTO.ServerAuthenticationResponse> successCallback, Action<string> failCallback);
		SaveData.SocialNetworkType socialNetworkType { get; }
		void Deinit();
	}
}
