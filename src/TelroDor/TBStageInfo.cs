using System.Globalization;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One spawn rule of a stage: which monster, when, how many and what it drops.
    /// </summary>
    public class TBStageInfo : DataRowBase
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
        /// string Stage design id, matched against TBStageBase.LevelDesign.
        /// </summary>
        public string StageID { get; private set; }

        /// <summary>
        /// string Spawn kind: 1, 3 and 9 ring spawns (9 never moves, 3 is heavy), 2 swarm, 4 chomper ring.
        /// </summary>
        public string Target { get; private set; }

        /// <summary>
        /// int TBMonsterBase id.
        /// </summary>
        public int MobID { get; private set; }

        /// <summary>
        /// float Seconds after the scene starts before the first spawn.
        /// </summary>
        public float Start { get; private set; }

        /// <summary>
        /// float Scene time in seconds after which no more spawns happen.
        /// </summary>
        public float End { get; private set; }

        /// <summary>
        /// float Time between spawns (milliseconds for ring and swarm, seconds for the chomper).
        /// </summary>
        public float Interval { get; private set; }

        /// <summary>
        /// int Monsters per spawn.
        /// </summary>
        public int Num { get; private set; }

        /// <summary>
        /// int Cap of live monsters (swarm: number of extra waves).
        /// </summary>
        public int MaxNum { get; private set; }

        /// <summary>
        /// float Minimum spawn distance from the hero.
        /// </summary>
        public float RangeMin { get; private set; }

        /// <summary>
        /// float Maximum spawn distance from the hero.
        /// </summary>
        public float RangeMax { get; private set; }

        /// <summary>
        /// float Scale of the spawned monster.
        /// </summary>
        public float Size { get; private set; }

        /// <summary>
        /// float Seconds a swarm or chomper wave lives.
        /// </summary>
        public float Lifetime { get; private set; }

        /// <summary>
        /// string TBLootTable ids rolled on a kill, separated by '|'.
        /// </summary>
        public string LootTable { get; private set; }

        /// <summary>
        /// string Chance of each loot table, separated by '|'.
        /// </summary>
        public string LootChance { get; private set; }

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
            StageID = columnStrings[index++];
            Target = columnStrings[index++];
            MobID = int.Parse(columnStrings[index++]);
            Start = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            End = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Interval = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Num = int.Parse(columnStrings[index++]);
            MaxNum = int.Parse(columnStrings[index++]);
            RangeMin = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            RangeMax = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Size = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Lifetime = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            LootTable = columnStrings[index++];
            LootChance = columnStrings[index++];
            return true;
        }
    }
}
