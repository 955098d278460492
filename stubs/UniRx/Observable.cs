// Stand-in for UniRx's Observable.Timeout operator: errors with TimeoutException when the source has not finished within dueTime, of both game real time and wall-clock time.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return new TimeoutObservable<T>(source, dueTime);
        }

        private sealed class TimeoutObservable<T> : IObservable<T>
        {
            private readonly IObservable<T> m_source;
            private readonly TimeSpan m_dueTime;

            public TimeoutObservable(IObservable<T> source, TimeSpan dueTime)
            {
                m_source = source;
                m_dueTime = dueTime;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var timeout = new TimeoutObserver(observer);
                timeout.sourceSubscription = m_source.Subscribe(timeout);
                MainThreadDispatcher.StartUpdateMicroCoroutine(timeout.Watch(m_dueTime));
                return timeout;
            }

            private sealed class TimeoutObserver : IObserver<T>, IDisposable
            {
                private readonly IObserver<T> m_observer;
                private bool m_stopped;
                public IDisposable sourceSubscription;

                public TimeoutObserver(IObserver<T> observer)
                {
                    m_observer = observer;
                }

                public IEnumerator Watch(TimeSpan dueTime)
                {
                    float deadline = Time.realtimeSinceStartup + (float)dueTime.TotalSeconds;
                    var started = DateTime.UtcNow;
                    // The deadline is checked once per frame, so the error arrives on the first
                    // frame after both clocks have passed it.
                    while (!m_stopped && (Time.realtimeSinceStartup < deadline || DateTime.UtcNow - started < dueTime))
                    {
                        yield return null;
                    }
                    if (!m_stopped)
                    {
                        OnError(new TimeoutException());
                    }
                }

                /// <summary>
                /// Values pass on without moving the deadline, so the error comes once dueTime has
                /// passed since Subscribe, even while values keep arriving. Rx's Timeout(TimeSpan)
                /// instead restarts its timer after each value.
                /// </summary>
                public void OnNext(T value)
                {
                    if (!m_stopped)
                    {
                        m_observer.OnNext(value);
                    }
                }

                public void OnError(Exception error)
                {
                    if (m_stopped)
                    {
                        return;
                    }
                    Dispose();
                    m_observer.OnError(error);
                }

                public void OnCompleted()
                {
                    if (m_stopped)
                    {
                        return;
                    }
                    m_stopped = true;
                    m_observer.OnCompleted();
                }

                public void Dispose()
                {
                    m_stopped = true;
                    if (sourceSubscription != null)
                    {
                        sourceSubscription.Dispose();
                    }
                }
            }
        }
    }
}
