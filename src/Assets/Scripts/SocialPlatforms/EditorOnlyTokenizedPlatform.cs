using System;
using UnityEngine;

namespace SocialPlatforms
{
	public class EditorOnlyTokenizedPlatform : BaseTokenizedSocialPlatform
	{
		public override SaveData.SocialNetworkType socialNetworkType
		{
			get { return SaveData.SocialNetworkType.GooglePlayServices; }
		}

		public override void Deinit()
		{
		}

		public override void AuthenticateLocalPlayer(Action<SocialProtocol.DTO.ServerAuthenticationResponse> successCallback, Action<string> failCallback)
		{
			// Stored before sending so the base class handlers can answer this request.
			m_successCallback = successCallback;
			m_failCallback = failCallback;

			var thirdPartyToken = "dummy token";

			var googleLoginData = new SocialProtocol.GoogleLoginData
			{
				googleIdToken	= thirdPartyToken,
				hwOldLoginToken = GetCurrentPrivateServerLoginToken()
			};

			SocialProtocol.Protocol.GetProtocol().AuthenticateWithGoogleToken(googleLoginData, OnLoggedInToPrivateServer, OnErrorLoggingInToPrivateServer);
		}
	}
}
