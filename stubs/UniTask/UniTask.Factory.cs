// Replacement for UniTask (Cysharp.Threading.Tasks): frame-based waits polled on Engine.Updated, thread-pool runs, cancellation helpers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // ignoreTimeScale and delayTiming are ignored: the wait is measured on Time.time and
            // checked once per Engine.Updated, whereas UniTask can count unscaled time.
            float end = Time.time + millisecondsDelay / 1000f - 0.0001f;
            return UniTaskLoop.Wait(() => Time.time >= end, cancellationToken);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return UniTaskLoop.Wait(() => Time.frameCount > frame, cancellationToken);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);
        /// <summary>
        /// The timing is ignored and the continuation waits for the next Engine.Updated poll, not
        /// for the next player-loop stage as in UniTask.
        /// </summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => UniTaskLoop.Wait(() => true, cancellationToken);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => UniTaskLoop.Wait(() => !predicate(), cancellationToken);
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => UniTaskLoop.Wait(predicate, cancellationToken);

        public static async UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var task = Task.Run(action, cancellationToken);
            if (configureAwait)
            {
                // Finish blocks the update poll for up to ten seconds while the task runs; UniTask
                // instead switches back to the main thread without blocking it.
                await UniTaskLoop.Wait(() => UniTaskLoop.Finish(task), CancellationToken.None);
            }
            await task.ConfigureAwait(configureAwait);
            cancellationToken.ThrowIfCancellationRequested();
        }

        public static async UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var task = Task.Run(func, cancellationToken);
            if (configureAwait)
            {
                await UniTaskLoop.Wait(() => UniTaskLoop.Finish(task), CancellationToken.None);
            }
            T result = await task.ConfigureAwait(configureAwait);
            cancellationToken.ThrowIfCancellationRequested();
            return result;
        }
    }

    internal static class UniTaskLoop
    {
        private sealed class Pending
        {
            public Func<bool> Done;
            public CancellationToken Token;
            public Action OnCancel;
            public readonly TaskCompletionSource<bool> Source = new TaskCompletionSource<bool>();
        }

        private static readonly List<Pending> _pending = new List<Pending>();

        static UniTaskLoop()
        {
            RuntimeHelpers.RunClassConstructor(typeof(DOTween).TypeHandle);
            Engine.Updated += Update;
            Engine.Resetting += _pending.Clear;
        }

        internal static UniTask Wait(Func<bool> done, CancellationToken token, Action onCancel = null)
        {
            if (token.IsCancellationRequested)
            {
                onCancel?.Invoke();
                return new UniTask(Task.FromCanceled(token));
            }
            var pending = new Pending { Done = done, Token = token, OnCancel = onCancel };
            _pending.Add(pending);
            return new UniTask(pending.Source.Task);
        }

        internal static bool Finish(Task task)
        {
            try
            {
                task.Wait(TimeSpan.FromSeconds(10));
            }
            catch (AggregateException)
            {
            }
            return task.IsCompleted;
        }

        private static void Update()
        {
            foreach (var pending in _pending.ToArray())
            {
                try
                {
                    if (pending.Token.IsCancellationRequested)
                    {
                        _pending.Remove(pending);
                        pending.OnCancel?.Invoke();
                        pending.Source.TrySetCanceled(pending.Token);
                    }
                    else if (pending.Done())
                    {
                        _pending.Remove(pending);
                        pending.Source.TrySetResult(true);
                    }
                }
                catch (Exception e)
                {
                    _pending.Remove(pending);
                    pending.Source.TrySetException(e);
                }
            }
        }
    }

    internal sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] private CancellationTokenSource _source;
        [NonSerialized] private bool _destroyed;

        public CancellationToken Token => _destroyed ? new CancellationToken(true) : (_source ??= new CancellationTokenSource()).Token;

        private void OnDestroy()
        {
            _destroyed = true;
            _source?.Cancel();
        }
    }

    public static class UniTaskExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null)
            {
                return new CancellationToken(true);
            }
            var trigger = component.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null)
            {
                trigger = component.gameObject.AddComponent<AsyncDestroyTrigger>();
            }
            return trigger.Token;
        }

        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken) =>
            UniTaskLoop.Wait(() => !tween.Active, cancellationToken, () => tween.Kill());

        public static UniTask.Awaiter GetAwaiter(this Tween tween) => tween.WithCancellation(CancellationToken.None).GetAwaiter();
    }
}
