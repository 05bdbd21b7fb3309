// Stand-in for Unity's coroutines and yield instructions, resumed once per frame by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour _owner;
        private object _waitFor;
        private int _resumeFrame;
        private double _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool IsDone { get; private set; }
        internal bool Runs(IEnumerator routine) => _stack.Contains(routine);
        internal void Finish() { IsDone = true; _stack.Clear(); }

        internal bool IsReady()
        {
            if (IsDone) return false;
            switch (_waitFor)
            {
                case WaitForSeconds _: return Engine.Now >= _resumeTime - 1e-6;
                case Coroutine c: return c.IsDone;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return Time.frameCount >= _resumeFrame && !y.keepWaiting;
                default: return Time.frameCount >= _resumeFrame;
            }
        }

        internal void Step()
        {
            while (!IsDone)
            {
                if (_stack.Count == 0) { Finish(); return; }
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, _owner);
                    Finish();
                    return;
                }
                if (IsDone) return;
                if (!moved) { _stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && current is not CustomYieldInstruction)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = current;
                _resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds w) _resumeTime = Engine.Now + w.Seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>
    /// Both fall to the default case of IsReady and resume on the next frame; Unity resumes
    /// WaitForEndOfFrame later in the same frame and WaitForFixedUpdate after the next physics
    /// step.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
