/*
 * Reports instant successful authentication as the Dummy network, returning a response that only
 * sets a 5-second auto-synchronization period and never calling the fail callback.
 */
using System;

namespace SocialPlatforms
{
	public class DummySocialPlatform : ITokenizedSocialPlatform
	{
		public DummySocialPlatform()
		{
		}
	
		public void AuthenticateLocalPlayer(Action<SocialProtocol.DTO.ServerAuthenticationResponse> successCallback, Action<string> failCallback)
		{
			var data = new SocialProtocol.DTO.ServerAuthenticationResponse
			{
				desiredAutoSynchronizationPeriodInSec = 5,
			};

			successCallback.Call(data);
		}

		public SaveData.SocialNetworkType socialNetworkType
		{
			get { return SaveData.SocialNetworkType.Dummy; }
		}

		public void Deinit()
		{
		}
	}
}
