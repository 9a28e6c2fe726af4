// Small replacement of GameFramework: IFsm<T>, IProcedureManager, ProcedureBase and the procedure state machine.
using System;
using System.Collections.Generic;
using GameFramework.Procedure;

namespace GameFramework.Fsm
{
    /// <summary>
    /// Empty here; GameFramework's IFsm carries the owner, the states and shared data.
    /// </summary>
    public interface IFsm<T> where T : class
    {
    }
}

namespace GameFramework.Procedure
{
    using GameFramework.Fsm;

    public interface IProcedureManager
    {
        ProcedureBase CurrentProcedure
        {
            get;
        }
    }

    public abstract class ProcedureBase
    {
        protected internal virtual void OnInit(IFsm<IProcedureManager> procedureOwner)
        {
        }

        protected internal virtual void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
        }

        protected internal virtual void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
        }

        protected internal virtual void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
        }

        protected void ChangeState<TState>(IFsm<IProcedureManager> procedureOwner) where TState : ProcedureBase
        {
            ProcedureManager procedureManager = procedureOwner as ProcedureManager;
            if (procedureManager == null)
            {
                throw new GameFrameworkException("Procedure owner is invalid.");
            }

            procedureManager.ChangeProcedure(typeof(TState));
        }
    }

    /// <summary>
    /// The procedure manager is its own state machine: one current procedure, changed at once.
    /// </summary>
    internal sealed class ProcedureManager : IProcedureManager, IFsm<IProcedureManager>
    {
        private readonly Dictionary<Type, ProcedureBase> m_Procedures = new Dictionary<Type, ProcedureBase>();

        public ProcedureBase CurrentProcedure
        {
            get;
            private set;
        }

        public void Initialize(IEnumerable<ProcedureBase> procedures)
        {
            foreach (ProcedureBase procedure in procedures)
            {
                // A repeated procedure type replaces the earlier one, whereas GameFramework's FSM
                // throws on duplicate states.
                m_Procedures[procedure.GetType()] = procedure;
            }

            foreach (ProcedureBase procedure in m_Procedures.Values)
            {
                procedure.OnInit(this);
            }
        }

        /// <summary>
        /// Unlike GameFramework, starting again is not refused: the procedure is entered again
        /// without OnLeave on the current one.
        /// </summary>
        public void StartProcedure(Type procedureType)
        {
            CurrentProcedure = GetProcedure(procedureType);
            CurrentProcedure.OnEnter(this);
        }

        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (CurrentProcedure == null)
            {
                return;
            }

            CurrentProcedure.OnUpdate(this, elapseSeconds, realElapseSeconds);
        }

        public void ChangeProcedure(Type procedureType)
        {
            ProcedureBase next = GetProcedure(procedureType);
            if (CurrentProcedure != null)
            {
                CurrentProcedure.OnLeave(this, false);
            }

            CurrentProcedure = next;
            CurrentProcedure.OnEnter(this);
        }

        private ProcedureBase GetProcedure(Type procedureType)
        {
            ProcedureBase procedure;
            if (!m_Procedures.TryGetValue(procedureType, out procedure))
            {
                throw new GameFrameworkException(Utility.Text.Format("Can not find procedure '{0}'.", procedureType.FullName));
            }

            return procedure;
        }
    }
}
