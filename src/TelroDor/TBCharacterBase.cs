using System.Globalization;
using GameFramework;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// One playable hero.
    /// </summary>
    public class TBCharacterBase : DataRowBase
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
        /// string Hero name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// string Hero description.
        /// </summary>
        public string Desc { get; private set; }

        /// <summary>
        /// string Portrait icon name.
        /// </summary>
        public string Icon { get; private set; }

        /// <summary>
        /// string Prefab name under GameMain/Player.
        /// </summary>
        public string Prefab { get; private set; }

        /// <summary>
        /// int TBWeaponBase id the hero starts with.
        /// </summary>
        public int InitialWeapon { get; private set; }

        /// <summary>
        /// float Max HP bonus over 100.
        /// </summary>
        public float MaxHP { get; private set; }

        /// <summary>
        /// float Armor.
        /// </summary>
        public float Armor { get; private set; }

        /// <summary>
        /// float HP recovered each second.
        /// </summary>
        public float Recover { get; private set; }

        /// <summary>
        /// float Move speed bonus.
        /// </summary>
        public float MoveSpd { get; private set; }

        /// <summary>
        /// float Damage bonus.
        /// </summary>
        public float Power { get; private set; }

        /// <summary>
        /// float Area bonus.
        /// </summary>
        public float Area { get; private set; }

        /// <summary>
        /// float Projectile speed bonus.
        /// </summary>
        public float BulletSpeed { get; private set; }

        /// <summary>
        /// float Duration bonus.
        /// </summary>
        public float Duration { get; private set; }

        /// <summary>
        /// float Amount bonus.
        /// </summary>
        public float Amount { get; private set; }

        /// <summary>
        /// float Cooldown bonus.
        /// </summary>
        public float Cooldown { get; private set; }

        /// <summary>
        /// float Luck bonus.
        /// </summary>
        public float Luck { get; private set; }

        /// <summary>
        /// float Growth bonus.
        /// </summary>
        public float Growth { get; private set; }

        /// <summary>
        /// float Curse bonus.
        /// </summary>
        public float Curse { get; private set; }

        /// <summary>
        /// float Greed bonus.
        /// </summary>
        public float Greed { get; private set; }

        /// <summary>
        /// float Pickup range bonus.
        /// </summary>
        public float Magnitude { get; private set; }

        /// <summary>
        /// int Revives.
        /// </summary>
        public int Revive { get; private set; }

        /// <summary>
        /// int Rerolls.
        /// </summary>
        public int Reroll { get; private set; }

        /// <summary>
        /// int Skips.
        /// </summary>
        public int Skip { get; private set; }

        /// <summary>
        /// string TBPassiveBase ids, separated by '|'.
        /// </summary>
        public string Passive { get; private set; }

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
            Prefab = columnStrings[index++];
            InitialWeapon = int.Parse(columnStrings[index++]);
            MaxHP = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Armor = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Recover = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            MoveSpd = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Power = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Area = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            BulletSpeed = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Duration = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Amount = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Cooldown = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Luck = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Growth = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Curse = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Greed = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Magnitude = float.Parse(columnStrings[index++], CultureInfo.InvariantCulture);
            Revive = int.Parse(columnStrings[index++]);
            Reroll = int.Parse(columnStrings[index++]);
            Skip = int.Parse(columnStrings[index++]);
            Passive = columnStrings[index++];
            return true;
        }
    }
}
