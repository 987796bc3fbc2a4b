// Stand-in for UniRx: the operators, Subscribe, AddTo and BindToButtonOnClick, handing on to System.Reactive.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---------- subscribing ----------

        public static IDisposable Subscribe<T>(this IObservable<T> source) => System.ObservableExtensions.Subscribe(source);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => System.ObservableExtensions.Subscribe(source, onNext);

        // ---------- plain operators ----------

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
            => Rx.Select(source, selector);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        /// <summary>The first value as a stream (an error if the source completes empty).</summary>
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

        /// <summary>The values gathered between two closings; an empty gathering is not emitted.</summary>
        public static IObservable<IList<T>> Buffer<T, TClosing>(this IObservable<T> source, IObservable<TClosing> closings)
            => Rx.Where(Rx.Buffer(source, closings), list => list.Count > 0);

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
            => Rx.Do(source, _ => { }, onCompleted);

        /// <summary>When the source completes, goes on with selector(its last value); no value: just completion.</summary>
        public static IObservable<TResult> ContinueWith<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
            => Rx.SelectMany(Rx.TakeLast(source, 1, ImmediateScheduler.Instance), selector);

        public static IObservable<T> Merge<T>(this IObservable<T> first, IObservable<T> second)
            => Rx.Merge(ImmediateScheduler.Instance, first, second);

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);

        /// <summary>Ignores the values; one Unit when the source completes, then completion.</summary>
        public static IObservable<Unit> AsSingleUnitObservable<T>(this IObservable<T> source)
        {
            return Rx.Create<Unit>(observer => System.ObservableExtensions.Subscribe(source, _ => { }, observer.OnError, () =>
            {
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            }));
        }

        // ---------- game time ----------

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
            => Rx.Throttle(source, dueTime, GameClock.Instance);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
            => Rx.Delay(source, dueTime, GameClock.Instance);

        // ---------- frames ----------

        /// <summary>Subscribes to the source the given number of frames later.</summary>
        public static IObservable<T> DelayFrameSubscription<T>(this IObservable<T> source, int frames)
        {
            return Rx.Create<T>(observer =>
            {
                var left = frames;
                var current = new System.Reactive.Disposables.SerialDisposable();
                current.Disposable = Frames.Each(() =>
                {
                    if (--left > 0) return;
                    current.Disposable = source.Subscribe(observer);
                });
                return current;
            });
        }

        /// <summary>
        /// The selected value at once, then each frame it differs from the last one; completes when the source is
        /// a destroyed engine object.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source,
            Func<TSource, TProperty> propertySelector) where TSource : class
        {
            return Rx.Create<TProperty>(observer =>
            {
                var comparer = EqualityComparer<TProperty>.Default;
                var last = propertySelector(source);
                observer.OnNext(last);
                IDisposable hook = null;
                hook = Frames.Each(() =>
                {
                    // Only a destroyed engine object ends the stream. UniRx holds a plain object
                    // weakly and completes once it is collected, but here such a source is kept
                    // alive and polled every frame until the subscription is disposed.
                    if (source is UnityEngine.Object obj && obj == null)
                    {
                        hook.Dispose();
                        observer.OnCompleted();
                        return;
                    }
                    var value = propertySelector(source);
                    if (comparer.Equals(value, last)) return;
                    last = value;
                    observer.OnNext(value);
                });
                return hook;
            });
        }

        // ---------- lifetimes ----------

        /// <summary>Disposes it when the GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable =>
            AddTo(disposable, component != null ? component.gameObject : null);

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            // There is no null check here: a null container fails with a NullReferenceException,
            // where UniRx throws an ArgumentNullException.
            container.Add(disposable);
            return disposable;
        }

        // ---------- UI ----------

        /// <summary>The bool stream drives button.interactable (true until it says otherwise); a click runs onClick.</summary>
        public static IDisposable BindToButtonOnClick(this IObservable<bool> canExecuteSource, Button button, Action<Unit> onClick)
        {
            var canExecute = true;
            button.interactable = true;
            var binding = System.ObservableExtensions.Subscribe(canExecuteSource, value =>
            {
                canExecute = value;
                button.interactable = value;
            });
            UnityAction click = () =>
            {
                if (canExecute) onClick(Unit.Default);
            };
            button.onClick.AddListener(click);
            return new System.Reactive.Disposables.CompositeDisposable(binding,
                System.Reactive.Disposables.Disposable.Create(() => button.onClick.RemoveListener(click)));
        }
    }
}
