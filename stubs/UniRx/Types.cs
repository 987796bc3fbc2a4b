// Stand-in for UniRx: its own Unit, Subject, CompositeDisposable and Disposable, handing on to System.Reactive.
using System;

namespace UniRx
{
    /// <summary>The value of a stream that only says "something happened".</summary>
    public struct Unit
    {
        public static readonly Unit Default = default(Unit);
    }

    /// <summary>A stream the owner pushes values into.</summary>
    public sealed class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    /// <summary>Disposes everything added to it (AddTo) together.</summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        internal void Add(IDisposable item) => inner.Add(item);
        public void Dispose() => inner.Dispose();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }
}
