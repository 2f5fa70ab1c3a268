// Stand-in for UniTask's EnumeratorAsyncExtensions (Cysharp.Threading.Tasks): `await` on an IEnumerator runs it as a coroutine over the frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        /// <summary>
        /// Runs the routine to its first yield at once, then one step a frame: a yielded IEnumerator (also a
        /// CustomYieldInstruction) runs nested, anything else waits one frame. Resumes the awaiter when it ends;
        /// an exception from the routine is thrown at the await.
        /// </summary>
        public static UniTask.Awaiter GetAwaiter<T>(this T enumerator) where T : IEnumerator
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(enumerator);
            var promise = new UniTaskPromise();
            if (Step(stack, promise)) FrameLoop.Add(() => Step(stack, promise));
            return new UniTask(promise).GetAwaiter();
        }

        /// <summary>Advances to the next frame's wait; false once finished (the promise is then completed).</summary>
        private static bool Step(Stack<IEnumerator> stack, UniTaskPromise promise)
        {
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested) stack.Push(nested);
                    else return true;
                }
            }
            catch (Exception e)
            {
                promise.TrySetException(e);
                return false;
            }
            promise.TrySetResult();
            return false;
        }
    }
}
