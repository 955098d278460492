/*
 * Base for platforms that log in to a private server with a third-party token, keeping the
 * caller's success and fail callbacks until one fires. Subclasses store both callbacks, send the
 * request with the saved login token and route replies to OnLoggedInToPrivateServer or
 * OnErrorLoggingInToPrivateServer. Success saves the returned token and user id before notifying,
 * and either outcome clears both callbacks so each request is answered once.
 */
using System;
using UnityEngine;

namespace SocialPlatforms
{
	public abstract class BaseTokenizedSocialPlatform : ITokenizedSocialPlatform
	{
		protected Action<SocialProtocol.DTO.ServerAuthenticationResponse> m_successCallback;
		protected Action<string>                                           m_failCallback;

		public  abstract void AuthenticateLocalPlayer(Action<SocialProtocol.DTO.ServerAuthenticationResponse> successCallback, Action<string> failCallback);
		public abstract SaveData.SocialNetworkType socialNetworkType { get; }
		public abstract void Deinit();

		protected void CallSuccessCallback(SocialProtocol.DTO.ServerAuthenticationResponse data)
		{
			m_successCallback.Call(data);
			NullifyCallbacks();
		}

		protected void CallFailCallback(string message)
		{
			m_failCallback.Call(message);
			NullifyCallbacks();
		}

		protected string GetCurrentPrivateServerLoginToken()
		{
			var saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
			var userProfile = saveDataProxy.Get<SaveData.UserProfileSaveData>();

			return userProfile.hwLoginToken;
		}

		protected void OnLoggedInToPrivateServer(WWW www)
		{
			var response = JsonUtility.FromJson<SocialProtocol.DTO.ServerResponseData<SocialProtocol.DTO.ServerAuthenticationResponse>>(www.text);
			// A missing data object counts as failure, and the raw response text is passed to the
			// fail callback.
			if(response.d != null)
			{
				var saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
				var userProfile = saveDataProxy.Get<SaveData.UserProfileSaveData>();
				userProfile.SetUserProfile(response.d.hwLoginToken, response.d.hwUserId);
				
				CallSuccessCallback(response.d);
			}
			else
			{
				CallFailCallback(www.text);
			}
		}

		protected void OnErrorLoggingInToPrivateServer(System.Exception exception)
		{
			CallFailCallback(exception.ToString());
		}

		private void NullifyCallbacks()
		{
			m_failCallback = null;
			m_successCallback = null;
		}
	}
}
