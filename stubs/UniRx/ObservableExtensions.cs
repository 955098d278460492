// Stand-in for UniRx's ObservableExtensions.Subscribe overloads taking actions.
using System;

namespace UniRx
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, null, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));
        }

        /// <summary>
        /// This observer keeps no stopped state, so calls after OnError or OnCompleted still reach
        /// the actions, unlike UniRx, whose subscribing observer ignores them.
        /// </summary>
        private sealed class AnonymousObserver<T> : IObserver<T>
        {
            private readonly Action<T> m_onNext;
            private readonly Action<Exception> m_onError;
            private readonly Action m_onCompleted;

            public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                m_onNext = onNext;
                m_onError = onError;
                m_onCompleted = onCompleted;
            }

            public void OnNext(T value)
            {
                if (m_onNext != null)
                {
                    m_onNext(value);
                }
            }

            public void OnError(Exception error)
            {
                if (m_onError == null)
                {
                    throw error;
                }
                m_onError(error);
            }

            public void OnCompleted()
            {
                if (m_onCompleted != null)
                {
                    m_onCompleted();
                }
            }
        }
    }
}
