// Stand-in for UniRx: the game clock and frame hooks that the System.Reactive operators it hands on to run on.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// System.Reactive scheduler on scaled game time (Time.time): scheduled work runs at Engine.Tick once due.
    /// Single-threaded, like everything on the engine loop.
    /// </summary>
    internal sealed class GameClock : IScheduler, ISchedulerPeriodic, IServiceProvider
    {
        public static readonly GameClock Instance = new GameClock();

        static readonly DateTimeOffset Origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        // Time.time is a float sum of frame steps, so a due time this close to the clock counts as reached.
        static readonly TimeSpan Slack = TimeSpan.FromMilliseconds(0.1);

        sealed class Work : IDisposable
        {
            public DateTimeOffset due;
            public long order;
            public TimeSpan period;
            public Action body;
            public bool disposed;
            public IDisposable result;

            public void Dispose()
            {
                disposed = true;
                result?.Dispose();
            }
        }

        readonly List<Work> queue = new List<Work>();
        long counter;

        GameClock()
        {
            Engine.Tick += RunDue;
        }

        public DateTimeOffset Now => Origin + TimeSpan.FromSeconds(Time.time);

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            => Schedule(state, Now + dueTime, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new Work { due = dueTime };
            work.body = () => work.result = action(this, state);
            return Enqueue(work);
        }

        // Interval: due times advance by whole periods, so frame rounding does not drift.
        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            var work = new Work { due = Now + period, period = period };
            work.body = () => state = action(state);
            return Enqueue(work);
        }

        // System.Reactive asks for optional scheduler features this way; only periodic scheduling is offered.
        public object GetService(Type serviceType) => serviceType == typeof(ISchedulerPeriodic) ? this : null;

        Work Enqueue(Work work)
        {
            work.order = counter++;
            queue.Add(work);
            return work;
        }

        void RunDue()
        {
            queue.RemoveAll(w => w.disposed);
            var now = Now + Slack;
            while (true)
            {
                Work next = null;
                foreach (var w in queue)
                    if (w.due <= now && (next == null || w.due < next.due || (w.due == next.due && w.order < next.order)))
                        next = w;
                if (next == null) return;
                queue.Remove(next);
                if (next.disposed) continue;
                try
                {
                    next.body();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (next.period > TimeSpan.Zero && !next.disposed)
                {
                    next.due += next.period;
                    Enqueue(next);
                }
            }
        }
    }

    internal static class Frames
    {
        /// <summary>Calls onFrame at every Engine.Tick until the result is disposed.</summary>
        public static IDisposable Each(Action onFrame)
        {
            var live = true;
            Action handler = () =>
            {
                if (!live) return;
                try
                {
                    onFrame();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            Engine.Tick += handler;
            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                live = false;
                Engine.Tick -= handler;
            });
        }
    }
}
