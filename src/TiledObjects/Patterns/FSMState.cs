/*
 * Base for one state of a FiniteStateMachine. RegisterState hands the state its owner entity. The
 * machine's SetupTransitions, ChangeState and Update then call SetupTransitions, Exit/Enter and
 * Execute on it. Subclasses fill _exitTransition. ExitCheck tries those transitions in order and
 * reports where the machine stands after the first one whose condition holds, or this state's ID
 * if none holds.
 */
using System.Collections.Generic;

namespace TiledObjects.Patterns
{
    public abstract class FSMState<TEntity, TState>
    {
        protected TEntity entity;
        protected List<Transition<TEntity, TState>> _exitTransition;

        public abstract TState StateID { get; }

        internal void Register(TEntity owner)
        {
            entity = owner;
            OnEntityRegistered();
        }

        protected virtual void OnEntityRegistered()
        {
        }

        public virtual void SetupTransitions()
        {
        }

        public virtual void Enter(object arg = null)
        {
        }

        public virtual void Execute()
        {
        }

        public virtual void Exit()
        {
        }

        public TState ExitCheck()
        {
            if (_exitTransition != null)
            {
                foreach (Transition<TEntity, TState> transition in _exitTransition)
                {
                    if (transition.Try())
                    {
                        // Returns the machine's current state, not the transition's target. A
                        // transition whose condition holds still stops the search when the machine
                        // was not in its from-state, even though no change happens then.
                        return transition.Fsm.CurrentState.StateID;
                    }
                }
            }
            return StateID;
        }
    }
}
