/*
 * Data-table row for weapon base configuration, parsed from a text row or a binary row in one
 * fixed field order. Five fields are integers (the id, WeaponNeed, EvolveTo, Type and
 * Skillseection), and the rest stay as raw strings. After either parse, GeneratePropertyArray
 * gathers Effect1 to Effect3 into a keyed array. EffectCount, GetEffect and GetEffectAt read that
 * array, so they only work once a row has been parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// 武器基础配置表。
    /// </summary>
    public class TBWeaponBase : DataRowBase
    {
        /// <summary>
        /// Backing field for Id; it stays 0 until a parse runs.
        /// </summary>
        private int m_Id = 0;
        /// <summary>
        /// Holds Effect1, Effect2 and Effect3 paired with keys 1, 2 and 3. It is null until
        /// GeneratePropertyArray runs and is rebuilt on every parse.
        /// </summary>
        private KeyValuePair<int, string>[] m_Effect = null;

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
        /// string 获取icon。
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// int 获取进化前置武器。
        /// </summary>
        public int WeaponNeed { get; private set; }

        /// <summary>
        /// int 获取进化所得武器。
        /// </summary>
        public int EvolveTo { get; private set; }

        /// <summary>
        /// string 获取满级等级。
        /// </summary>
        public string MaxLevel { get; private set; }

        /// <summary>
        /// int 获取武器类型。
        /// </summary>
        public int Type { get; private set; }

        /// <summary>
        /// string 获取描述。
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string 获取目标。
        /// </summary>
        public string Target { get; private set; }

        /// <summary>
        /// string 获取稀有度。
        /// </summary>
        public string Rarity { get; private set; }

        /// <summary>
        /// string 获取伤害值。
        /// </summary>
        public string BaseDamage { get; private set; }

        /// <summary>
        /// string 获取范围。
        /// </summary>
        public string Area { get; private set; }

        /// <summary>
        /// string 获取速度。
        /// </summary>
        public string Speed { get; private set; }

        /// <summary>
        /// string 获取持续数量。
        /// </summary>
        public string Amount { get; private set; }

        /// <summary>
        /// string 获取持续时间。
        /// </summary>
        public string Duration { get; private set; }

        /// <summary>
        /// string 获取穿透数。
        /// </summary>
        public string Penetration { get; private set; }

        /// <summary>
        /// string 获取冷却时间。
        /// </summary>
        public string Cooldown { get; private set; }

        /// <summary>
        /// string 获取间隔时间。
        /// </summary>
        public string Interval { get; private set; }

        /// <summary>
        /// string 获取延迟时间。
        /// </summary>
        public string Delay { get; private set; }

        /// <summary>
        /// string 获取击退效果。
        /// </summary>
        public string Knockback { get; private set; }

        /// <summary>
        /// string 获取几率。
        /// </summary>
        public string Chance { get; private set; }

        /// <summary>
        /// string 获取个数限制。
        /// </summary>
        public string PoolLimit { get; private set; }

        /// <summary>
        /// string 获取被墙壁遮挡。
        /// </summary>
        public string BlockByWalls { get; private set; }

        /// <summary>
        /// string 获取不受玩家属性加成。
        /// </summary>
        public string IgnorePlayerAttribute { get; private set; }

        /// <summary>
        /// string 获取暴击倍率。
        /// </summary>
        public string CritRatio { get; private set; }

        /// <summary>
        /// string 获取特殊效果1。
        /// </summary>
        public string Effect1 { get; private set; }

        /// <summary>
        /// string 获取特殊效果2。
        /// </summary>
        public string Effect2 { get; private set; }

        /// <summary>
        /// string 获取特殊效果3。
        /// </summary>
        public string Effect3 { get; private set; }

        /// <summary>
        /// int 获取命中时技能表id。
        /// </summary>
        public int Skillseection { get; private set; }

        /// <summary>
        /// Text row parser, called by the data-table loader once for each data row.
        /// </summary>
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
            // Column 0 is skipped, and the 29 fields occupy columns 1 to 29. A row therefore needs
            // at least 30 columns or the indexing throws.
            index++;
            // int.Parse throws on a non-numeric cell in any of the five integer columns, so a bad
            // row fails by exception; the method itself always returns true.
            m_Id = int.Parse(splitData[index++]);
            Name = splitData[index++];
            Icon = splitData[index++];
            WeaponNeed = int.Parse(splitData[index++]);
            EvolveTo = int.Parse(splitData[index++]);
            MaxLevel = splitData[index++];
            Type = int.Parse(splitData[index++]);
            Desc = splitData[index++];
            Target = splitData[index++];
            // Rarity and the numeric-looking columns after it are not checked here; they stay as
            // text until a caller parses them.
            Rarity = splitData[index++];
            BaseDamage = splitData[index++];
            Area = splitData[index++];
            Speed = splitData[index++];
            Amount = splitData[index++];
            Duration = splitData[index++];
            Penetration = splitData[index++];
            Cooldown = splitData[index++];
            Interval = splitData[index++];
            Delay = splitData[index++];
            Knockback = splitData[index++];
            Chance = splitData[index++];
            PoolLimit = splitData[index++];
            BlockByWalls = splitData[index++];
            IgnorePlayerAttribute = splitData[index++];
            CritRatio = splitData[index++];
            Effect1 = splitData[index++];
            Effect2 = splitData[index++];
            Effect3 = splitData[index++];
            // Last column. The text and binary readers must agree on this order field by field.
            Skillseection = int.Parse(splitData[index++]);

            // Runs after every field is assigned, because the effect array copies the Effect
            // strings as they are at that moment.
            GeneratePropertyArray();
            return true;
        }

        /// <summary>
        /// Binary layout: the five integer fields as 7-bit encoded integers and every other field
        /// as a length-prefixed UTF-8 string, in the text parser's order. Reading any field out of
        /// order would shift every later field.
        /// </summary>
        public override bool ParseDataRow(byte[] dataRowBytes, int startIndex, int length, object userData)
        {
            // Read-only stream over just this row's slice of the shared buffer. The using blocks
            // dispose the reader and the stream before the effect array is built.
            using (MemoryStream memoryStream = new MemoryStream(dataRowBytes, startIndex, length, false))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream, Encoding.UTF8))
                {
                    // Read7BitEncodedInt32 is the framework's BinaryReader extension for
                    // variable-length integers.
                    m_Id = binaryReader.Read7BitEncodedInt32();
                    Name = binaryReader.ReadString();
                    Icon = binaryReader.ReadString();
                    WeaponNeed = binaryReader.Read7BitEncodedInt32();
                    EvolveTo = binaryReader.Read7BitEncodedInt32();
                    MaxLevel = binaryReader.ReadString();
                    Type = binaryReader.Read7BitEncodedInt32();
                    Desc = binaryReader.ReadString();
                    Target = binaryReader.ReadString();
                    Rarity = binaryReader.ReadString();
                    BaseDamage = binaryReader.ReadString();
                    Area = binaryReader.ReadString();
                    Speed = binaryReader.ReadString();
                    Amount = binaryReader.ReadString();
                    Duration = binaryReader.ReadString();
                    Penetration = binaryReader.ReadString();
                    Cooldown = binaryReader.ReadString();
                    Interval = binaryReader.ReadString();
                    Delay = binaryReader.ReadString();
                    Knockback = binaryReader.ReadString();
                    Chance = binaryReader.ReadString();
                    PoolLimit = binaryReader.ReadString();
                    BlockByWalls = binaryReader.ReadString();
                    IgnorePlayerAttribute = binaryReader.ReadString();
                    CritRatio = binaryReader.ReadString();
                    Effect1 = binaryReader.ReadString();
                    Effect2 = binaryReader.ReadString();
                    Effect3 = binaryReader.ReadString();
                    Skillseection = binaryReader.Read7BitEncodedInt32();
                }
            }

            // Rebuilds the effect array from the strings just read.
            GeneratePropertyArray();
            return true;
        }
        /// <summary>
        /// 获取 Effect 的数量。
        /// </summary>
        public int EffectCount
        {
            // Throws NullReferenceException before any parse, since m_Effect is still null. After
            // a parse it is always 3.
            get
            {
                return m_Effect.Length;
            }
        }

        /// <summary>
        /// 获取 Effect。
        /// </summary>
        /// <param name="id">编号。</param>
        /// <returns>获取 Effect。</returns>
        public string GetEffect(int id)
        {
            // Linear search over the three pairs. With keys 1 to 3, GetEffect(2) returns Effect2.
            foreach (KeyValuePair<int, string> i in m_Effect)
            {
                if (i.Key == id)
                {
                    return i.Value;
                }
            }

            // Any id other than 1, 2 or 3 ends here with a GameFrameworkException.
            throw new GameFrameworkException(Utility.Text.Format("GetEffect with invalid id '{0}'.", id));
        }

        /// <summary>
        /// 获取 Effect。
        /// </summary>
        /// <param name="index">Effect 的顺序。</param>
        /// <returns>Effect。</returns>
        public string GetEffectAt(int index)
        {
            // The index is zero-based, unlike the keys: GetEffectAt(0) returns Effect1 and
            // GetEffectAt(2) returns Effect3. Anything outside 0 to 2 throws.
            if (index < 0 || index >= m_Effect.Length)
            {
                throw new GameFrameworkException(Utility.Text.Format("GetEffectAt with invalid index '{0}'.", index));
            }

            return m_Effect[index].Value;
        }

        /// <summary>
        /// Collects the Effect strings into m_Effect, replacing the previous array, so the values
        /// match the last parse.
        /// </summary>
        private void GeneratePropertyArray()
        {
            // Key order matches array order, so GetEffect(k) and GetEffectAt(k - 1) return the
            // same string.
            m_Effect = new KeyValuePair<int, string>[] { new KeyValuePair<int, string>(1, Effect1), new KeyValuePair<int, string>(2, Effect2), new KeyValuePair<int, string>(3, Effect3)            };

        }
    }
}
