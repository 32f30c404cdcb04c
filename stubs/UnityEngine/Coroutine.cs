// Stand-in for Unity's coroutines and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Update,
            Fixed,
            EndOfFrame
        }

        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waiting;
        float _resumeTime;

        internal readonly IEnumerator Routine;
        internal string MethodName;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            _owner.Coroutines.Remove(this);
        }

        internal bool IsReady(Phase phase)
        {
            if (Done)
                return false;
            if (_waiting is WaitForFixedUpdate)
                return phase == Phase.Fixed;
            if (_waiting is WaitForEndOfFrame)
                return phase == Phase.EndOfFrame;
            if (phase != Phase.Update)
                return false;
            if (_waiting is WaitForSeconds)
                return Time.time >= _resumeTime;
            if (_waiting is Coroutine)
                return ((Coroutine)_waiting).Done;
            if (_waiting is AsyncOperation)
                return ((AsyncOperation)_waiting).isDone;
            if (_waiting is CustomYieldInstruction)
                return !((CustomYieldInstruction)_waiting).keepWaiting;
            return true;
        }

        internal void Step()
        {
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Host.Report(e);
                    Stop();
                    return;
                }
                if (!more)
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
                if (current is IEnumerator && !(current is CustomYieldInstruction))
                {
                    _stack.Push((IEnumerator)current);
                    continue;
                }
                _waiting = current;
                if (current is WaitForSeconds)
                    _resumeTime = Time.time + ((WaitForSeconds)current).Seconds;
                return;
            }
        }
    }
}
