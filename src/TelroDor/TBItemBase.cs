using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One pickup or reward item.
    /// </summary>
    public class TBItemBase : DataRowBase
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
        /// string Item name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// string Item description.
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string Icon name, also the drop prefab name under GameMain/SceneObject.
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// string Draw weight.
        /// </summary>
        public string Rarity { get; private set; }

        /// <summary>
        /// string AddXP, AddCurHp, AddGold or GetItem.
        /// </summary>
        public string UseEffect { get; private set; }

        /// <summary>
        /// string Effect value ('|' list where the effect needs more than one).
        /// </summary>
        public string BonusValue { get; private set; }

        /// <summary>
        /// int Nonzero when the item can be dropped in a scene.
        /// </summary>
        public int Itemseection { get; private set; }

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
            Name = columnStrings[index++];
            Desc = columnStrings[index++];
            Icon = columnStrings[index++];
            Rarity = columnStrings[index++];
            UseEffect = columnStrings[index++];
            BonusValue = columnStrings[index++];
            Itemseection = int.Parse(columnStrings[index++]);
            return true;
        }
    }
}
