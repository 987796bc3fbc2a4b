// Stand-in for UniRx: the Observable factories, handing on to System.Reactive on the game clock and frames.
using System;
using System.Collections;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<Unit> ReturnUnit() => Rx.Return(Unit.Default, ImmediateScheduler.Instance);

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(ImmediateScheduler.Instance, sources);

        // ---------- game time ----------

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, GameClock.Instance);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, GameClock.Instance);

        // ---------- frames ----------

        /// <summary>Emits the frame count once per frame.</summary>
        public static IObservable<long> EveryUpdate()
            => Rx.Create<long>(observer => Frames.Each(() => observer.OnNext(Time.frameCount)));

        /// <summary>Emits 0 after the given number of frames, then completes.</summary>
        public static IObservable<long> TimerFrame(int frames)
        {
            return Rx.Create<long>(observer =>
            {
                var left = frames;
                IDisposable hook = null;
                hook = Frames.Each(() =>
                {
                    if (--left > 0) return;
                    hook.Dispose();
                    observer.OnNext(0L);
                    observer.OnCompleted();
                });
                return hook;
            });
        }

        // ---------- coroutines and events ----------

        /// <summary>
        /// Runs the routine on the engine; one Unit when it ends, then completion. Disposing stops it.
        /// Only publishEveryYield == false is called.
        /// </summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return Rx.Create<Unit>(observer =>
            {
                var running = Engine.StartCoroutine(Drive(coroutine(), observer));
                return System.Reactive.Disposables.Disposable.Create(() => Engine.StopCoroutine(running));
            });
        }

        // Steps the routine itself, so stopping this wrapper stops the routine too.
        static IEnumerator Drive(IEnumerator routine, IObserver<Unit> observer)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    yield break;
                }
                if (!more) break;
                yield return routine.Current;
            }
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>Adds the handler on subscription and removes it on disposal.</summary>
        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Rx.Create<Unit>(observer =>
            {
                Action handler = () => observer.OnNext(Unit.Default);
                addHandler(handler);
                return System.Reactive.Disposables.Disposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler)
        {
            return Rx.Create<T>(observer =>
            {
                Action<T> handler = observer.OnNext;
                addHandler(handler);
                return System.Reactive.Disposables.Disposable.Create(() => removeHandler(handler));
            });
        }
    }
}
