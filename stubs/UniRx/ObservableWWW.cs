// Stand-in for UniRx's ObservableWWW: each subscription sends its own UnityEngine.WWW request, waited for on the frame loop; an error reply raises WWWErrorException.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        /// <summary>
        /// Unlike UniRx's GetWWW and PostWWW, these take no progress reporter, so download progress
        /// is never reported.
        /// </summary>
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null)
        {
            return new WWWObservable(() => new WWW(url, null, headers ?? new Dictionary<string, string>()));
        }

        public static IObservable<WWW> PostWWW(string url, WWWForm content, Dictionary<string, string> headers = null)
        {
            return new WWWObservable(() => new WWW(url, content.data, MergeHash(content.headers, headers)));
        }

        private static Dictionary<string, string> MergeHash(Dictionary<string, string> wwwFormHeaders, Dictionary<string, string> externalHeaders)
        {
            var result = new Dictionary<string, string>(wwwFormHeaders);
            if (externalHeaders != null)
            {
                foreach (KeyValuePair<string, string> item in externalHeaders)
                {
                    result[item.Key] = item.Value;
                }
            }
            return result;
        }

        private sealed class WWWObservable : IObservable<WWW>
        {
            private readonly Func<WWW> m_create;

            public WWWObservable(Func<WWW> create)
            {
                m_create = create;
            }

            public IDisposable Subscribe(IObserver<WWW> observer)
            {
                var cancel = new BooleanDisposable();
                MainThreadDispatcher.StartUpdateMicroCoroutine(Fetch(m_create(), observer, cancel));
                return cancel;
            }

            private static IEnumerator Fetch(WWW www, IObserver<WWW> observer, BooleanDisposable cancel)
            {
                using (www)
                {
                    while (!www.isDone && !cancel.IsDisposed)
                    {
                        yield return null;
                    }
                    if (cancel.IsDisposed)
                    {
                        yield break;
                    }
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        observer.OnError(new WWWErrorException(www, www.text));
                    }
                    else
                    {
                        observer.OnNext(www);
                        observer.OnCompleted();
                    }
                }
            }
        }
    }
}
