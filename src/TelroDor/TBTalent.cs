/*
 * Data-table row for talent configuration, filled by the framework's data-table loader from either
 * a text row or a binary row. Both parsers read the same fields in the same order. The id and
 * Talentseection are integers, and every other field stays a raw string for callers to parse.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// 天赋配置表。
    /// </summary>
    public class TBTalent : DataRowBase
    {
        /// <summary>
        /// Backing field for Id; it stays 0 until a parse runs.
        /// </summary>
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
        /// string 获取名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// string 获取描述。
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string 获取最大等级。
        /// </summary>
        public string MaxLevel { get; private set; }

        /// <summary>
        /// string 获取加成属性。
        /// </summary>
        public string BonusProp { get; private set; }

        /// <summary>
        /// string 获取加成数值。
        /// </summary>
        public string BonusValue { get; private set; }

        /// <summary>
        /// string 获取价格。
        /// </summary>
        public string Price { get; private set; }

        /// <summary>
        /// string 获取图标。
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// string 获取解锁条件。
        /// </summary>
        public string Unlock { get; private set; }

        public int Talentseection { get; private set; }

        public override bool ParseDataRow(string dataRowString, object userData)
        {
            // Cells are split by the shared DataTableExtension separators, and each one is trimmed
            // before use.
            string[] splitData = dataRowString.Split(DataTableExtension.DataSplitSeparators);
            int index;
            for (int i = 0; i < splitData.Length; i++)
            {
                splitData[i] = splitData[i].Trim(DataTableExtension.DataTrimSeparators);
            }

            index = 0;
            // Column 0 is skipped and data starts at column 1, so a row needs at least 11 columns
            // or the indexing throws.
            index++;
            // int.Parse throws on a non-numeric id or Talentseection, so a bad row fails by
            // exception rather than by returning false.
            m_Id = int.Parse(splitData[index++]);
            Name = splitData[index++];
            Desc = splitData[index++];
            MaxLevel = splitData[index++];
            BonusProp = splitData[index++];
            BonusValue = splitData[index++];
            Price = splitData[index++];
            Icon = splitData[index++];
            Unlock = splitData[index++];
            Talentseection = int.Parse(splitData[index++]);

            GeneratePropertyArray();
            return true;
        }

        /// <summary>
        /// Binary layout: the id and Talentseection as 7-bit encoded integers, and the eight text
        /// fields as length-prefixed UTF-8 strings, in the same order as the text parser.
        /// </summary>
        public override bool ParseDataRow(byte[] dataRowBytes, int startIndex, int length, object userData)
        {
            // The stream covers only this row's slice of the shared buffer and is read-only.
            using (MemoryStream memoryStream = new MemoryStream(dataRowBytes, startIndex, length, false))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream, Encoding.UTF8))
                {
                    m_Id = binaryReader.Read7BitEncodedInt32();
                    Name = binaryReader.ReadString();
                    Desc = binaryReader.ReadString();
                    MaxLevel = binaryReader.ReadString();
                    BonusProp = binaryReader.ReadString();
                    BonusValue = binaryReader.ReadString();
                    Price = binaryReader.ReadString();
                    Icon = binaryReader.ReadString();
                    Unlock = binaryReader.ReadString();
                    Talentseection = binaryReader.Read7BitEncodedInt32();
                }
            }

            // Both parsers end here and return true; a malformed row throws instead.
            GeneratePropertyArray();
            return true;
        }

        /// <summary>
        /// Called after each parse; it has no work for this row type.
        /// </summary>
        private void GeneratePropertyArray()
        {
        }
    }
}
