using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One piece of equipment (passive item picked in a run).
    /// </summary>
    public class TBEquipBase : DataRowBase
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
        /// string Equipment name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// string Equipment description.
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string Icon name.
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// string Max level.
        /// </summary>
        public string MaxLevel { get; private set; }

        /// <summary>
        /// string Draw weight.
        /// </summary>
        public string Rarity { get; private set; }

        /// <summary>
        /// string PlayerAttribute property name it raises.
        /// </summary>
        public string BonusProperty { get; private set; }

        /// <summary>
        /// string Value per level, separated by '|'.
        /// </summary>
        public string BonusValue { get; private set; }

        /// <summary>
        /// string TBWeaponBase id that evolves with this equipment, or empty.
        /// </summary>
        public string RelatedWeapon { get; private set; }

        /// <summary>
        /// string TBWeaponBase id of that evolution, or empty.
        /// </summary>
        public string EvolveWeapon { get; private set; }

        /// <summary>
        /// int Nonzero when the equipment can be offered on level-up.
        /// </summary>
        public int Baseseection { get; private set; }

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
            MaxLevel = columnStrings[index++];
            Rarity = columnStrings[index++];
            BonusProperty = columnStrings[index++];
            BonusValue = columnStrings[index++];
            RelatedWeapon = columnStrings[index++];
            EvolveWeapon = columnStrings[index++];
            Baseseection = int.Parse(columnStrings[index++]);
            return true;
        }
    }
}
