using System.Globalization;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// A hero passive that grows an attribute with the hero level.
    /// </summary>
    public class TBPassiveBase : DataRowBase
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
        /// string PlayerAttribute property name that the passive sets.
        /// </summary>
        public string AttributeMod { get; private set; }

        /// <summary>
        /// int Level after which the passive starts.
        /// </summary>
        public int StartLevel { get; private set; }

        /// <summary>
        /// int Levels per step.
        /// </summary>
        public int LevelInterval { get; private set; }

        /// <summary>
        /// float Bonus per step.
        /// </summary>
        public float AttributeNum { get; private set; }

        /// <summary>
        /// float Bonus cap.
        /// </summary>
        public float MaxNum { get; private set; }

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
            AttributeMod = columnStrings[index++];
            StartLevel = int.Parse(columnStrings[index++]);
            LevelInterval = int.Parse(columnStrings[index++]);
            AttributeNum = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            MaxNum = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            return true;
        }
    }
}
