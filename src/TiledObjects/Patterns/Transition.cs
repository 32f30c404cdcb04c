/*
 * A guarded edge between two states of one machine. When its condition holds, Try switches the
 * machine to the target, but only if the machine is currently in the source state. Try returns
 * true whenever the condition holds, even when nothing switches.
 */
using System;

namespace TiledObjects.Patterns
{
    public class Transition<TEntity, TState>
    {
        readonly FSMState<TEntity, TState> _from;
        readonly FSMState<TEntity, TState> _to;
        readonly Func<bool> _condition;

        public readonly FiniteStateMachine<TEntity, TState> Fsm;

        public Transition(FSMState<TEntity, TState> from, FSMState<TEntity, TState> to, FiniteStateMachine<TEntity, TState> fsm, Func<bool> condition)
        {
            _from = from;
            _to = to;
            Fsm = fsm;
            _condition = condition;
        }

        public bool Try()
        {
            if (!_condition())
            {
                return false;
            }
            if (Fsm.CurrentState == _from)
            {
                Fsm.ChangeState(_to.StateID);
            }
            return true;
        }
    }
}
