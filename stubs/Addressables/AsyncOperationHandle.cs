// Stand-in for Unity Addressables' UnityEngine.ResourceManagement.AsyncOperations (AsyncOperationHandle<T>, AsyncOperationStatus): operations that are complete when returned.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>Already done: Completed handlers run as they are added.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result, Exception exception)
        {
            Result = result;
            OperationException = exception;
            Status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }
        public bool IsDone => true;
        public float PercentComplete => 1f;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }

        /// <summary>
        /// Stays true after Addressables.Release in this stub, unlike Addressables, where releasing
        /// a handle makes it invalid.
        /// </summary>
        public bool IsValid() => Status != AsyncOperationStatus.None;

        public TObject WaitForCompletion() => Result;
    }
}
