using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One loot table: what a kill or a box can give.
    /// </summary>
    public class TBLootTable : DataRowBase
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
        /// string TBItemBase ids weighted by luck, separated by '|'.
        /// </summary>
        public string ItemsByLuck { get; private set; }

        /// <summary>
        /// string TBItemBase ids, separated by '|'.
        /// </summary>
        public string Items { get; private set; }

        /// <summary>
        /// string RandomOwn, another non-empty value, or empty.
        /// </summary>
        public string Equip { get; private set; }

        /// <summary>
        /// string RandomOwn, another non-empty value, or empty.
        /// </summary>
        public string Weapon { get; private set; }

        /// <summary>
        /// string TBLootTable id to fall back to, or empty.
        /// </summary>
        public string PoolEmpty { get; private set; }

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
            ItemsByLuck = columnStrings[index++];
            Items = columnStrings[index++];
            Equip = columnStrings[index++];
            Weapon = columnStrings[index++];
            PoolEmpty = columnStrings[index++];
            return true;
        }
    }
}
