// Stand-in for the Unity engine: coroutines and yield instructions, stepped by EngineLoop each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;

        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();

        private int _resumeFrame;

        private float _resumeTime;

        private Func<bool> _waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            this.routine = routine;
            _stack.Push(routine);
        }

        internal IEnumerator routine { get; private set; }

        internal bool done { get; private set; }

        internal void Stop()
        {
            done = true;
            _owner.coroutines.Remove(this);
        }

        internal bool ReadyToResume()
        {
            if (done || Time.frameCount < _resumeFrame)
                return false;
            if (Time.time < _resumeTime)
                return false;
            return _waiting == null || _waiting();
        }

        /// <summary>Runs the routine until it yields something that waits, or ends.</summary>
        internal void Step()
        {
            _waiting = null;
            _resumeTime = 0.0f;
            while (!done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }

                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }

                object current = top.Current;
                _resumeFrame = Time.frameCount + 1;
                IEnumerator nested = current as IEnumerator;
                Coroutine other = current as Coroutine;
                AsyncOperation operation = current as AsyncOperation;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (nested != null)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (other != null)
                {
                    if (other.done)
                        continue;
                    _waiting = () => other.done;
                }
                else if (operation != null)
                {
                    if (operation.isDone)
                        continue;
                    _waiting = () => operation.isDone;
                }
                else if (seconds != null)
                {
                    _resumeTime = Time.time + seconds.seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _allowSceneActivation = true;

        /// <summary>
        /// This event is internal here, while Unity's AsyncOperation.completed is public, so
        /// scripts cannot subscribe to it. A handler added after Finish is never called, whereas
        /// Unity calls a late handler at once.
        /// </summary>
        internal event Action<AsyncOperation> completed;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation
        {
            get { return _allowSceneActivation; }
            set { _allowSceneActivation = value; }
        }

        internal void Finish()
        {
            progress = 1.0f;
            isDone = true;
            if (completed != null)
                completed(this);
        }
    }
}
