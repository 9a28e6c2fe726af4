using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// Experience needed to finish each hero level.
    /// </summary>
    public class TBLevelExp : DataRowBase
    {
        private int m_Id = 0;

        /// <summary>
        /// 获取 ID。
        /// </summary>
        public override int Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// int Experience required at this level.
        /// </summary>
        public int ExpReq { get; private set; }

        /// <summary>
        /// Text rows skip column 0, then read the ID and the fields in declaration order.
        /// </summary>
        public override bool ParseDataRow(string dataRowString, object userData)
        {
            string[] columnStrings = dataRowString.Split(DataTableExtension.DataSplitSeparators);
            for (int i = 0; i < columnStrings.Length; i++)
            {
                columnStrings[i] = columnStrings[i].Trim(DataTableExtension.DataTrimSeparators);
            }

            int index = 0;
            index++;
            m_Id = int.Parse(columnStrings[index++]);
            ExpReq = int.Parse(columnStrings[index++]);
            return true;
        }
    }
}
