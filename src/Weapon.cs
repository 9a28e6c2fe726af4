/*
 * Holds one weapon's stats at its current level, read from the TBWeaponBase data table row for the
 * weapon's ID. Most per-level columns are strings of values split by '|', and the value for level
 * n is element n-1. MaxLevel, Rarity and PoolLimit are single values, and IgnorePlayerAttribute is
 * kept as raw text. The constructor, WeaponToLevel and WeaponEvolution all reload every stat the
 * same way. WeaponEvolution also switches ID to the row's EvolveTo target, resets Level to 1 and
 * calls evolutionAction with the new ID.
 */
using System;
using System.Globalization;
using GameFramework;
using TelroDor;
using UnityEngine;

/// <summary>
/// 武器类
/// </summary>
[Serializable]
public class Weapon : IEquipment
{
    /// <summary>
    /// Key of the row in TBWeaponBase; it changes only in WeaponEvolution.
    /// </summary>
    public int ID { get; set; }
    /// <summary>
    /// Starts at 1: each stat lookup uses Level - 1 as its index, so Level must lie between 1 and
    /// the number of '|' entries in every column, or the lookup throws IndexOutOfRangeException.
    /// </summary>
    public int Level { get; set; }
    public int MaxLevel { get; set; }
    /// <summary>
    /// 稀有度
    /// </summary>
    public int Rarity { get; set; }
    /// <summary>
    /// 基础伤害
    /// </summary>
    public float BaseDamage { get; set; }

    /// <summary>
    /// 作用范围
    /// </summary>
    public float Area { get; set; }

    /// <summary>
    /// 速度，移动速度
    /// </summary>
    public float Speed { get; set; }

    /// <summary>
    /// 投掷数量
    /// </summary>
    public int Amount { get; set; }

    /// <summary>
    /// 持续时间
    /// </summary>
    public float Duration { get; set; }

    /// <summary>
    /// 穿透次数
    /// </summary>
    public int Penetration { get; set; }
    /// <summary>
    /// 发射间隔
    /// </summary>
    public float Cooldown { get; set; }

    /// <summary>
    /// 再次发射时的间隔
    /// </summary>
    public float Interval { get; set; }

    /// <summary>
    /// 持续性伤害每次的间隔时间
    /// </summary>
    public float Delay { get; set; }

    /// <summary>
    /// 击退
    /// </summary>
    public float Knockback { get; set; }

    /// <summary>
    /// 暴击率
    /// </summary>
    public float Critical { get; set; }
    
    /// <summary>
    /// 投射池能装载的投射物数量
    /// </summary>
    public int PoolLimit { get; set; }
    
    /// <summary>
    /// 能被墙体遮挡的次数
    /// </summary>
    public int BlockByWalls { get; set; }
    
    /// <summary>
    /// 忽略玩家属性值，数组格式为：数值类型-属性值-系数（不需要系数时为空）|数值类型-属性值-系数 
    /// </summary>
    public string IgnorePlayerAttribute { get; set; }

    /// <summary>
    /// 暴击系数
    /// </summary>
    public float CritRatio { get; set; }

    /// <summary>
    /// Reads the row for id while constructing, so the data table must already be loaded; text that
    /// does not parse makes int.Parse or float.Parse throw FormatException.
    /// </summary>
    public Weapon(int id, int lv)
    {
        ID = id;
        Level = lv;
        var tb = GameEntry.DataTable.GetDataTable<TBWeaponBase>().GetDataRow(ID);
        MaxLevel = int.Parse(tb.MaxLevel);
        Rarity = int.Parse(tb.Rarity);
        // Example: BaseDamage text "10|15|20" at Level 2 splits into three entries and parses 15.
        // Floats use the invariant culture, so '.' is the decimal point on any device locale; the
        // int fields are parsed with the current culture.
        BaseDamage = float.Parse(tb.BaseDamage.Split('|')[Level -1], CultureInfo.InvariantCulture);
        Area = float.Parse(tb.Area.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Speed = float.Parse(tb.Speed.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Amount = int.Parse(tb.Amount.Split('|')[Level - 1]);
        Duration = float.Parse(tb.Duration.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Penetration = int.Parse(tb.Penetration.Split('|')[Level - 1]);
        Cooldown = float.Parse(tb.Cooldown.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Interval = float.Parse(tb.Interval.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Delay = float.Parse(tb.Delay.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Knockback = float.Parse(tb.Knockback.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        // Critical is read from the row's Chance column.
        Critical = float.Parse(tb.Chance.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        PoolLimit = int.Parse(tb.PoolLimit);
        BlockByWalls = int.Parse(tb.BlockByWalls.Split('|')[Level - 1]);
        IgnorePlayerAttribute = tb.IgnorePlayerAttribute;
        CritRatio = float.Parse(tb.CritRatio.Split('|')[Level - 1], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Level is set first because every lookup below indexes by the new Level; ID stays the same.
    /// </summary>
    public void WeaponToLevel(int lv)
    {
        Level = lv;
        var tb = GameEntry.DataTable.GetDataTable<TBWeaponBase>().GetDataRow(ID);
        MaxLevel = int.Parse(tb.MaxLevel);
        Rarity = int.Parse(tb.Rarity);
        BaseDamage = float.Parse(tb.BaseDamage.Split('|')[Level -1], CultureInfo.InvariantCulture);
        Area = float.Parse(tb.Area.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Speed = float.Parse(tb.Speed.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Amount = int.Parse(tb.Amount.Split('|')[Level - 1]);
        Duration = float.Parse(tb.Duration.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Penetration = int.Parse(tb.Penetration.Split('|')[Level - 1]);
        Cooldown = float.Parse(tb.Cooldown.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Interval = float.Parse(tb.Interval.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Delay = float.Parse(tb.Delay.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Knockback = float.Parse(tb.Knockback.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Critical = float.Parse(tb.Chance.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        PoolLimit = int.Parse(tb.PoolLimit);
        BlockByWalls = int.Parse(tb.BlockByWalls.Split('|')[Level - 1]);
        IgnorePlayerAttribute = tb.IgnorePlayerAttribute;
        CritRatio = float.Parse(tb.CritRatio.Split('|')[Level - 1], CultureInfo.InvariantCulture);

    }
    /// <summary>
    /// Level is reset before the lookups, so the evolved weapon loads its first entry in every
    /// column.
    /// </summary>
    public void WeaponEvolution()
    {
        Level = 1;
        var datatable = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
        var tbOld = datatable.GetDataRow(ID);
        // The old row is needed only for EvolveTo; from here on, every field comes from the
        // evolved row.
        ID = tbOld.EvolveTo;
        var tb = datatable.GetDataRow(ID);
        MaxLevel = int.Parse(tb.MaxLevel);
        Rarity = int.Parse(tb.Rarity);
        BaseDamage = float.Parse(tb.BaseDamage.Split('|')[Level -1], CultureInfo.InvariantCulture);
        Area = float.Parse(tb.Area.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Speed = float.Parse(tb.Speed.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Amount = int.Parse(tb.Amount.Split('|')[Level - 1]);
        Duration = float.Parse(tb.Duration.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Penetration = int.Parse(tb.Penetration.Split('|')[Level - 1]);
        Cooldown = float.Parse(tb.Cooldown.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Interval = float.Parse(tb.Interval.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Delay = float.Parse(tb.Delay.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Knockback = float.Parse(tb.Knockback.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        Critical = float.Parse(tb.Chance.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        PoolLimit = int.Parse(tb.PoolLimit);
        BlockByWalls = int.Parse(tb.BlockByWalls.Split('|')[Level - 1]);
        IgnorePlayerAttribute = tb.IgnorePlayerAttribute;
        CritRatio = float.Parse(tb.CritRatio.Split('|')[Level - 1], CultureInfo.InvariantCulture);
        // Runs after all fields are updated, so a listener reads the evolved stats.
        if (evolutionAction != null)
        {
            evolutionAction(ID);
        }    
    }
    /// <summary>
    /// Listeners receive the evolved ID; it is null until something subscribes, and then
    /// WeaponEvolution skips the call.
    /// </summary>
    public Action<int> evolutionAction;//装备进化以后的委托，会直接修改装备ID
}
