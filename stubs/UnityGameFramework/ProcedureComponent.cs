// Small replacement of UnityGameFramework.Runtime: ProcedureComponent (creates the procedures by type name, enters the entrance one, updates the current one).
using System;
using System.Collections.Generic;
using System.Reflection;
using GameFramework;
using GameFramework.Procedure;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class ProcedureComponent : GameFrameworkComponent
    {
        /// <summary>
        /// Full type names of every procedure, set before the first frame.
        /// </summary>
        public string[] AvailableProcedureTypeNames = new string[0];

        /// <summary>
        /// Full type name of the procedure entered first.
        /// </summary>
        public string EntranceProcedureTypeName = null;

        private ProcedureManager m_ProcedureManager = null;
        private Type m_EntranceProcedureType = null;

        public ProcedureBase CurrentProcedure
        {
            get
            {
                return m_ProcedureManager != null ? m_ProcedureManager.CurrentProcedure : null;
            }
        }

        /// <summary>
        /// Creates the procedures and calls their OnInit. The entrance procedure is entered in the
        /// first Update, after every object's Start has run (the framework waits a frame too).
        /// </summary>
        private void Start()
        {
            List<ProcedureBase> procedures = new List<ProcedureBase>();
            for (int i = 0; i < AvailableProcedureTypeNames.Length; i++)
            {
                Type procedureType = FindType(AvailableProcedureTypeNames[i]);
                if (procedureType == null)
                {
                    Debug.LogError(Utility.Text.Format("Can not find procedure type '{0}'.", AvailableProcedureTypeNames[i]));
                    return;
                }

                procedures.Add((ProcedureBase)Activator.CreateInstance(procedureType));
            }

            m_EntranceProcedureType = FindType(EntranceProcedureTypeName);
            if (m_EntranceProcedureType == null)
            {
                Debug.LogError(Utility.Text.Format("Entrance procedure '{0}' is invalid.", EntranceProcedureTypeName));
                return;
            }

            if (!procedures.Exists(p => p.GetType() == m_EntranceProcedureType))
            {
                procedures.Add((ProcedureBase)Activator.CreateInstance(m_EntranceProcedureType));
            }

            m_ProcedureManager = new ProcedureManager();
            m_ProcedureManager.Initialize(procedures);
        }

        private void Update()
        {
            if (m_ProcedureManager == null)
            {
                return;
            }

            if (m_EntranceProcedureType != null)
            {
                Type entranceProcedureType = m_EntranceProcedureType;
                m_EntranceProcedureType = null;
                m_ProcedureManager.StartProcedure(entranceProcedureType);
                return;
            }

            m_ProcedureManager.Update(Time.deltaTime, Time.deltaTime);
        }

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName, false);
                if (type != null && typeof(ProcedureBase).IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }
    }
}
