using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One row of the stage table. The per-difficulty columns hold one value per difficulty, separated by '|'.
    /// </summary>
    public class TBStageBase : DataRowBase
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
        /// string Stage name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// string Stage description.
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string Stage icon name under UI/UIAtlas/Public.
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// string TBStageInfo.StageID to use, one per difficulty.
        /// </summary>
        public string LevelDesign { get; private set; }

        /// <summary>
        /// string Monster max HP multiplier per difficulty.
        /// </summary>
        public string MobMaxHP { get; private set; }

        /// <summary>
        /// string Monster damage multiplier per difficulty.
        /// </summary>
        public string MobDamage { get; private set; }

        /// <summary>
        /// string Monster armor bonus per difficulty.
        /// </summary>
        public string MobArmor { get; private set; }

        /// <summary>
        /// string Monster move speed multiplier per difficulty.
        /// </summary>
        public string MobMoveSpd { get; private set; }

        /// <summary>
        /// string Monster knockback resistance per difficulty.
        /// </summary>
        public string ResistKnockBack { get; private set; }

        /// <summary>
        /// string Monster freeze resistance per difficulty.
        /// </summary>
        public string ResistCold { get; private set; }

        /// <summary>
        /// string Monster instant-kill resistance per difficulty.
        /// </summary>
        public string ResistKill { get; private set; }

        /// <summary>
        /// string Hero move speed bonus per difficulty.
        /// </summary>
        public string PlayerSpeed { get; private set; }

        /// <summary>
        /// string Hero max HP multiplier per difficulty.
        /// </summary>
        public string MaxHP { get; private set; }

        /// <summary>
        /// string Hero luck bonus per difficulty.
        /// </summary>
        public string Luck { get; private set; }

        /// <summary>
        /// string Gold for surviving the stage, per difficulty.
        /// </summary>
        public string CompleteReward { get; private set; }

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
            LevelDesign = columnStrings[index++];
            MobMaxHP = columnStrings[index++];
            MobDamage = columnStrings[index++];
            MobArmor = columnStrings[index++];
            MobMoveSpd = columnStrings[index++];
            ResistKnockBack = columnStrings[index++];
            ResistCold = columnStrings[index++];
            ResistKill = columnStrings[index++];
            PlayerSpeed = columnStrings[index++];
            MaxHP = columnStrings[index++];
            Luck = columnStrings[index++];
            CompleteReward = columnStrings[index++];
            return true;
        }
    }
}
