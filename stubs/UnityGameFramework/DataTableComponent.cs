// Small replacement of UnityGameFramework.Runtime: DataRowBase and DataTableComponent (one table per row type).
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.DataTable;

namespace UnityGameFramework.Runtime
{
    public abstract class DataRowBase : IDataRow
    {
        public abstract int Id
        {
            get;
        }

        public virtual bool ParseDataRow(string dataRowString, object userData)
        {
            throw new NotImplementedException("ParseDataRow");
        }

        public virtual bool ParseDataRow(byte[] dataRowBytes, int startIndex, int length, object userData)
        {
            throw new NotImplementedException("ParseDataRow");
        }
    }

    public sealed class DataTableComponent : GameFrameworkComponent
    {
        private readonly Dictionary<Type, object> m_DataTables = new Dictionary<Type, object>();

        /// <summary>
        /// An empty table for rows of T; fill it with ParseData.
        /// </summary>
        public IDataTable<T> CreateDataTable<T>() where T : class, IDataRow, new()
        {
            if (m_DataTables.ContainsKey(typeof(T)))
            {
                throw new GameFrameworkException(Utility.Text.Format("Already exist data table '{0}'.", typeof(T).FullName));
            }

            DataTable<T> dataTable = new DataTable<T>();
            m_DataTables.Add(typeof(T), dataTable);
            return dataTable;
        }

        /// <summary>
        /// The table for rows of T, or null when none was created.
        /// </summary>
        public IDataTable<T> GetDataTable<T>() where T : IDataRow
        {
            object dataTable;
            return m_DataTables.TryGetValue(typeof(T), out dataTable) ? (IDataTable<T>)dataTable : null;
        }
    }
}
