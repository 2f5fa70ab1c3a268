// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices): lets `async UniTask` and `async UniTask<T>` methods compile and run.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>
    /// The state machine runs synchronously until its first pending await; there it is moved into a runner object once,
    /// whose MoveNext is the continuation of every await that follows.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise m_promise;
        private Action m_moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => m_promise != null ? new UniTask(m_promise) : default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => m_promise?.TrySetResult();

        public void SetException(Exception exception)
        {
            m_promise ??= new UniTaskPromise();
            m_promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_moveNext == null)
            {
                m_promise ??= new UniTaskPromise();
                // A new runner is allocated for each call that first awaits pending work, unlike
                // UniTask, whose builder takes its runner from a pool and returns it there once
                // the result is read.
                var runner = new StateMachineRunner<TStateMachine>();
                m_moveNext = runner.Run;
                runner.Take(ref stateMachine);
            }
            awaiter.OnCompleted(m_moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private UniTaskPromise<T> m_promise;
        private Action m_moveNext;
        private T m_result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => m_promise != null ? new UniTask<T>(m_promise) : new UniTask<T>(m_result);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            if (m_promise != null) m_promise.TrySetResult(result);
            else m_result = result;
        }

        public void SetException(Exception exception)
        {
            m_promise ??= new UniTaskPromise<T>();
            m_promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_moveNext == null)
            {
                m_promise ??= new UniTaskPromise<T>();
                // As in the non-generic builder, the runner here is new for each call, unlike
                // UniTask, which pools its runners.
                var runner = new StateMachineRunner<TStateMachine>();
                m_moveNext = runner.Run;
                runner.Take(ref stateMachine);
            }
            awaiter.OnCompleted(m_moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        private TStateMachine m_stateMachine;

        internal void Run() => m_stateMachine.MoveNext();

        /// <summary>Copies the state machine in; the builder sets its promise and continuation first, so the copy carries them.</summary>
        internal void Take(ref TStateMachine stateMachine) => m_stateMachine = stateMachine;
    }
}
