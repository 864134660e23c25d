// Stand-in for Unity's Awaitable: an async return type (`async Awaitable M()`)
// whose waits (NextFrameAsync, WaitForSecondsAsync) complete on the frame loop, so continuations run there.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    [AsyncMethodBuilder(typeof(AwaitableAsyncMethodBuilder))]
    public class Awaitable
    {
        private readonly object _lock = new object();
        private bool _done;
        private Exception _error;
        private Action _continuation;
        private bool _observed;
        internal IAsyncStateMachine stateMachine;

        public bool IsCompleted { get { lock (_lock) return _done; } }

        internal void SetResult() { Finish(null); }
        internal void SetException(Exception e) { Finish(e ?? new Exception()); }

        private void Finish(Exception error)
        {
            Action cont;
            lock (_lock)
            {
                if (_done) return;
                _done = true;
                _error = error;
                cont = _continuation;
                _continuation = null;
            }
            if (cont != null) cont();
            else if (error != null && !(error is OperationCanceledException))
            {
                // an Awaitable nobody awaits: its exception is logged at the end of the frame, as Unity does
                Runtime.AddEndOfFrame(() => { if (!_observed) Debug.LogException(error); });
            }
        }

        /// <summary>Ends the wait now with an OperationCanceledException for the awaiter.</summary>
        public void Cancel() { Finish(new OperationCanceledException()); }

        internal void OnCompleted(Action continuation)
        {
            bool runNow;
            lock (_lock)
            {
                _observed = true;
                runNow = _done;
                if (!runNow) _continuation += continuation;
            }
            if (runNow) continuation();
        }

        internal void GetResult()
        {
            lock (_lock) _observed = true;
            if (_error != null) ExceptionDispatchInfo.Capture(_error).Throw();
        }

        public Awaiter GetAwaiter() { return new Awaiter(this); }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Awaitable _a;
            internal Awaiter(Awaitable a) { _a = a; }
            public bool IsCompleted => _a.IsCompleted;
            public void OnCompleted(Action continuation) { _a.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) { _a.OnCompleted(continuation); }
            public void GetResult() { _a.GetResult(); }
        }

        // ---- waits on the frame loop ----
        private static Awaitable Wait(Func<bool> done, CancellationToken token)
        {
            var a = new Awaitable();
            if (token.IsCancellationRequested) { a.Cancel(); return a; }
            if (token.CanBeCanceled)
            {
                // the cancellation is applied on the loop, in the next frame
                token.Register(() => Runtime.context.Post(_ => a.Cancel(), null));
            }
            Runtime.AddWaiter(() =>
            {
                if (a.IsCompleted) return true;
                if (!done()) return false;
                a.SetResult();
                return true;
            });
            return a;
        }

        /// <summary>Resumes in the next frame.</summary>
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return Wait(() => Time.frameCount > frame, cancellationToken);
        }

        /// <summary>Resumes in the first frame at least that many (scaled) seconds later.</summary>
        public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default)
        {
            float until = Time.time + seconds;
            return Wait(() => Time.time >= until, cancellationToken);
        }
    }

    /// <summary>Async method builder of `async Awaitable` methods: runs synchronously to the first await;
    /// continuations run where the awaited thing completes (the frame loop, or its SynchronizationContext).</summary>
    public struct AwaitableAsyncMethodBuilder
    {
        private Awaitable _task;

        public static AwaitableAsyncMethodBuilder Create() { return new AwaitableAsyncMethodBuilder { _task = new Awaitable() }; }
        public Awaitable Task => _task;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { _task.SetResult(); }
        public void SetException(Exception exception) { _task.SetException(exception); }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (_task.stateMachine == null) _task.stateMachine = stateMachine;
            awaiter.OnCompleted(_task.stateMachine.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (_task.stateMachine == null) _task.stateMachine = stateMachine;
            awaiter.UnsafeOnCompleted(_task.stateMachine.MoveNext);
        }
    }
}
