/*
 * Runs a set of FSMState objects for one owner, keyed by each state's StateID. States must be
 * registered first, which gives each one the owner. SetupTransitions then lets each state build
 * its transitions, and ChangeState moves between states. Update only executes the current state
 * and never checks transitions, so callers must run ExitCheck or Transition.Try themselves.
 */
using System;
using System.Collections.Generic;

namespace TiledObjects.Patterns
{
    public class FiniteStateMachine<TEntity, TState> : IDisposable
    {
        readonly TEntity _owner;
        readonly Dictionary<TState, FSMState<TEntity, TState>> _states = new Dictionary<TState, FSMState<TEntity, TState>>();

        public event Action<TState, TState> OnStateChanged;

        public FSMState<TEntity, TState> CurrentState { get; private set; }

        public FiniteStateMachine(TEntity owner)
        {
            _owner = owner;
        }

        public void RegisterState(FSMState<TEntity, TState> state)
        {
            // A second state with the same ID replaces the first without error.
            _states[state.StateID] = state;
            state.Register(_owner);
        }

        public FSMState<TEntity, TState> GetState(TState id)
        {
            FSMState<TEntity, TState> state;
            return _states.TryGetValue(id, out state) ? state : null;
        }

        public void SetupTransitions()
        {
            foreach (FSMState<TEntity, TState> state in _states.Values)
            {
                state.SetupTransitions();
            }
        }

        public void ChangeState(TState id, object arg = null)
        {
            FSMState<TEntity, TState> previous = CurrentState;
            if (previous != null)
            {
                // The old state exits before the lookup below, so an unknown ID throws after the
                // exit has already run.
                previous.Exit();
            }
            // Throws KeyNotFoundException for an ID that was never registered.
            CurrentState = _states[id];
            if (OnStateChanged != null)
            {
                // On the first change there is no earlier state, so both arguments are the new ID,
                // for example (Idle, Idle).
                OnStateChanged(previous != null ? previous.StateID : id, id);
            }
            CurrentState.Enter(arg);
        }

        public void Update()
        {
            if (CurrentState != null)
            {
                CurrentState.Execute();
            }
        }

        public void Dispose()
        {
            // Drops every state and every event handler. Afterwards Update does nothing and
            // ChangeState throws for any ID.
            CurrentState = null;
            _states.Clear();
            OnStateChanged = null;
        }
    }
}
