using System.Globalization;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// Base stats of one monster kind.
    /// </summary>
    public class TBMonsterBase : DataRowBase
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
        /// string Prefab name under GameMain/Player.
        /// </summary>
        public string Prefab { get; private set; }

        /// <summary>
        /// int Monster level.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// float Base max HP.
        /// </summary>
        public float MaxHP { get; private set; }

        /// <summary>
        /// float Maximum move speed.
        /// </summary>
        public float MaxSpd { get; private set; }

        /// <summary>
        /// float Base move speed.
        /// </summary>
        public float MoveSpd { get; private set; }

        /// <summary>
        /// float Contact damage.
        /// </summary>
        public float BaseDamage { get; private set; }

        /// <summary>
        /// float Armor.
        /// </summary>
        public float Armor { get; private set; }

        /// <summary>
        /// float Freeze resistance.
        /// </summary>
        public float ResistCold { get; private set; }

        /// <summary>
        /// float Knockback resistance.
        /// </summary>
        public float ResistKnockBack { get; private set; }

        /// <summary>
        /// float Debuff resistance.
        /// </summary>
        public float ResistDebuff { get; private set; }

        /// <summary>
        /// float Instant-kill resistance.
        /// </summary>
        public float ResistKill { get; private set; }

        /// <summary>
        /// float Nonzero scales HP by elapsed minutes.
        /// </summary>
        public float HpScale { get; private set; }

        /// <summary>
        /// float Value carried by the drops of a kill.
        /// </summary>
        public float Xp { get; private set; }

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
            Prefab = columnStrings[index++];
            Level = int.Parse(columnStrings[index++]);
            MaxHP = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            MaxSpd = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            MoveSpd = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            BaseDamage = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Armor = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            ResistCold = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            ResistKnockBack = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            ResistDebuff = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            ResistKill = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            HpScale = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Xp = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            return true;
        }
    }
}
