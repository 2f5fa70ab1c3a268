// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks.UniTask, UniTask<T>, PlayerLoopTiming): awaitables that finish with the frames, on the main loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update }

    /// <summary>
    /// default(UniTask) is completed. Continuations run inline when the awaited work finishes, which is on
    /// Engine.Ticked (after Update and the coroutines), never on another thread.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly UniTaskPromise m_promise;

        internal UniTask(UniTaskPromise promise) => m_promise = promise;

        /// <summary>Waits the milliseconds in game time (scaled: stops while Time.timeScale is 0) unless ignoreTimeScale.
        /// The frame it is called in does not count. A cancelled token ends it with an OperationCanceledException.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            float remaining = millisecondsDelay / 1000f;
            FrameLoop.Add(() =>
            {
                if (promise.TrySetCanceled(cancellationToken)) return false;
                remaining -= ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (remaining > 0f) return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        /// <summary>Resumes after the given number of frames (1: the next frame), or is cancelled as Delay is.</summary>
        public static UniTask DelayFrame(int delayFrameCount, CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            int remaining = delayFrameCount;
            FrameLoop.Add(() =>
            {
                if (promise.TrySetCanceled(cancellationToken)) return false;
                if (--remaining > 0) return true;
                promise.TrySetResult();
                return false;
            });
            return new UniTask(promise);
        }

        /// <summary>Completes with true where the task was cancelled, instead of throwing.</summary>
        public async UniTask<bool> SuppressCancellationThrow()
        {
            try
            {
                await this;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        public Awaiter GetAwaiter() => new Awaiter(m_promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise m_promise;

            internal Awaiter(UniTaskPromise promise) => m_promise = promise;

            public bool IsCompleted => m_promise == null || m_promise.IsCompleted;

            public void GetResult() => m_promise?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (m_promise == null) continuation();
                else m_promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly UniTaskPromise<T> m_promise;
        private readonly T m_result;

        internal UniTask(UniTaskPromise<T> promise)
        {
            m_promise = promise;
            m_result = default;
        }

        internal UniTask(T result)
        {
            m_promise = null;
            m_result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> m_task;

            internal Awaiter(UniTask<T> task) => m_task = task;

            public bool IsCompleted => m_task.m_promise == null || m_task.m_promise.IsCompleted;

            public T GetResult() => m_task.m_promise != null ? m_task.m_promise.GetResult() : m_task.m_result;

            public void OnCompleted(Action continuation)
            {
                if (m_task.m_promise == null) continuation();
                else m_task.m_promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>The pending work behind a UniTask: completes once, then runs its continuations inline.</summary>
    internal class UniTaskPromise
    {
        private Action m_continuation;
        private ExceptionDispatchInfo m_error;

        public bool IsCompleted { get; private set; }

        public void TrySetResult()
        {
            if (IsCompleted) return;
            IsCompleted = true;
            RunContinuation();
        }

        public void TrySetException(Exception exception)
        {
            if (IsCompleted) return;
            m_error = ExceptionDispatchInfo.Capture(exception);
            IsCompleted = true;
            RunContinuation();
        }

        /// <summary>Ends the work with an OperationCanceledException once the token is cancelled.</summary>
        public bool TrySetCanceled(CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested) return false;
            TrySetException(new OperationCanceledException(cancellationToken));
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else m_continuation += continuation;
        }

        public void GetResult()
        {
            if (!IsCompleted) throw new InvalidOperationException("UniTask has not completed yet.");
            m_error?.Throw();
        }

        private void RunContinuation()
        {
            Action continuation = m_continuation;
            m_continuation = null;
            continuation?.Invoke();
        }
    }

    internal sealed class UniTaskPromise<T> : UniTaskPromise
    {
        private T m_result;

        public void TrySetResult(T result)
        {
            if (IsCompleted) return;
            m_result = result;
            TrySetResult();
        }

        public new T GetResult()
        {
            base.GetResult();
            return m_result;
        }
    }

    /// <summary>
    /// Steps run once a frame on Engine.Ticked (a step returns true to keep running). A step does not run in the frame
    /// it was added in. Everything pending is dropped on Engine.Resetting, so its continuations never run.
    /// </summary>
    internal static class FrameLoop
    {
        private static readonly List<(int frame, Func<bool> step)> s_steps = new List<(int, Func<bool>)>();
        private static int s_generation;

        static FrameLoop()
        {
            Engine.Ticked += Tick;
            Engine.Resetting += () =>
            {
                s_generation++;
                s_steps.Clear();
            };
        }

        internal static void Add(Func<bool> step) => s_steps.Add((Time.frameCount, step));

        private static void Tick()
        {
            if (s_steps.Count == 0) return;
            var steps = s_steps.ToArray();
            s_steps.Clear();
            int generation = s_generation;
            foreach (var entry in steps)
            {
                if (generation != s_generation) return;
                if (entry.frame == Time.frameCount || entry.step()) s_steps.Add(entry);
            }
        }
    }
}
