// Small replacement of GameFramework: IDataRow, IDataTable<T> and the table that parses text rows.
using System;
using System.Collections.Generic;

namespace GameFramework.DataTable
{
    public interface IDataRow
    {
        int Id
        {
            get;
        }

        bool ParseDataRow(string dataRowString, object userData);

        bool ParseDataRow(byte[] dataRowBytes, int startIndex, int length, object userData);
    }

    public interface IDataTable<T> where T : IDataRow
    {
        int Count
        {
            get;
        }

        /// <summary>
        /// The row with this id, or null when there is none.
        /// </summary>
        T GetDataRow(int id);

        /// <summary>
        /// Every row, in the order they were added.
        /// </summary>
        T[] GetAllDataRows();

        /// <summary>
        /// Each line that is not empty and does not start with '#' becomes a row through
        /// T.ParseDataRow. Returns false when a row's ParseDataRow returns false.
        /// </summary>
        bool ParseData(string text, object userData = null);
    }

    internal sealed class DataTable<T> : IDataTable<T> where T : class, IDataRow, new()
    {
        private readonly Dictionary<int, T> m_DataRows = new Dictionary<int, T>();
        private readonly List<T> m_OrderedRows = new List<T>();

        public int Count
        {
            get
            {
                return m_OrderedRows.Count;
            }
        }

        public T GetDataRow(int id)
        {
            T dataRow;
            return m_DataRows.TryGetValue(id, out dataRow) ? dataRow : null;
        }

        public T[] GetAllDataRows()
        {
            return m_OrderedRows.ToArray();
        }

        public bool ParseData(string text, object userData = null)
        {
            if (text == null)
            {
                throw new GameFrameworkException("Data table text is invalid.");
            }

            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                T dataRow = new T();
                try
                {
                    if (!dataRow.ParseDataRow(line, userData))
                    {
                        UnityEngine.Debug.LogWarning(Utility.Text.Format("Can not parse data row '{0}' of '{1}'.", line, typeof(T).Name));
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    throw new GameFrameworkException(Utility.Text.Format("Can not parse data row '{0}' of '{1}' with exception '{2}'.", line, typeof(T).Name, exception.Message), exception);
                }

                if (m_DataRows.ContainsKey(dataRow.Id))
                {
                    throw new GameFrameworkException(Utility.Text.Format("Already exist '{0}' in data table '{1}'.", dataRow.Id, typeof(T).Name));
                }

                m_DataRows.Add(dataRow.Id, dataRow);
                m_OrderedRows.Add(dataRow);
            }

            return true;
        }
    }
}
