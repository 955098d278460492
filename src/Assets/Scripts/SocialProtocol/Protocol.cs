/*
 * RequestBearing wraps one UniRx WWW GET or POST with a 10 s timeout, delivers the response to
 * onNext, and retries connection-level failures before reporting to onError.
 */
using System;
using System.Collections.Generic;
using System.Net;

using UnityEngine;
using SimpleJSON;
using DG.Tweening;

using UniRx;

namespace SocialProtocol {
	public class RequestBearing {
		public const int ATTEMPTS_BEFORE_TOTAL_FAILURE = 3;
		public const float TIMEOUT = 10f;
		static readonly List<HttpStatusCode> m_connectionFailStatusCodes = new List<HttpStatusCode> {
			HttpStatusCode.GatewayTimeout,
			HttpStatusCode.RequestTimeout,
			HttpStatusCode.ServiceUnavailable,
			HttpStatusCode.BadGateway,
			HttpStatusCode.InternalServerError };

		public Action<WWW> onNext;
		public Action<Exception> onError;
		public string path;
		public WWWForm form;
		public Dictionary<string, string> headers;

		private int m_failedAttempts = 0;
		private bool m_lastCallIsGet = false;

		public RequestBearing(string path, WWWForm form, Dictionary<string, string> headers, Action<WWW> onNext, Action<Exception> onError) {
			this.path = path;
			this.onNext = onNext;
			this.onError = onError;
			this.form = form;
			this.headers = headers;
		}

		public void SendPost() {
			// Records which verb was sent so a retry repeats the same one.
			m_lastCallIsGet = false;
			// A POST without a form reports an error and sends nothing.
			if (this.form == null) {
				if (this.onError != null) {
					onError(new Exception("WWWForm object is null in a POST request"));
				}
				return;
			}
			ObservableWWW.PostWWW(this.path, this.form, this.headers)
			.Timeout(TimeSpan.FromSeconds(TIMEOUT))
			.Subscribe(this.onNext, OnErrorProxy);
		}

		public void SendGet() {
			m_lastCallIsGet = true;
			ObservableWWW.GetWWW(this.path, this.headers)
			.Timeout(TimeSpan.FromSeconds(TIMEOUT))
			.Subscribe(this.onNext, OnErrorProxy);
		}

		/// <summary>
		/// Retries when there was no response or the status is a gateway, timeout, unavailable or
		/// internal server error, up to three times, so at most four sends occur before onError;
		/// any other error, including a non-WWW one such as the timeout's, goes straight to
		/// onError.
		/// </summary>
		private void OnErrorProxy(Exception exception) {
			if (m_failedAttempts >= ATTEMPTS_BEFORE_TOTAL_FAILURE) {
				onError(exception);
				return;
			}

			WWWErrorException wexception = exception as WWWErrorException;
			if (wexception != null) {
				var shouldTryAgain = !wexception.HasResponse || m_connectionFailStatusCodes.Contains(wexception.StatusCode);
				if (shouldTryAgain) {
					m_failedAttempts++;
					if (m_lastCallIsGet) {
						SendGet();
					}
					else {
						SendPost();
					}

					return;
				}
			}

			onError(exception);
		}
	}
}
